using System;
using System.Linq;
using System.Windows;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.Windows;
using MelsaRa.AutoBackup.WinApp.Properties;
using MelsaRa.AutoBackup.WinApp.UI.Dialogs;
using MelsaRa.Shared.Lib.Base.Logging;
using MelsaRa.Shared.Lib.UI.Dialogs;

namespace MelsaRa.AutoBackup.WinApp.Logic;

/// <summary>
/// Asks — once — whether the agent should start with Windows and whether it
/// should have Start menu and desktop shortcuts, the first time there is
/// something worth watching for.
/// </summary>
public static class SetupPrompt
{
    /// <summary>
    /// Asks now if the answer has not been given and there is a pair to
    /// schedule, and says what was answered.
    /// </summary>
    /// <returns>
    /// <c>true</c> when the agent should be running; <c>false</c> when no pair is
    /// scheduled, autostart is off, or the question could not be asked.
    ///
    /// Cannot fail the program — a dialog that will not open must not take the
    /// backups down with it.
    /// </returns>
    public static bool EnsureConfigured(Window? owner = null)
    {
        try
        {
            // Once the location has been configured the dialog is never shown again; only the
            // autostart setting decides.
            if (AppConfig.Settings.ProgramLocationConfigured)
                // Already answered: the agent runs unless autostart is off.
                return AppConfig.Settings.AutostartMode != AutostartMode.Disabled;

            // Without a pair there is nothing to schedule, so nothing to ask yet.
            if (!HasScheduledPair())
                return false;

            var location = ProgramLocation.CurrentKind;
            // The move-to-a-permanent-location option is offered only when the program runs from a
            // volatile place and as a single-file deployment.
            var dialog = new SetupDialog(ProgramLocation.IsVolatile(location) && RecoveryDeployment.IsSingleFileDeployment, location,
                // Offered switched on until autostart has been configured; after
                // that, as configured.
                !AppConfig.Settings.AutostartConfigured || AppConfig.Settings.AutostartMode != AutostartMode.Disabled,
                AppConfig.Settings.StartMenuShortcut,
                AppConfig.Settings.DesktopShortcut)
            { Owner = owner };

            // The answer is applied however the dialog was closed; there is no separate path for a
            // dismissal.
            dialog.ShowDialog();
            Internals.Log?.Info("SetupPrompt: the user answered with {0}.", dialog.Summary);

            // True when the agent must start.
            return Apply(dialog);
        }
        catch (Exception ex)
        {
            // Any failure, including a dialog that will not open, is logged and reported as "not
            // running".
            Internals.Log?.Error("SetupPrompt.EnsureConfigured", ex);
            return false;
        }
    }

    /// <summary>
    /// Commits an answered dialog. Returns <c>true</c> when the agent must now be
    /// (made) running.
    /// </summary>
    private static bool Apply(SetupDialog dialog)
    {
        // Choosing to start with Windows always means the Folder mode; there is no other mode
        // chosen here.
        var autostart = dialog.StartWithWindows
            ? AutostartMode.CurrentUser
            : AutostartMode.Disabled;

        // Recorded whether or not the registration below succeeds.
        AppConfig.Settings.PermanentLocationWanted = dialog.MoveToPermanentLocation;
        AppConfig.Settings.ProgramLocationConfigured = true;

        // Shortcuts are applied after this even when autostart registration fails.
        var registered = AutostartManager.SetConfiguredMode(autostart);

        ShortcutManager.SetConfigured(dialog.StartMenuShortcut, dialog.DesktopShortcut);

        // An autostart that was asked for and could not be registered is said,
        // rather than leaving the user believing they have one.
        if (!registered && autostart != AutostartMode.Disabled)
        {
            MessageBoxEx.Show(Resources.Settings_Autostart_ApplyFailed, Resources.ApplicationName,
                MessageBoxButton.OK, MessageBoxImage.Warning);
            // False so the caller does not start an agent the user was just told has no autostart.
            return false;
        }

        return autostart != AutostartMode.Disabled;
    }

    /// <summary>
    /// True when at least one pair is both enabled and on a schedule — the
    /// only condition under which a task will exist.
    /// </summary>
    public static bool HasScheduledPair()
        => AppConfig.Settings?.Pairs is { } pairs
           && pairs.Any(p => p is not null && p.Enabled && p.Schedule is { Enabled: true });
}
