/*
 * Lists four secondary metric styles, with Default as value 0.
 */
namespace MelsaRa.AutoBackup.WinApp.UI.Controls;

public enum MetricSecondaryStyle
{
    Default,
    Success,
    Warning,
    Muted,
}
