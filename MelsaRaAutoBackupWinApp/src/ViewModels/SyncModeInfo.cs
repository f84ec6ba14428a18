using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.WinApp.Properties;
using System;
using System.Windows;
using System.Windows.Media;

namespace MelsaRa.AutoBackup.WinApp.ViewModels
{
  /// <summary>
  /// Static lookup for the per-mode visual identity: short title, yellow source-folder icon,
  /// mode icon, longer explanation. Single source of truth for the cards rendering in Tab Edit,
  /// Tab Actions and Tab Restore and for the mode-picker dialog. Renders relative to the sync
  /// pair's source folder: the source-folder icon is the same for every mode, the destination-
  /// folder icon tracks the mode's color and acts as the receiving-end crosshair.
  /// </summary>
  public static class SyncModeInfo
  {
    // The mode-agnostic source-folder icon, yellow regardless of mode:
    public const string SourceFolderIconKey = "Icon.Folder.Yellow";


    /// <summary>
    /// Unknown values fall through to Backup in every lookup here, so a new mode that is not added
    /// to each switch shows as Backup.
    /// </summary>
    public static string GetTitle(SyncPair.SyncModeEnum mode)
    {
      switch (mode)
      {
        case SyncPair.SyncModeEnum.Contribute: return Resources.SyncMode_Contribute_Title;
        case SyncPair.SyncModeEnum.Merge: return Resources.SyncMode_Merge_Title;
        // Mirror uses the Echo title and text resources but the Mirror name resource.
        case SyncPair.SyncModeEnum.Echo: return Resources.SyncMode_Echo_Title;
        case SyncPair.SyncModeEnum.Synchronize: return Resources.SyncMode_Sync_Title;
        case SyncPair.SyncModeEnum.Backup:
        default: return Resources.SyncMode_Backup_Title;
      }
    }


    public static string GetName(SyncPair.SyncModeEnum mode)
    {
      switch (mode)
      {
        // Contribute uses the Copy name resource and the Copy icon, but the Contribute title and
        // text.
        case SyncPair.SyncModeEnum.Contribute: return Resources.SyncMode_Copy_Name;
        case SyncPair.SyncModeEnum.Merge: return Resources.SyncMode_Merge_Name;
        case SyncPair.SyncModeEnum.Echo: return Resources.SyncMode_Mirror_Name;
        case SyncPair.SyncModeEnum.Synchronize: return Resources.SyncMode_Sync_Name;
        case SyncPair.SyncModeEnum.Backup:
        default: return Resources.SyncMode_Backup_Name;
      }
    }


    public static string GetExplanation(SyncPair.SyncModeEnum mode)
    {
      switch (mode)
      {
        case SyncPair.SyncModeEnum.Contribute: return Resources.SyncMode_Contribute_Text;
        case SyncPair.SyncModeEnum.Merge: return Resources.SyncMode_Merge_Text;
        case SyncPair.SyncModeEnum.Echo: return Resources.SyncMode_Echo_Text;
        case SyncPair.SyncModeEnum.Synchronize: return Resources.SyncMode_Sync_Text;
        case SyncPair.SyncModeEnum.Backup:
        default: return Resources.SyncMode_Backup_Text;
      }
    }


    /// <summary>
    /// Keys must match resources registered at application level; FindIcon returns null for a
    /// missing key.
    /// </summary>
    public static string GetIconKey(SyncPair.SyncModeEnum mode)
    {
      switch (mode)
      {
        case SyncPair.SyncModeEnum.Contribute: return "Icon.Mode.Copy";
        case SyncPair.SyncModeEnum.Merge: return "Icon.Mode.Merge";
        case SyncPair.SyncModeEnum.Echo: return "Icon.Mode.Mirror";
        case SyncPair.SyncModeEnum.Synchronize: return "Icon.Mode.Sync";
        case SyncPair.SyncModeEnum.Backup:
        default: return "Icon.Mode.Backup";
      }
    }


    public static ImageSource GetIcon(SyncPair.SyncModeEnum mode)
    {
      return FindIcon(GetIconKey(mode));
    }


    /// <summary>
    /// Destination-folder icon key. Tracks the mode's color so the destination reads as the
    /// receiving end of the mode's crosshair against the mode-agnostic yellow source folder.
    /// Backup has no destination semantics, so the destination folder stays neutral yellow too.
    /// </summary>
    public static string GetFolderIconKey(SyncPair.SyncModeEnum mode)
    {
      switch (mode)
      {
        case SyncPair.SyncModeEnum.Contribute: return "Icon.Folder.Blue";
        case SyncPair.SyncModeEnum.Merge: return "Icon.Folder.Green";
        case SyncPair.SyncModeEnum.Echo: return "Icon.Folder.Red";
        case SyncPair.SyncModeEnum.Synchronize: return "Icon.Folder.Purple";
        case SyncPair.SyncModeEnum.Backup:
        // Backup uses the same yellow key as the source folder.
        default: return SourceFolderIconKey;
      }
    }


    public static ImageSource GetFolderIcon(SyncPair.SyncModeEnum mode)
    {
      return FindIcon(GetFolderIconKey(mode));
    }


    /// <summary>
    /// Resolves an icon through the application-level resource dictionary. Returns null
    /// if no such resource is registered, leaving the consumer to fall back to its standard look.
    /// </summary>
    public static ImageSource FindIcon(string key)
    {
      // Null when there is no current Application, such as in a designer or test, or when the
      // resource is not an ImageSource.
      return Application.Current?.TryFindResource(key) as ImageSource;
    }
  }
}
