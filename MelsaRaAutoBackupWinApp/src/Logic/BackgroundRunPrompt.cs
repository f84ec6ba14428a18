using System.Windows;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.Windows;
using MelsaRa.AutoBackup.WinApp.Properties;
using MelsaRa.AutoBackup.WinApp.UI.Dialogs;
using MelsaRa.AutoBackup.WinApp.UI.Main;
using static MelsaRa.Shared.Lib.Base.Logging.Internals;
using MelsaRa.Shared.Lib.UI.Dialogs;

namespace MelsaRa.AutoBackup.WinApp.Logic;

/// <summary>
/// Asks a user who schedules backups whether they should run when the app is closed.
/// </summary>
/// <remarks>
/// Two things decide this: an autostart entry and the setting to stay resident in the tray.
/// A schedule never runs if the application is not around to start it, so the user is told
/// instead of silently missing runs.
/// </remarks>
public static class BackgroundRunPrompt
{
    /// <summary>
    /// True when no autostart is registered.
    /// </summary>
    public static bool AutostartMissing => AutostartManager.GetCurrentAutostartMode() == AutostartMode.Disabled;

    /// <summary>
    /// True when the app does not stay in the tray after its window closes.
    /// </summary>
    public static bool ResidencyMissing => !AppConfig.Settings.StayResidentInTray;

    /// <summary>
    /// Only users with an enabled scheduled pair are asked, and only while autostart or residency
    /// is still missing.
    /// </summary>
    public static bool NeedsAttention =>
        MainWindow.HasEnabledScheduledPair() && (AutostartMissing || ResidencyMissing);

    /// <summary>
    /// The startup check.
    /// </summary>
    /// <returns>Whether the dialog was shown.</returns>
    public static bool AskOnStartup(Window? owner)
    {
        try
        {
            // A start already in background is the application running — the paths below would
            // read "it will not run without you" on the very process that answers the question.
            if (AppConfig.StartInBackground)
            {
                return false;
            }

            // The suppression flag only affects the startup check; Ask called directly still shows
            // the dialog.
            if (AppConfig.Settings.BackgroundRunPromptSuppressed)
            {
                return false;
            }

            if (!NeedsAttention)
            {
                return false;
            }

            return Ask(owner);
        }
        catch (Exception ex)
        {
            Log?.Error($"{nameof(BackgroundRunPrompt)}.{nameof(AskOnStartup)}", ex);

            return false;
        }
    }

    /// <summary>Shows the dialog for the current situation.</summary>
    public static bool Ask(Window? owner)
    {
        try
        {
            // Both states are captured before the dialog is shown, so Apply acts on what the
            // dialog presented rather than on values that could change meanwhile.
            var autostartMissing = AutostartMissing;
            bool residencyMissing = ResidencyMissing;

            BackgroundRunDialog dialog = new(autostartMissing, residencyMissing, AppConfig.Settings.BackgroundRunPromptSuppressed) { Owner = owner };

            dialog.ShowDialog();

            Log?.Info("{0}: the user answered with {1}.", nameof(BackgroundRunPrompt), dialog.Summary);

            Apply(dialog, autostartMissing, residencyMissing);

            return true;
        }
        catch (Exception ex)
        {
            Log?.Error($"{nameof(BackgroundRunPrompt)}.{nameof(Ask)}", ex);

            return false;
        }
    }

    private static void Apply(BackgroundRunDialog dialog, bool autostartMissing, bool residencyMissing)
    {
        // The checkbox applies regardless of the answer below.
        AppConfig.Settings.BackgroundRunPromptSuppressed = dialog.DontAskAgain;

        // Declining is still saved, so the answer and the checkbox persist.
        if (!dialog.EnableBackgroundRun)
        {
            // Records that the autostart question has been answered.
            AppConfig.Settings.AutostartConfigured = true;

            Save();

            return;
        }

        // An autostart entry alone keeps nothing resident between the runs, so residency is
        // turned on as well.
        if (residencyMissing)
        {
            AppConfig.Settings.StayResidentInTray = true;
        }

        // Autostart is set to Tray when it is off or missing; a mode the user already chose is
        // kept. A failure is shown to the user, not thrown.
        if (!AutostartManager.SetConfiguredMode(autostartMissing || AppConfig.Settings.AutostartMode == AutostartMode.Disabled
                ? AutostartMode.CurrentUser
                : AppConfig.Settings.AutostartMode))
        {
            MessageBoxEx.Show(Resources.Settings_Autostart_ApplyFailed, Resources.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private static void Save()
    {
        try
        {
            AppConfig.Save(true);
        }
        catch (Exception ex)
        {
            Log?.Error($"{nameof(BackgroundRunPrompt)}.{nameof(Save)}", ex);
        }
    }
}
