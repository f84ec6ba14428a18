/*
 * Lists six pair health states, with Healthy as value 0 and so the default.
 */
namespace MelsaRa.AutoBackup.WinApp.UI.Controls;

public enum PairHealth
{
    Healthy,
    Overdue,
    Error,
    Disabled,
    Running,
    Waiting,
}
