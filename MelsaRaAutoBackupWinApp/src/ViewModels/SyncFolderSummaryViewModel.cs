using MelsaRa.AutoBackup.LibEngine.Sync;
using MelsaRa.Shared.Lib.UI.MVVM;
using MelsaRa.Shared.Lib.UI.Support.Icons;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace MelsaRa.AutoBackup.WinApp.ViewModels
{
  /// <summary>
  /// One row in the destination drive summary: a destination folder with counters per op-type
  /// and the per-file sync actions for tooltip / drill-down.
  /// </summary>
  public class SyncFolderSummaryViewModel : ObservableObject
  {
    // ---------------------------------------

    public string FolderName { get; }
    public string FolderPath { get; }
    public IReadOnlyList<SyncAction> Actions { get; }


    public SyncFolderSummaryViewModel(string folderName, string folderPath, IReadOnlyList<SyncAction> actions)
    {
      FolderName = folderName;
      FolderPath = folderPath;
      // A null action list becomes empty so the counters below always return 0 rather than
      // throwing.
      Actions = actions ?? [];
    }


    // ---------------------------------------


    // Counters per op-type, computed from the Actions snapshot


    public int NewCount => Actions.Count(a => a.Op == SyncOp.Copy);
    /// <summary>
    /// Overwrites, with or without a kept version, count as changed.
    /// </summary>
    public int ChangedCount => Actions.Count(a => a.Op == SyncOp.Overwrite || a.Op == SyncOp.VersionCopy);
    public int MovedCount => Actions.Count(a => a.Op == SyncOp.Move);
    /// <summary>
    /// Deleted files and folders count as removed, while moves count separately.
    /// </summary>
    public int RemovedCount => Actions.Count(a => a.Op == SyncOp.Delete || a.Op == SyncOp.DeleteFolder);


    // ---------------------------------------


    /// <summary>
    /// The folder icon is loaded synchronously on first access.
    /// </summary>
    private ImageSource _icon;
    private bool _iconLoaded;

    public ImageSource IconPath
    {
      get
      {
        if (!_iconLoaded)
        {
          _iconLoaded = true;
          // Loaded once; the flag is set first so a null icon is not looked up again.
          _icon = IconHelper.FindIconForFolder(FolderPath, IconReader.IconSize.Small, forceLoadFromDisk: true);
        }
        return _icon;
      }
    }


    // ---------------------------------------
  }
}
