using MelsaRa.AutoBackup.LibEngine;
using MelsaRa.AutoBackup.LibEngine.Configuration;

namespace MelsaRa.AutoBackup.WinApp.Logic;

/// <summary>
/// The veto on toasts, in one place, so that every notification follows the
/// same setting.
///
/// A question is never vetoed: nothing can proceed without the answer, so
/// hiding the toast would leave the run waiting on something the person
/// cannot see.
/// </summary>
public static class TrayNotificationPolicy
{
    /// <summary>
    /// Whether a toast of this kind may be shown. <see cref="NotifyKind.Decision"/>
    /// is never vetoed: a run that asked the person something cannot progress
    /// until they answer.
    /// </summary>
    public static bool Allows(NotifyKind kind)
    {
        var level = AppConfig.Settings.TrayNotifications;

        // None and Decision pass whatever the setting, so even Silent shows questions.
        if (kind == NotifyKind.None || kind == NotifyKind.Decision)
            return true;

        // Levels nest: All shows everything, Activity shows runs and problems, Problems only
        // problems. Any other level shows nothing.
        return level switch
        {
            Settings.TrayNotificationLevel.Everything      => true,
            Settings.TrayNotificationLevel.RunsAndProblems => kind == NotifyKind.RunActivity || kind == NotifyKind.Problem,
            Settings.TrayNotificationLevel.ProblemsOnly => kind == NotifyKind.Problem,
            _                                       => false,   // Silent — decisions already passed above
        };
    }
}
