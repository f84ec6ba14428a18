/*
 * Builds this application's settings window on top of a shared settings model, whose pages and
 * rows read and write AppConfig.Settings through getter and setter closures. The constructor first
 * snapshots the autostart, power and shortcut state, then registers the pages and hooks three
 * model events. Opened reloads the two embedded list controls. Changed recomputes AutostartChanged
 * for rows keyed "autostart." and refreshes the power pause. Committing applies the autostart mode
 * and the shortcuts where they differ from the snapshot, then moves the snapshot forward.
 * CreateDialog wraps the model in a window that refreshes while the backup state changes, and
 * callers read the flag properties once it closes.
 */
using System;
using System.Globalization;
using System.Windows;
using MelsaRa.AutoBackup.LibEngine;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.Windows;
using MelsaRa.AutoBackup.WinApp.Logic;
using MelsaRa.AutoBackup.WinApp.UI.Controls;
using MelsaRa.Shared.Lib.Base.Logging;
using MelsaRa.Shared.Lib.Base.Support;
using MelsaRa.Shared.Lib.UI.Dialogs;
using MelsaRa.Shared.Lib.UI.Settings;
using TrayNotificationLevel = MelsaRa.AutoBackup.LibEngine.Settings.TrayNotificationLevel;
using WinAppProperties = MelsaRa.AutoBackup.WinApp.Properties;

namespace MelsaRa.AutoBackup.WinApp.UI.Dialogs
{
    /// <summary>
    /// The host's settings editor.
    /// </summary>
    /// <remarks>
    /// The editor itself — model, page layout, navigation — is the shared UI
    /// library's. This class says what THIS app offers: which pages, which rows,
    /// and what each one reads and writes. The writes go through
    /// <see cref="AppConfig"/>.
    ///
    /// <para>
    /// The autostart mode and the shortcuts are applied when the dialog commits.
    /// </para>
    /// </remarks>
    public sealed class AppSettingsDialog
    {
        /// <summary>
        /// Names the pages a caller may ask to see first; PageKeyOf turns each into the key the
        /// model uses.
        /// </summary>
        public enum Page
        {
            General,
            Autostart,
            ProgramLocation,
            Notifications
        }

        /// <summary>
        /// Page keys shared between the SettingsPage constructors and PageKeyOf; a key used in both
        /// places must match exactly, or the initial page is not found.
        /// </summary>
        private const string PageAutostart = "autostart";
        private const string PageProgramLocation = "programlocation";
        private const string PageNotifications = "notifications";
        private const string PageTargetFolders = "targetfolders";
        private const string PageExcludedFolders = "excludedfolders";
        private const string PageFileGroups = "filegroups";

        // The resource keys of the status icons that are cleared on the dialog window.
        private static readonly string[] StatusIconKeys = { "Status.Success", "Status.Warning", "Status.Info" };

        /// <summary>
        /// One model per instance; every window built by CreateDialog from this instance shows the
        /// same pages, rows and snapshot fields.
        /// </summary>
        private readonly SettingsModel _model = new SettingsModel();

        /// <summary>
        /// Built once and reused across openings; OnOpened reloads them so each window shows
        /// current data.
        /// </summary>
        private readonly ExcludedFoldersControl _excludedFolders = new ExcludedFoldersControl();
        private readonly FileGroupsControl _fileGroups = new FileGroupsControl();
        /// <summary>
        /// Set by AddGeneralPage in the constructor; the two properties that read it fall back to
        /// false while it is null.
        /// </summary>
        private GeneralSettingsPage? _general;

        /// <summary>
        /// The steps run in a fixed order: title and initial page first, then the snapshot, then
        /// the pages, then the event hooks.
        /// </summary>
        public AppSettingsDialog(Page initialPage = Page.General)
        {
            _model.Title = WinAppProperties.Resources.SettingsDialog_Title;
            // For example, Page.Notifications becomes "notifications", and Page.General becomes
            // "general".
            _model.InitialPageKey = PageKeyOf(initialPage);

            // Must run before the pages are built, because the autostart mode row's getter returns
            // _openedAutostartMode rather than a stored setting.
            CaptureOpenedState();
            // The language row is disabled while a backup runs, and its hint appears only then;
            // the null hint hides it otherwise. CreateDialog's status handler re-evaluates both
            // through a refresh.
            _general = _model.AddGeneralPage(AppConfig.Settings, Globals.Localizations,
                new GeneralSettingsPageOptions
                {
                    LanguageEnabledWhen = () => !BackupStatus.Instance.IsRunning,
                    LanguageHint = () => BackupStatus.Instance.IsRunning
                        ? WinAppProperties.Resources.Settings_Language_DisabledDuringRun
                        : null
                });

            // Appended after the general page in this order; the log page comes last.
            _model.Pages.Add(BuildAutostartPage());
            _model.Pages.Add(BuildProgramLocationPage());
            _model.Pages.Add(BuildNotificationsPage());
            _model.Pages.Add(BuildTargetFoldersPage());
            _model.Pages.Add(BuildExcludedFoldersPage());
            _model.Pages.Add(BuildFileGroupsPage());
            _model.AddLogPage(AppConfig.Settings, null);

            // Hooked once here, so the handlers live as long as the model and serve every window
            // built from it.
            _model.Opened += OnOpened;
            _model.Changed += OnChanged;
            _model.Committing += OnCommitting;
        }

