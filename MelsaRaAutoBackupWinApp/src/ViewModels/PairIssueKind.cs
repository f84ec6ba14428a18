/*
 * Lists seventeen pair issue kinds. None is last, so its value is 16, and default(PairIssueKind)
 * is Disabled, not None.
 */
namespace MelsaRa.AutoBackup.WinApp.ViewModels;

public enum PairIssueKind
{
    Disabled,
    Running,
    SourceMissing,
    LastRunFailed,
    WrongDrive,
    DestinationFull,
    LastRunHadErrors,
    SourceSkipped,
    FilesSkipped,
    Cancelled,
    DestinationUnreachable,
    WaitingForDrive,
    PausedOnBattery,
    WaitingForIdle,
    NeverRun,
    Overdue,
    None,
}
