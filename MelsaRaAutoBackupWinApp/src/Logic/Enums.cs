/*
 * Declares enums shared by the app logic and the TrayNotifyHandler delegate. The delegate takes a
 * NotifyLevel, and its optional target defaults to null.
 */
namespace MelsaRa.AutoBackup.WinApp.Logic;

public enum RunKind
{
    Backup,
    Sync,
    Restore,
}

public enum NotifyLevel
{
    Info,
    Warning,
    Error
}

public enum InterruptionReason
{
    DriveDisconnected,
    MeteredConnection,
    OnBattery,
}

internal enum TrayState
{
    Unprotected,
    Healthy,
    Scheduled,
    Watching,
    Starting,
    Running,
    Paused,
    Problems,
    Error,
}

public enum PowerPauseReason
{
    None,
    OnBattery,
    BatterySaver,
}

public delegate void TrayNotifyHandler(string title, string text, NotifyLevel level, NotifyKind kind, NotifyTarget? target = null);