        /// <summary>Whether the user changed the view mode.</summary>
        public bool AppViewModeChanged => _general?.ViewModeChanged ?? false;

        /// <summary>Whether the user changed the language.</summary>
        public bool LanguageChanged => _general?.LanguageChanged ?? false;

        /// <summary>Whether the user changed a setting that only a restart applies.</summary>
        public bool AutostartChanged { get; private set; }

        /// <summary>
        /// Whether the user chose "Restart with administrative rights" — the window
        /// closes and the caller performs the relaunch.
        /// </summary>
        public bool RestartAsAdminRequested { get; private set; }

        /// <summary>
        /// Whether the user started the uninstall from here and the removal ran
        /// through — the application is about to close itself.
        /// </summary>
        public bool UninstallCompleted { get; private set; }

        /// <summary>
        /// Only the three listed values get their own key. Page.General, and any other value, falls
        /// through to "general".
        /// </summary>
        private static string PageKeyOf(Page page)
        {
            switch (page)
            {
                case Page.Autostart:
                    return PageAutostart;
                case Page.ProgramLocation:
                    return PageProgramLocation;
                case Page.Notifications:
                    return PageNotifications;
                default:
                    return "general";
            }
        }

        /// <summary>
        /// Casts the number to a single UTF-16 char, so only code points up to 0xFFFF come out
        /// right. Every value passed in this class is in that range; for example, 0xE7E8 gives a
        /// one-character string.
        /// </summary>
        private static string Glyph(int codePoint)
            => ((char)codePoint).ToString();

