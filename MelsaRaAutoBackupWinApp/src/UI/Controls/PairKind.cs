/*
 * Lists the two pair kinds, with Backup as value 0 and so the default.
 */
namespace MelsaRa.AutoBackup.WinApp.UI.Controls;

public enum PairKind
{
    Backup,
    Sync,
}
