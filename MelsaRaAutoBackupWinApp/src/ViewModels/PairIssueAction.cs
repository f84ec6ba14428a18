/*
 * Lists three pair issue actions, with None first and therefore the default.
 */
namespace MelsaRa.AutoBackup.WinApp.ViewModels;

public enum PairIssueAction
{
    None,
    ChooseDestination,
    EditSources,
}