        /// <summary>
        /// Builds the label for a minutes option. One minute uses its own resource; any other
        /// count, such as 5, is put into the format resource as "5", written in the current
        /// culture.
        /// </summary>
        private static string Minutes(int minutes)
        {
            if (minutes == 1)
            {
                return WinAppProperties.Resources.Settings_Autostart_OneMinute;
            }

            return string.Format(CultureInfo.CurrentCulture,
                WinAppProperties.Resources.Settings_Autostart_Minutes_Format,
                minutes.ToString(CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// Builds the window with CreateDialog and shows it modally. A DialogResult of false or
        /// null both give false.
        /// </summary>
        public bool ShowDialog(Window owner)
            => ((Window)CreateDialog(owner)).ShowDialog() == true;

        /// <summary>
        /// Builds the window without showing it, so a caller owning a dismissable
        /// host — the tray menu's popup — can close that host first and show the dialog
        /// from its own <c>Closed</c> handler. Showing the dialog from the host's click
        /// handler would have the host's deactivation close it again a moment later.
        /// </summary>
        public SettingsDialog CreateDialog(Window owner)
        {
            // The window is bound to this instance's model and owned by the caller's window.
            SettingsDialog dialog = new SettingsDialog(_model) { Owner = owner };

            // The status icon resources are cleared on this window.
            foreach (string key in StatusIconKeys)
            {
                // Setting the key to null on the window's own resource dictionary means lookups
                // inside this window find that null entry before any application-level resource
                // with the same key.
                dialog.Resources[key] = null;
            }

            // A change of the backup state refreshes the dialog.
            // Unhooked again on close — the status outlives any one window.
            void OnBackupStatusChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                // A null property name means that all properties changed, so it is treated like a
                // change of IsRunning; changes of other properties are ignored.
                if (e.PropertyName == null || e.PropertyName == nameof(BackupStatus.IsRunning))
                {
                    // Invoke runs Refresh on the dialog's thread and waits for it, so the rows are
                    // re-evaluated whatever thread raised the event.
                    dialog.Dispatcher.Invoke(_model.Refresh);
                }
            }

            // The handler is a local function that captures this dialog, so each window subscribes
            // and unsubscribes its own handler.
            BackupStatus.Instance.PropertyChanged += OnBackupStatusChanged;
            dialog.Closed += (_, _) => BackupStatus.Instance.PropertyChanged -= OnBackupStatusChanged;

            return dialog;
        }

        // --- Autostart mode ---

        private AutostartMode _openedAutostartMode;
        /// <summary>
        /// Snapshots taken once by CaptureOpenedState. AutostartChanged compares the current values
        /// with these. The mode and the two shortcut flags also move forward after a successful
        /// apply, so a later commit only acts on newer differences.
        /// </summary>
        private bool _openedStayInTray;
        private bool _openedPreventSleep;
        private bool _openedRunOnBattery;
        private bool _openedStartMenuShortcut;
        private bool _openedDesktopShortcut;
        /// <summary>
        /// Kept as fields so the status note and SelectedAutostartMode can read the rows' current,
        /// not-yet-committed values.
        /// </summary>
        private SettingsChoice? _autostartModeRow;
        private SettingsToggle? _stayInTrayRow;

        /// <summary>
        /// Runs only from the constructor; opening another window from the same instance keeps the
        /// first snapshot.
        /// </summary>
        private void CaptureOpenedState()
        {
            // The mode comes from AutostartManager rather than from the stored setting, so the row
            // starts at the state that is actually in effect.
            _openedAutostartMode = AutostartManager.GetCurrentAutostartMode();
            _openedStayInTray = AppConfig.Settings.StayResidentInTray;
            _openedPreventSleep = AppConfig.Settings.PreventIdleSleepForSchedule;
            _openedRunOnBattery = AppConfig.Settings.RunOnBattery;
            _openedStartMenuShortcut = AppConfig.Settings.StartMenuShortcut;
            _openedDesktopShortcut = AppConfig.Settings.DesktopShortcut;
        }

        private SettingsPage BuildAutostartPage()
        {
            // The getter returns the snapshot, and the setter only writes the setting; the actual
            // registration happens at commit in ApplyAutostartMode. A value that is not an
            // AutostartMode is ignored. The row is disabled only when the current mode is
            // all-users and this process cannot write it, so the user cannot switch away from a
            // mode they could not restore.
            _autostartModeRow = new SettingsChoice
            {
                Key = "autostart.mode",
                Title = WinAppProperties.Resources.Settings_Autostart_Mode,
                Description = WinAppProperties.Resources.Settings_Autostart_Mode_Info,
                FallbackValue = AutostartMode.Disabled,
                Getter = () => (object)_openedAutostartMode,
                Setter = value =>
                {
                    // Pattern match that also rejects null.
                    if (value is AutostartMode mode)
                    {
                        AppConfig.Settings.AutostartMode = mode;
                    }
                },
                EnabledWhen = () => AutostartManager.CanWriteAllUsers
                                    || _openedAutostartMode != AutostartMode.AllUsers
            };

            _autostartModeRow.Add(AutostartMode.Disabled, WinAppProperties.Resources.Settings_Autostart_Mode_Disabled);
            _autostartModeRow.Add(AutostartMode.CurrentUser, WinAppProperties.Resources.Settings_Autostart_Mode_CurrentUser);
            // The all-users option is added through Options so that it can carry its own
            // condition: it needs both the write rights and a program location that supports it.
            _autostartModeRow.Options.Add(new SettingsChoiceOption(
                AutostartMode.AllUsers,
                WinAppProperties.Resources.Settings_Autostart_Mode_AllUsers)
            {
                EnabledWhen = () => AutostartManager.CanWriteAllUsers && ProgramLocation.SupportsAllUsersAutostart
            });

            // Kept in a field because EvaluateAutostartStatus reads its pending Value.
            _stayInTrayRow = new SettingsToggle
            {
                Key = "autostart.stayintray",
                Title = WinAppProperties.Resources.Settings_Autostart_StayInTray,
                Description = WinAppProperties.Resources.Settings_Autostart_StayInTray_Info,
                Getter = () => AppConfig.Settings.StayResidentInTray,
                Setter = value => AppConfig.Settings.StayResidentInTray = value
            };

            SettingsToggle preventSleepRow = new SettingsToggle
            {
                Key = "autostart.preventsleep",
                Title = WinAppProperties.Resources.Settings_Autostart_PreventSleep,
                Description = WinAppProperties.Resources.Settings_Autostart_PreventSleep_Info,
                Getter = () => AppConfig.Settings.PreventIdleSleepForSchedule,
                Setter = value => AppConfig.Settings.PreventIdleSleepForSchedule = value
            };

            // Shown only on machines with a battery.
            SettingsToggle runOnBatteryRow = new SettingsToggle
            {
                Key = "autostart.runonbattery",
                Title = WinAppProperties.Resources.Settings_Autostart_RunOnBattery,
                Description = WinAppProperties.Resources.Settings_Autostart_RunOnBattery_Info,
                Getter = () => AppConfig.Settings.RunOnBattery,
                Setter = value => AppConfig.Settings.RunOnBattery = value,
                VisibleWhen = PowerStatus.HasBattery
            };

            // --- Startup timing ---

            SettingsChoice startupDelayRow = new SettingsChoice
            {
                Key = "runtiming.startupdelay",
                Title = WinAppProperties.Resources.Settings_Autostart_StartupDelay,
                Description = WinAppProperties.Resources.Settings_Autostart_StartupDelay_Info,
                FallbackValue = 1,
                Getter = () => (object)AppConfig.Settings.StartupDelayMinutes,
                Setter = value =>
                {
                    // A value that is not an int leaves the stored delay unchanged.
                    if (value is int minutes)
                    {
                        AppConfig.Settings.StartupDelayMinutes = minutes;
                    }
                }
            };

            // The options are 0, 1, 2, 5, 10 and 30 minutes. Zero has its own "none" label, and 1
            // uses the singular label directly.
            startupDelayRow.Add(0, WinAppProperties.Resources.Settings_Autostart_StartupDelay_None);
            startupDelayRow.Add(1, WinAppProperties.Resources.Settings_Autostart_OneMinute);
            foreach (int minutes in new[] { 2, 5, 10, 30 })
            {
                startupDelayRow.Add(minutes, Minutes(minutes));
            }

            // Enabled only while the stored delay is above zero. Because it reads
            // AppConfig.Settings, a change in the delay row shows here after a refresh.
            SettingsToggle announceStartupRow = new SettingsToggle
            {
                Key = "runtiming.announcestartup",
                Title = WinAppProperties.Resources.Settings_Autostart_AnnounceStartupRun,
                Description = WinAppProperties.Resources.Settings_Autostart_AnnounceStartupRun_Info,
                Getter = () => AppConfig.Settings.AnnounceStartupRun,
                Setter = value => AppConfig.Settings.AnnounceStartupRun = value,
                EnabledWhen = () => AppConfig.Settings.StartupDelayMinutes > 0
            };

            // Plain toggle; the idle threshold row below depends on its stored value.
            SettingsToggle runOnlyWhenIdleRow = new SettingsToggle
            {
                Key = "runtiming.runonlywhenidle",
                Title = WinAppProperties.Resources.Settings_Autostart_RunOnlyWhenIdle,
                Description = WinAppProperties.Resources.Settings_Autostart_RunOnlyWhenIdle_Info,
                Getter = () => AppConfig.Settings.RunOnlyWhenIdle,
                Setter = value => AppConfig.Settings.RunOnlyWhenIdle = value
            };

            // Offers 1, 3, 5, 10, 15 and 30 minutes, with 5 as the fallback value. It is enabled
            // only while RunOnlyWhenIdle is on.
            SettingsChoice idleThresholdRow = new SettingsChoice
            {
                Key = "runtiming.idlethreshold",
                Title = WinAppProperties.Resources.Settings_Autostart_IdleThreshold,
                Description = WinAppProperties.Resources.Settings_Autostart_IdleThreshold_Info,
                FallbackValue = 5,
                Getter = () => (object)AppConfig.Settings.IdleThresholdMinutes,
                Setter = value =>
                {
                    // A value that is not an int leaves the stored threshold unchanged.
                    if (value is int minutes)
                    {
                        AppConfig.Settings.IdleThresholdMinutes = minutes;
                    }
                },
                EnabledWhen = () => AppConfig.Settings.RunOnlyWhenIdle
            };

            // One minute takes the singular label; the rest go through Minutes.
            idleThresholdRow.Add(1, WinAppProperties.Resources.Settings_Autostart_OneMinute);
            foreach (int minutes in new[] { 3, 5, 10, 15, 30 })
            {
                idleThresholdRow.Add(minutes, Minutes(minutes));
            }

            // Keyed with PageAutostart, so Page.Autostart opens this page.
            SettingsPage page = new SettingsPage(PageAutostart,
                WinAppProperties.Resources.MainWindow_Settings_Tab_Autostart, Glyph(0xE7E8));
            page.AddParagraph(WinAppProperties.Resources.Settings_Autostart_Info);
            // The first group holds the four rows whose keys start with "autostart.", which are
            // the ones OnChanged tracks.
            page.AddGroup(_autostartModeRow, _stayInTrayRow, preventSleepRow, runOnBatteryRow);
            // The second group holds the "runtiming." rows, which OnChanged returns from early.
            page.AddGroup(startupDelayRow, announceStartupRow, runOnlyWhenIdleRow, idleThresholdRow);

            // The status note is evaluated against the not-yet-applied rows — it
            // shows the state the current edit would leave behind.
            page.Add(new SettingsNote(EvaluateAutostartStatus));

            // Shown only while this process cannot write all-users autostart. Its button runs
            // RestartAsAdmin, which asks for confirmation first.
            page.Add(new SettingsGroup(new SettingsAction
            {
                Glyph = Glyph(0xE7EF),
                Description = WinAppProperties.Resources.Settings_Autostart_AdminRequired,
                ButtonText = WinAppProperties.Resources.Settings_Autostart_RestartAsAdmin,
                Invoke = RestartAsAdmin
            })
            {
                // This condition is the inverse of the write-rights part of the all-users option's
                // condition.
                VisibleWhen = () => !AutostartManager.CanWriteAllUsers
            });

            // Shown while the program location cannot support all-users autostart, which is the
            // other reason that option is disabled.
            page.Add(new SettingsGroup(new SettingsInfo
            {
                Glyph = Glyph(0xE946),
                Description = WinAppProperties.Resources.Settings_Autostart_AllUsersNeedsProgramFiles
            })
            {
                VisibleWhen = () => !ProgramLocation.SupportsAllUsersAutostart
            });

            // The page is appended to the model by the constructor.
            return page;
        }

        /// <summary>
        /// The checks run in order, and the first match wins. Without a scheduled pair it gives a
        /// neutral note; with a mode other than Disabled and the tray kept, it gives OK; with the
        /// tray off, it warns about the tray; otherwise, with the tray on but autostart disabled,
        /// it warns about autostart. For example, CurrentUser with the tray off gives the tray
        /// warning.
        /// </summary>
        private SettingsNoteState EvaluateAutostartStatus()
        {
            bool scheduled = SetupPrompt.HasScheduledPair();
            bool willStart = SelectedAutostartMode != AutostartMode.Disabled;
            // Treated as off while the row has not been built yet.
            bool trayResident = _stayInTrayRow?.Value ?? false;

            if (!scheduled)
            {
                return SettingsNoteState.Note(WinAppProperties.Resources.Settings_Autostart_Status_NoSchedule);
            }

            if (willStart && trayResident)
            {
                return SettingsNoteState.Ok(WinAppProperties.Resources.Settings_Autostart_Status_Protected);
            }

            if (!trayResident)
            {
                return SettingsNoteState.Warn(WinAppProperties.Resources.Settings_Autostart_Status_NoTray);
            }

            return SettingsNoteState.Warn(WinAppProperties.Resources.Settings_Autostart_Status_NoAutostart);
        }

        /// <summary>
        /// The row's pending value. It falls back to Disabled when the row is missing or holds
        /// something other than an AutostartMode.
        /// </summary>
        private AutostartMode SelectedAutostartMode
            => _autostartModeRow?.Value is AutostartMode mode ? mode : AutostartMode.Disabled;

        // --- Restart with administrative rights ---

        private void RestartAsAdmin(ISettingsDialogHost host)
        {
            // The box is not modal, and any answer other than Yes leaves everything unchanged.
            if (MessageBoxEx.Show(Shared.Lib.UI.Properties.Resources.Msg_RestartAsAdmin,
                    Shared.Lib.UI.Properties.Resources.Msg_RestartAsAdmin_Title,
                    MessageBoxButton.YesNo, MessageBoxImage.Question, isModal: false) != MessageBoxResult.Yes)
            {
                return;
            }

            // Set before closing, so the caller can read it once the window is gone.
            RestartAsAdminRequested = true;
            host.Close(accepted: true);
        }

        /// <summary>
        /// Registers the pending mode at commit. Nothing happens when it equals the snapshot.
        /// </summary>
        private void ApplyAutostartMode()
        {
            AutostartMode mode = SelectedAutostartMode;

            if (mode == _openedAutostartMode)
            {
                return;
            }

            // On failure the user is warned and the snapshot is kept, so a later commit tries
            // again and AutostartChanged still compares against the old mode.
            if (!AutostartManager.ApplyAutostartMode(mode))
            {
                MessageBoxEx.Show(WinAppProperties.Resources.Settings_Autostart_ApplyFailed, WinAppProperties.Resources.ApplicationName,
                    MessageBoxButton.OK, MessageBoxImage.Warning, isModal: false);

                return;
            }

            // After a success, the applied mode becomes the new baseline.
            _openedAutostartMode = mode;
        }

        // --- Program location and shortcuts ---

        private SettingsPage BuildProgramLocationPage()
        {
            // Shows the running executable, or an empty string when none is known. The move button
            // appears only for a single-file deployment that does not yet run from the permanent
            // location.
            SettingsAction runningRow = new SettingsAction
            {
                Key = "programlocation.current",
                Title = WinAppProperties.Resources.Settings_ProgramLocation_Current,
                Describe = () => ProgramLocation.RunningExecutable ?? string.Empty,
                ButtonText = WinAppProperties.Resources.Settings_ProgramLocation_Move,
                Invoke = MoveProgramToPermanentLocation,
                ButtonVisibleWhen = () => !ProgramLocation.RunsFromPermanentLocation
                                          && RecoveryDeployment.IsSingleFileDeployment
            };

            // These two toggles only write the settings; ApplyProgramLocationShortcuts creates or
            // removes the shortcut files at commit.
            SettingsToggle startMenuRow = new SettingsToggle
            {
                Key = "programlocation.startmenu",
                Title = WinAppProperties.Resources.Settings_ProgramLocation_StartMenu,
                Description = WinAppProperties.Resources.Settings_ProgramLocation_StartMenu_Info,
                Getter = () => AppConfig.Settings.StartMenuShortcut,
                Setter = value => AppConfig.Settings.StartMenuShortcut = value
            };

            SettingsToggle desktopRow = new SettingsToggle
            {
                Key = "programlocation.desktop",
                Title = WinAppProperties.Resources.Settings_ProgramLocation_Desktop,
                Description = WinAppProperties.Resources.Settings_ProgramLocation_Desktop_Info,
                Getter = () => AppConfig.Settings.DesktopShortcut,
                Setter = value => AppConfig.Settings.DesktopShortcut = value
            };

            SettingsPage page = new SettingsPage(PageProgramLocation,
                WinAppProperties.Resources.MainWindow_Settings_Tab_ProgramLocation, Glyph(0xE8B7));
            page.AddParagraph(WinAppProperties.Resources.Settings_ProgramLocation_Info);
            page.AddGroup(runningRow, startMenuRow, desktopRow);

            // A separate uninstall group, spaced 20 units below the rows above it.
            page.Add(new SettingsGroup(new SettingsAction
            {
                Title = WinAppProperties.Resources.Settings_ProgramLocation_Uninstall,
                Description = WinAppProperties.Resources.Settings_ProgramLocation_Uninstall_Info,
                ButtonText = WinAppProperties.Resources.Settings_ProgramLocation_Uninstall_Button,
                Invoke = Uninstall
            })
            {
                Margin = new Thickness(0, 20, 0, 0)
            });

            // The note is evaluated by EvaluateProgramLocationStatus.
            page.Add(new SettingsNote(EvaluateProgramLocationStatus));

            return page;
        }

        /// <summary>
        /// A requested move that has not happened yet wins over everything else, even when the
        /// program runs from a volatile place. Otherwise any non-volatile location is OK, and a
        /// volatile one gives a warning.
        /// </summary>
        private SettingsNoteState EvaluateProgramLocationStatus()
        {
            if (AppConfig.Settings.PermanentLocationWanted && !ProgramLocation.RunsFromPermanentLocation)
            {
                return SettingsNoteState.Note(WinAppProperties.Resources.Settings_ProgramLocation_Status_Pending);
            }

            if (!ProgramLocation.RunsFromVolatileLocation)
            {
                return SettingsNoteState.Ok(WinAppProperties.Resources.Settings_ProgramLocation_Status_Fine);
            }

            return SettingsNoteState.Warn(WinAppProperties.Resources.Settings_ProgramLocation_Status_Volatile);
        }

        /// <summary>
        /// Records the request and saves at once instead of waiting for commit. It then logs the
        /// request and refreshes, so the pending note and the button condition are re-evaluated
        /// before the information box names the target folder.
        /// </summary>
        private void MoveProgramToPermanentLocation(ISettingsDialogHost host)
        {
            AppConfig.Settings.PermanentLocationWanted = true;
            AppConfig.Settings.ProgramLocationConfigured = true;
            AppConfig.Save(true);

            Internals.Log?.Info("AppSettingsDialog: the user asked for the move to '{0}'; it happens at the next start.",
                ProgramLocation.PermanentFolder);

            host.Refresh();

            MessageBoxEx.Show(
                string.Format(CultureInfo.CurrentCulture,
                    WinAppProperties.Resources.Settings_ProgramLocation_Move_Scheduled,
                    ProgramLocation.PermanentFolder),
                WinAppProperties.Resources.ApplicationName,
                MessageBoxButton.OK, MessageBoxImage.Information, isModal: false);
        }

        /// <summary>
        /// When the flow reports that it did not complete, the window stays open and nothing
        /// changes. Otherwise the flag is set and the window closes without accepting.
        /// </summary>
        private void Uninstall(ISettingsDialogHost host)
        {
            if (!UninstallFlow.Run(host.Window))
            {
                return;
            }

            UninstallCompleted = true;
            host.Close(accepted: false);
        }

        /// <summary>
        /// Creates or removes the shortcuts the Program location page governs, at
        /// the current settings, where they differ from the last applied state.
        /// </summary>
        private void ApplyProgramLocationShortcuts()
        {
            // These are the values the toggles wrote, compared with the last applied state.
            bool startMenu = AppConfig.Settings.StartMenuShortcut;
            bool desktop = AppConfig.Settings.DesktopShortcut;

            if (startMenu == _openedStartMenuShortcut && desktop == _openedDesktopShortcut)
            {
                return;
            }

            // The choice is saved NOW, before the shortcuts are written, so that
            // the decision is kept even if the program stops in between.
            AppConfig.Settings.ProgramLocationConfigured = true;
            AppConfig.Save(true);

            // Each shortcut is touched only when its own flag changed. For example, if the Start
            // menu flag went from off to on and the desktop flag did not change, only
            // Apply(StartMenu, true) runs.
            if (startMenu != _openedStartMenuShortcut)
            {
                ShortcutManager.Apply(ShortcutLocation.StartMenu, startMenu);
            }

            if (desktop != _openedDesktopShortcut)
            {
                ShortcutManager.Apply(ShortcutLocation.Desktop, desktop);
            }

            // Becomes the new baseline, so a later commit in the same session does not repeat the
            // same writes.
            _openedStartMenuShortcut = startMenu;
            _openedDesktopShortcut = desktop;
        }

        // --- Notifications ---

        private SettingsPage BuildNotificationsPage()
        {
            // A choice among four notification levels; a value of any other type is ignored by the
            // setter.
            SettingsChoice levelRow = new SettingsChoice
            {
                Key = "notifications.level",
                Title = WinAppProperties.Resources.Settings_Notifications_Level,
                Description = WinAppProperties.Resources.Settings_Notifications_Level_Info,
                ControlMinWidth = 260,
                FallbackValue = TrayNotificationLevel.ProblemsOnly,
                Getter = () => (object)AppConfig.Settings.TrayNotifications,
                Setter = value =>
                {
                    if (value is TrayNotificationLevel level)
                    {
                        AppConfig.Settings.TrayNotifications = level;
                    }
                }
            };

            levelRow.Add(TrayNotificationLevel.Everything, WinAppProperties.Resources.Settings_Notifications_Level_Everything);
            levelRow.Add(TrayNotificationLevel.RunsAndProblems, WinAppProperties.Resources.Settings_Notifications_Level_RunsAndProblems);
            levelRow.Add(TrayNotificationLevel.ProblemsOnly, WinAppProperties.Resources.Settings_Notifications_Level_ProblemsOnly);
            levelRow.Add(TrayNotificationLevel.Nothing, WinAppProperties.Resources.Settings_Notifications_Level_Nothing);

            SettingsToggle announceRow = new SettingsToggle
            {
                Key = "notifications.announce",
                Title = WinAppProperties.Resources.Settings_Notifications_Announce,
                Description = WinAppProperties.Resources.Settings_Notifications_Announce_Info,
                Getter = () => AppConfig.Settings.AnnounceRunsBeforeStart,
                Setter = value => AppConfig.Settings.AnnounceRunsBeforeStart = value
            };

            SettingsPage page = new SettingsPage(PageNotifications,
                WinAppProperties.Resources.MainWindow_Settings_Tab_Notifications, Glyph(0xEA8F));

            page.AddParagraph(WinAppProperties.Resources.Settings_Notifications_Info);
            page.AddGroup(levelRow, announceRow);
            // A fixed informational note with no condition.
            page.Add(new SettingsNote
            {
                Text = WinAppProperties.Resources.Settings_Notifications_Always,
                Severity = SettingsNoteSeverity.Info
            });

            return page;
        }

        // --- Target folders ---

        private SettingsPage BuildTargetFoldersPage()
        {
            // While this toggle is off, the three template rows below are disabled, and
            // ExplainTemplate reports that the feature is off.
            SettingsToggle addRow = new SettingsToggle
            {
                Key = "targetfolders.add",
                Title = WinAppProperties.Resources.Settings_TargetFolders_Add,
                Description = WinAppProperties.Resources.Settings_TargetFolders_Add_Info,
                Getter = () => AppConfig.Settings.AddPathToTargetDevice,
                Setter = value => AppConfig.Settings.AddPathToTargetDevice = value
            };

            // Each template row is bound to one TargetFolderTemplates property, with that
            // template's default shown as the placeholder.
            SettingsTextBox backupRow = TemplateRow("targetfolders.backup",
                WinAppProperties.Resources.Settings_TargetFolders_Backup, TargetFolderTemplates.DefaultBackup,
                () => TargetFolderTemplates.Backup, value => TargetFolderTemplates.Backup = value);

            SettingsTextBox syncRow = TemplateRow("targetfolders.sync",
                WinAppProperties.Resources.Settings_TargetFolders_Sync, TargetFolderTemplates.DefaultSync,
                () => TargetFolderTemplates.Sync, value => TargetFolderTemplates.Sync = value);

            SettingsTextBox restoreRow = TemplateRow("targetfolders.restore",
                WinAppProperties.Resources.Settings_TargetFolders_Restore, TargetFolderTemplates.DefaultRestore,
                () => TargetFolderTemplates.Restore, value => TargetFolderTemplates.Restore = value);

            SettingsPage page = new SettingsPage(PageTargetFolders,
                WinAppProperties.Resources.MainWindow_Settings_Tab_TargetFolders, Glyph(0xE8F4));
            page.AddParagraph(WinAppProperties.Resources.Settings_TargetFolders_Info);
            page.AddGroup(addRow, backupRow, syncRow, restoreRow);

            page.Add(new SettingsNote
            {
                Text = WinAppProperties.Resources.Settings_TargetFolders_Placeholders,
                Severity = SettingsNoteSeverity.Info
            });

            return page;
        }

        /// <summary>
        /// A template row showing the folder it would create, resolved against
        /// the clock — evaluated again on every refresh, so a page left open across
        /// New Year shows the new folder.
        /// </summary>
        private static SettingsTextBox TemplateRow(string key, string title, string fallback,
            Func<string> getter, Action<string> setter)
        {
            // Templates are limited to 200 characters. The row is enabled only while
            // AddPathToTargetDevice is on.
            SettingsTextBox row = new SettingsTextBox
            {
                Key = key,
                Title = title,
                Placeholder = fallback,
                ControlMinWidth = 260,
                MaxLength = 200,
                Getter = getter,
                Setter = value => setter(value),
                EnabledWhen = () => AppConfig.Settings.AddPathToTargetDevice
            };

            // Assigned after construction because both closures need the row itself, to read its
            // current, unsaved Value on every refresh.
            row.Describe = () => DescribeTemplate(row.Value, fallback);
            row.Explain = () => ExplainTemplate(row.Value, fallback);

            return row;
        }

        /// <summary>
        /// Blank or whitespace-only input previews the fallback template. When the preview is null
        /// or empty, the "none" text is shown instead of the formatted example.
        /// </summary>
        private static string DescribeTemplate(string? typed, string fallback)
        {
            string? folder = TargetFolderTemplates.Preview(string.IsNullOrWhiteSpace(typed) ? fallback : typed);

            return string.IsNullOrEmpty(folder)
                ? WinAppProperties.Resources.Settings_TargetFolders_Example_None
                : string.Format(CultureInfo.CurrentCulture,
                    WinAppProperties.Resources.Settings_TargetFolders_Example, folder);
        }

        /// <summary>The row's remark when the feature is off or its folder name needs cleaning up.</summary>
        private static string? ExplainTemplate(string? typed, string fallback)
        {
            // While the feature is off, this remark is shown whatever the template says.
            if (!AppConfig.Settings.AddPathToTargetDevice)
            {
                return WinAppProperties.Resources.Settings_TargetFolders_Disabled;
            }

            // The check resolves the template against the current time. It gives null, which means
            // no remark, when nothing needs cleaning up.
            return TargetFolderTemplate.NeedsCleanup(
                       string.IsNullOrWhiteSpace(typed) ? fallback : typed, DateTime.Now)
                ? WinAppProperties.Resources.Settings_TargetFolders_Cleaned
                : null;
        }

        // --- Excluded folders ---

        // --- Backup File Groups ---

        private SettingsPage BuildExcludedFoldersPage()
            => SettingsPage.ForControl(PageExcludedFolders,
                WinAppProperties.Resources.MainWindow_Settings_Tab_ExcludedFolders, Glyph(0xED25), _excludedFolders);

        /// <summary>
        /// Wraps the shared control as a whole page; its data is reloaded in OnOpened.
        /// </summary>
        private SettingsPage BuildFileGroupsPage()
            => SettingsPage.ForControl(PageFileGroups,
                WinAppProperties.Resources.MainWindow_Settings_Tab_FileGroups, Glyph(0xE71C), _fileGroups);

        private void OnOpened(object? sender, EventArgs e)
        {
            // The controls are re-read each time the dialog opens.
            _excludedFolders.Update();
            // The same control instances serve every window built from this instance.
            _fileGroups.Update();
        }

        /// <summary>
        /// The prefix test is ordinal. For example, "autostart.mode" passes, while
        /// "runtiming.startupdelay" and "notifications.level" return early.
        /// </summary>
        private void OnChanged(object? sender, SettingsChangedEventArgs e)
        {
            // Only the autostart rows are tracked here.
            if (!e.Key.StartsWith(AutostartKeyPrefix, StringComparison.Ordinal))
            {
                return;
            }

            // Marks autostart as configured as soon as any autostart row changes, even if the
            // value is later changed back.
            AppConfig.Settings.AutostartConfigured = true;

            // Compared against the state captured when the dialog opened.
            AutostartChanged = SelectedAutostartMode != _openedAutostartMode
                || AppConfig.Settings.StayResidentInTray != _openedStayInTray
                || AppConfig.Settings.PreventIdleSleepForSchedule != _openedPreventSleep
                || AppConfig.Settings.RunOnBattery != _openedRunOnBattery;

            // A changed rule must not leave a running backup answering with the old one.
            PowerPause.Refresh();
        }

        /// <summary>
        /// Runs when the model commits. The mode is applied before the shortcuts, and each step
        /// compares against its own baseline.
        /// </summary>
        private void OnCommitting(object? sender, EventArgs e)
        {
            // The autostart mode is applied when the dialog commits.
            ApplyAutostartMode();

            // The shortcuts likewise.
            ApplyProgramLocationShortcuts();
        }

        /// <summary>
        /// Matches the keys of the four rows in the autostart page's first group.
        /// </summary>
        private const string AutostartKeyPrefix = "autostart.";
        private const string RunTimingKeyPrefix = "runtiming.";
    }
}
