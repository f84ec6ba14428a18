/*
 * Presents a FileObject tree as view-model nodes with a three-state check box for choosing what to
 * restore. Each node keeps its parent and builds its child nodes lazily. Setting IsChecked writes
 * the enabled flag into the FileObject data, then raises change notifications down through child
 * nodes already built and up through every ancestor, whose getters recompute their state from
 * enabled-children counts.
 */
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.Shared.Lib.UI.MVVM;
using MelsaRa.Shared.Lib.UI.Support.Icons;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace MelsaRa.AutoBackup.WinApp.ViewModels
{
  public class RestoreNodeViewModel : ObservableObject
  {
    // ---------------------------------------

    #region properties

    /* The FileObject object which is represented here.
     */
    public FileObject FileObject { get; }


    /* The parent node, refreshed when the checked state of
     * this node changes.
     */
    private readonly RestoreNodeViewModel _parent;
    /// <summary>
    /// When given, replaces FileObject.Children as the source for child nodes; null falls back to
    /// the FileObject's own children.
    /// </summary>
    private readonly IEnumerable<FileObject> _childrenSource;
    /// <summary>
    /// Null until Children is first read; RefreshDown only walks nodes in this list, and nodes
    /// built later read current state anyway.
    /// </summary>
    private List<RestoreNodeViewModel> _children;


    private ImageSource _icon;
    /// <summary>
    /// Set before the lookup, so a null icon is not looked up again on later reads.
    /// </summary>
    private bool _iconLoaded;
    #endregion properties

    public RestoreNodeViewModel(FileObject fileObject, RestoreNodeViewModel parent, IEnumerable<FileObject> childrenOverride = null)
    {
      FileObject = fileObject;
      _parent = parent;
      _childrenSource = childrenOverride;
    }


    #region General propterties of the RestoreView treenode (which is the same as the underlying file where applicable)

    /* The info of the FileObject objects made accessible as
     * properties to enable dynamic binding.
     */
    public string Name { get { return FileObject.Name; } }
    public string FullPath { get { return FileObject.FullPath; } }
    public bool IsFolder { get { return FileObject.IsFolderOrRoot; } }
    public bool IsFile { get { return FileObject.IsFile; } }
    /// <summary>
    /// Files report no count, while folders report the FileObject's child totals here and in
    /// Length.
    /// </summary>
    public long? ChildrenCount { get { return IsFolder ? FileObject.ChildrenCount : null; } }
    public long? Length { get { return IsFolder ? FileObject.ChildrenLength : FileObject.Length; } }
    public DateTime? LastWriteTime
    {
      get
      {
        // A root shows the newest write time among its children; DateTime.MinValue means no time
        // is known and becomes null.
        DateTime childrenTime = FileObject.IsRoot ? FileObject.ChildrenMaxLastWriteTime : FileObject.LastWriteTime;
        return childrenTime != DateTime.MinValue ? childrenTime : null;
      }
    }


    public ImageSource IconPath
    {
      get
      {
        if (!_iconLoaded)
        {
          _iconLoaded = true;
          if (FileObject.IsFile)
            _icon = IconHelper.FindIconForFilename(FileObject.FullPath, IconReader.IconSize.Small, forceLoadFromDisk: true);
          else if (IsFolder)
            _icon = IconHelper.FindIconForFolder(FileObject.FullPath, IconReader.IconSize.Small, forceLoadFromDisk: true);
        }
        return _icon;
      }
    }


    /// <summary> Created lazily on first access. </summary>
    public IReadOnlyList<RestoreNodeViewModel> Children
    {
      get { return _children ?? (_children = (_childrenSource ?? FileObject.Children).Where(c => c != null).Select(c => new RestoreNodeViewModel(c, this)).ToList()); }
    }


    /// <summary> The children which are folders. </summary>
    public IEnumerable<RestoreNodeViewModel> FolderChildren => Children.Where(c => c.IsFolder);


    /// <summary>
    /// Three state checkbox. 
    /// </summary>
    public bool? IsChecked
    {
      get
      {
        // For a folder with children, no enabled children gives false, all enabled gives true, and
        // any other count gives null, the indeterminate state; for example, 2 of 5 enabled yields
        // null.
        if (IsFolder && FileObject.ChildrenCount > 0)
        {
          long _ChildrenCount = FileObject.ChildrenCountEnabled;
          if (_ChildrenCount == 0) return false;
          if (_ChildrenCount == FileObject.ChildrenCount) return true;
          else return null;
        }
        else
        {
          return FileObject.IsEnabled;
        }
      }
      set
      {
        // A null value from the three-state box is treated as unchecked.
        SetSubtreeEnabled(FileObject, value ?? false);
        RefreshDown();
        // Ancestors derive their state from counts, so each one up to the top is told to re-read
        // IsChecked.
        _parent?.RefreshUp();
      }
    }


    private static void SetSubtreeEnabled(FileObject fo, bool enabled)
    {
      if (fo == null) return;

      // A folder only gets its own flag set, without recursion; the root branch below is reached
      // only when IsFolder is false.
      if (fo.IsFolder)
      {
        fo.IsEnabled = enabled;
        return;
      }

      // A root with children has every child set first, then itself.
      if (fo.IsRoot && fo.Children != null && fo.Children.Count > 0)
      {
        foreach (FileObject child in fo.Children)
          SetSubtreeEnabled(child, enabled);

        fo.IsEnabled = enabled;
        return;
      }

      fo.IsEnabled = enabled; // file (or empty folder/root)
    }


    private void RefreshDown()
    {
      RaisePropertyChanged(nameof(IsChecked));
      if (_children != null)
        foreach (RestoreNodeViewModel child in _children) child.RefreshDown();
    }


    private void RefreshUp()
    {
      RaisePropertyChanged(nameof(IsChecked));
      _parent?.RefreshUp();
    }

    #endregion General propterties of the RestoreView treenode (which is the same as the underlying file where applicable)


    public void SetCheckedAll(bool enabled)
    {
      // Goes through the IsChecked setter so the data and both refresh passes stay in step.
      IsChecked = enabled;
    }

    // ---------------------------------------
  }
}
