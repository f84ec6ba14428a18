/*
 * Lists four folder preset kinds, with Library as value 0 and so the default.
 */
namespace MelsaRa.AutoBackup.WinApp.UI.Controls;

public enum AddFolderPresetKind
{
    Library,
    Media,
    AllFiles,
    OneDrive,
}
