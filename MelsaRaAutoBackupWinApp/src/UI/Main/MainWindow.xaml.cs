using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Microsoft.Win32;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.Sync;
using MelsaRa.AutoBackup.LibEngine.Windows;
using MelsaRa.AutoBackup.WinApp.Licensing;
using MelsaRa.AutoBackup.WinApp.Logic;
using MelsaRa.AutoBackup.WinApp.UI.Dialogs;
using MelsaRa.Shared.Lib.UI.Dialogs;
using MelsaRa.License.SharedLib.Data;
using AppResources = MelsaRa.AutoBackup.WinApp.Properties.Resources;
using static MelsaRa.Shared.Lib.Base.Logging.Internals;

namespace MelsaRa.AutoBackup.WinApp.UI.Main;

/// <summary>
/// The application window: hosts the pages (Home, create-pair chooser, backup and restore wizards,
/// scheduling, search) and starts what runs in the background - the agent, the interruption watch
/// and the tray icon - once the licence check has passed.
/// </summary>
public partial class MainWindow : Window
{
    private const int WM_DEVICECHANGE = 0x0219;
    private const int DBT_DEVICEARRIVAL = 0x8000;
    private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

    /// <summary>Held while idle sleep is to be prevented (see <see cref="ApplyIdleSleepSetting"/>).</summary>
    private static KeepSystemAwake? _idleSleepBlock;

    private LicenseWrapper? _license;
    private RegWizardWrapper? _regWizard;
    private AppLiveUpdate? _liveUpdate;
    private BackupAgent? _agent;
    private TrayIconManager? _tray;
    private HwndSource? _hwndSource;
    private bool _started;
    private bool _exiting;
    private double _normalHeight;
    private double _normalMinHeight;

    /// <summary>Start a backup of the backup pairs after the window is shown (/BACKUP).</summary>
    public bool RunBackup { get; set; }

    /// <summary>The parsed command line; its /SYNC:, /SYNCID:, /SYNCALL and /PREVIEW switches start a run too.</summary>
    public AppStartUI.Parameters? StartParameters { get; set; }

    public MainWindow()
    {
        InitializeComponent();

        HomePage.MyFilesClick += (s, e) => ShowBackupWizard(() => BackupPage.InitForMyFiles());
        HomePage.AddBackupClick += (s, e) => ShowBackupWizard(() => BackupPage.InitWizard(false));
        HomePage.AddSyncClick += (s, e) => ShowBackupWizard(BackupPage.InitWizardForSync);
        HomePage.CreateCustomClick += (s, e) => ShowPage(CreatePairPage);
        HomePage.AddRestoreClick += (s, e) => ShowRestoreWizard(RestorePage.InitWizard);
        HomePage.AddScheduleBackupClick += (s, e) => ShowPage(SchedulingPage);
        HomePage.RestorePairRequested += pair => ShowRestoreWizard(() => RestorePage.InitRestoreForPair(pair));
        HomePage.EditPairRequested += (pair, _) => ShowBackupWizard(() => BackupPage.InitForEditPair(pair));
        HomePage.PageHeadingChanged += (title, subline) => { if (HomePage.IsVisible) SetHeading(title, subline); };
        HomePage.PairsChanged += () => { ApplyIdleSleepSetting(); _tray?.Refresh(); };
        HomePage.ShowProgramLocationSettingsRequested += () => OpenSettings(AppSettingsDialog.Page.ProgramLocation);
        HomePage.FixBackgroundRunRequested += () => { BackgroundRunPrompt.Ask(this); HomePage.UpdateInfoTexts(); };
        HomePage.OverviewPairList.CallAfterFinishedFunction = (_, shutdownComputer, exitApplication) => FinishAfterRun(shutdownComputer, exitApplication);

        CreatePairPage.AddBackupClick += (s, e) => ShowBackupWizard(() => BackupPage.InitWizard(false));
        CreatePairPage.AddSyncClick += (s, e) => ShowBackupWizard(BackupPage.InitWizardForSync);
        CreatePairPage.BackClick += (s, e) => ShowHome();

        BackupPage.CallAfterFinishedFunction = BackupFinished;
        BackupPage.BackToChooserAction = () => ShowPage(CreatePairPage);
        BackupPage.SetTitleFunction = (title, allowNavigation) => { SetHeading(title, null); SetNavigationEnabled(allowNavigation); };
        BackupPage.UpdateMainToolbarCallback = progressShown => SetNavigationEnabled(!progressShown);
        BackupPage.BackupJobItemsDataGrid_Init();

        RestorePage.CallAfterFinishedFunction = RestoreFinished;
        RestorePage.SetTitleFunction = (title, allowNavigation) => { SetHeading(title, null); SetNavigationEnabled(allowNavigation); };
        RestorePage.BackupItemsDataGrid_Init();

        SchedulingPage.CallAfterFinishedFunction = ShowHome;
        SchedulingPage.CallAfterUpdatedFunction = () =>
        {
            BackupAgent.ResyncMonitor();
            ApplyIdleSleepSetting();
            HomePage.UpdateScheduledRunsTexts();
        };

        SearchPage.CloseRequested += () => { SearchPage.CancelSearch(); ShowHome(); };
    }

    // ---- members the pages and the agent call ----------------------------------------------

    /// <summary>
    /// Keeps the computer from falling asleep while a scheduled pair is enabled and the setting asks
    /// for it; lets it sleep again otherwise.
    /// </summary>
    public static void ApplyIdleSleepSetting()
    {
        var dispatcher = Application.Current?.Dispatcher;
        // The block belongs to the UI thread, which lives as long as the program.
        if (dispatcher is not null && !dispatcher.CheckAccess())
        {
            dispatcher.BeginInvoke(new Action(ApplyIdleSleepSetting));
            return;
        }

        bool keepAwake = AppConfig.Settings?.PreventIdleSleepForSchedule == true && HasEnabledScheduledPair();
        if (keepAwake && _idleSleepBlock is null)
        {
            _idleSleepBlock = new KeepSystemAwake();
        }
        else if (!keepAwake && _idleSleepBlock is not null)
        {
            _idleSleepBlock.Dispose();
            _idleSleepBlock = null;
        }
    }

    /// <summary>Whether any enabled pair has an enabled schedule.</summary>
    public static bool HasEnabledScheduledPair() => SetupPrompt.HasScheduledPair();

    /// <summary>Shows the window when it is hidden or minimised, hides it otherwise (tray double-click).</summary>
    public void ToggleVisibility()
    {
        if (IsVisible && WindowState != WindowState.Minimized && Opacity > 0)
        {
            Hide();
        }
        else
        {
            ShowAndActivate();
        }
    }

    /// <summary>Brings the page that hosts <paramref name="page"/> to the front.</summary>
    public void RevealHostedPage(FrameworkElement page)
    {
        DependencyObject? node = page;
        while (node is not null && !(node is UIElement element && Pages.Children.Contains(element)))
        {
            node = LogicalTreeHelper.GetParent(node) ?? (node is Visual ? VisualTreeHelper.GetParent(node) : null);
        }

        if (node is FrameworkElement hosted)
        {
            ShowPage(hosted);
        }
    }

    /// <summary>Continues a backup that a system event interrupted: its pair is caught up with progress on Home.</summary>
    public void ContinueTrayBackup(List<SyncPair> pairs)
    {
        SyncPair? pair = (pairs ?? new List<SyncPair>())
            .Select(p => AppConfig.Settings?.Pairs?.FindById(p?.ID ?? Guid.Empty))
            .FirstOrDefault(p => p is not null);
        if (pair is null)
        {
            return;
        }

        ShowHome();
        HomePage.OverviewPairList.CatchUpPairWithProgress(pair);
    }

    /// <summary>A progress page was shown or hidden; while one is shown no other job can be started from the toolbar.</summary>
    public void SetOperationPageActive(bool active) => SetNavigationEnabled(!active);

    /// <summary>"Run in background": the run goes on, the window returns to Home.</summary>
    public void LeaveRunToHome()
    {
        SetNavigationEnabled(true);
        ShowHome();
    }

    /// <summary>The progress page as a compact band: toolbar and status bar go, the window may shrink to the band.</summary>
    public void SetCompactRunMode(bool compact, double minContentHeight)
    {
        if (compact)
        {
            _normalHeight = Height;
            _normalMinHeight = MinHeight;
            Toolbar.Visibility = Visibility.Collapsed;
            StatusBar.Visibility = Visibility.Collapsed;
            // The window frame and the page margin come on top of the band's own height.
            double chrome = ActualHeight - ((FrameworkElement)Content).ActualHeight + Pages.Margin.Top + Pages.Margin.Bottom;
            MinHeight = Math.Max(0, minContentHeight) + chrome;
            Height = MinHeight;
        }
        else
        {
            Toolbar.Visibility = Visibility.Visible;
            StatusBar.Visibility = Visibility.Visible;
            if (_normalMinHeight > 0)
            {
                MinHeight = _normalMinHeight;
                Height = Math.Max(_normalHeight, MinHeight);
            }
        }
    }

    // ---- start ----------------------------------------------------------------------------

    private void Window_SourceInitialized(object? sender, EventArgs e)
    {
        try
        {
            if (!string.IsNullOrEmpty(AppConfig.Settings?.WindowPlacement))
            {
                this.SetPlacement(AppConfig.Settings.WindowPlacement, AppConfig.StartInBackground);
            }
        }
        catch (Exception ex)
        {
            Log?.Warning("The window placement could not be restored: {0}", ex.Message);
        }

        _hwndSource = PresentationSource.FromVisual(this) as HwndSource;
        _hwndSource?.AddHook(WndProc);
    }

    private bool CommandLineRunRequested =>
        RunBackup
        || StartParameters is { SyncAll: true }
        || StartParameters is { RunPreview: true }
        || !string.IsNullOrEmpty(StartParameters?.SyncName)
        || !string.IsNullOrEmpty(StartParameters?.SyncId);

    private async void Window_Loaded(object sender, RoutedEventArgs e)
    {
        if (_started)
        {
            return;
        }
        _started = true;

        ShowHome();

        // The licence check comes first: nothing runs without it.
        _license = new LicenseWrapper();
        _regWizard = new RegWizardWrapper(UpdateLicenseInfo, _license.ClientLicense);
        if (!UpdateLicenseInfo())
        {
            MessageBoxEx.Show(AppResources.MainWindow_LicenseCheckError_Text, AppResources.MainWindow_LicenseCheckError_Title,
                MessageBoxButton.OK, MessageBoxImage.Error);
            ExitApplication(CommandLineExitCode.Failed);
            return;
        }

        if (CommandLineRunRequested)
        {
            int exitCode = await RunFromCommandLineAsync();
            ExitApplication(exitCode);
            return;
        }

        // A recovery start opens the backup it was started from and runs nothing in the background.
        if (RecoveryLaunch.IsActive)
        {
            Title = AppResources.Recovery_WindowTitle;
            ShowRestoreWizard(() => RestorePage.InitRestoreForRecoveryLaunch(RecoveryLaunch.DestinationRoot ?? string.Empty,
                RecoveryLaunch.Config?.PairName ?? string.Empty));
            return;
        }

        StartBackground();

        if (AppConfig.StartInBackground)
        {
            Hide();
        }
        else
        {
            BackgroundRunPrompt.AskOnStartup(this);
        }

        _liveUpdate = new AppLiveUpdate(_license);
        _liveUpdate.DoUpdateCheck(false);
    }

    /// <summary>Validates the licence and shows its state in the title; false when no licence or trial is in force.</summary>
    private bool UpdateLicenseInfo()
    {
        if (_license is null)
        {
            return false;
        }

        try
        {
            switch (_license.ValidateLicense().Validity)
            {
                case OOLicenseResult.LicenseValidityEnum.Valid:
                    Title = AppResources.ApplicationName;
                    return true;
                case OOLicenseResult.LicenseValidityEnum.Trial:
                    Title = AppResources.App_Title_UnregisteredTrial;
                    return true;
            }
        }
        catch (Exception ex)
        {
            Log?.Error("License check", ex);
        }

        return false;
    }

    /// <summary>The tray icon, the agent (scheduled and continuous runs), the interruption watch and the system hooks.</summary>
    private void StartBackground()
    {
        _tray = new TrayIconManager(NavigateTo, CreateBackupNow, () => RequestExit(confirm: true));

        RunInterruptionWatch.Notify = _tray.Notify;
        RunInterruptionWatch.Start();
        InterruptedRun.Instance.Raised += InterruptedRunWindow.ShowFor;
        BackupStatus.Instance.ShowProgressRequested += OnShowProgressRequested;
        SystemEvents.PowerModeChanged += OnPowerModeChanged;

        _agent = new BackupAgent(_tray.Notify);
        _agent.Start();

        ApplyIdleSleepSetting();
        _tray.Refresh();
    }

    private void StopBackground()
    {
        SystemEvents.PowerModeChanged -= OnPowerModeChanged;
        BackupStatus.Instance.ShowProgressRequested -= OnShowProgressRequested;
        InterruptedRun.Instance.Raised -= InterruptedRunWindow.ShowFor;
        InterruptedRunWindow.CloseCurrent();
        RunInterruptionWatch.Stop();
        RunInterruptionWatch.Notify = null;
        _agent?.Stop();
        _agent = null;
        _hwndSource?.RemoveHook(WndProc);
        _idleSleepBlock?.Dispose();
        _idleSleepBlock = null;
        _tray?.Dispose();
        _tray = null;
    }

    private void OnPowerModeChanged(object? sender, PowerModeChangedEventArgs e)
    {
        if (e.Mode == PowerModes.Resume)
        {
            Dispatcher.BeginInvoke(new Action(() => _agent?.OnResume()));
        }
    }

    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        if (msg == WM_DEVICECHANGE)
        {
            int change = wParam.ToInt32();
            if (change == DBT_DEVICEARRIVAL)
            {
                _agent?.OnDeviceArrival();
            }
            if (change == DBT_DEVICEARRIVAL || change == DBT_DEVICEREMOVECOMPLETE)
            {
                RunInterruptionWatch.OnDeviceChanged();
            }
        }

        return IntPtr.Zero;
    }

    private void OnShowProgressRequested(Action? reveal)
    {
        ShowAndActivate();
        if (reveal is not null)
        {
            reveal();
        }
        else
        {
            ShowHome();
        }
    }

    // ---- command-line run -----------------------------------------------------------------

    /// <summary>
    /// Runs the pairs the command line names (/BACKUP: the backup pairs, /SYNCALL or /PREVIEW alone:
    /// all enabled pairs, /SYNC:name or /SYNCID:id: that pair) unattended and returns the exit code.
    /// </summary>
    private async Task<int> RunFromCommandLineAsync()
    {
        AppStartUI.Parameters param = StartParameters ?? new AppStartUI.Parameters { RunBackup = RunBackup };
        SyncPairCollection all = AppConfig.Settings?.Pairs ?? new SyncPairCollection();
        List<SyncPair> pairs = all.Where(p => p is not null).ToList();
        List<SyncPair> run;

        if (!string.IsNullOrEmpty(param.SyncId) || !string.IsNullOrEmpty(param.SyncName))
        {
            List<SyncPair> match = !string.IsNullOrEmpty(param.SyncId)
                ? (Guid.TryParse(param.SyncId, out Guid id) && all.FindById(id) is SyncPair byId ? new List<SyncPair> { byId } : new List<SyncPair>())
                : all.FindAllByName(param.SyncName!);
            if (match.Count == 0)
            {
                Log?.Warning("Command line: no pair '{0}'", param.SyncId + param.SyncName);
                return CommandLineExitCode.PairNotFound;
            }
            if (match.Count > 1)
            {
                Log?.Warning("Command line: more than one pair is named '{0}'", param.SyncName);
                return CommandLineExitCode.AmbiguousPairName;
            }
            if (!match[0].Enabled)
            {
                Log?.Warning("Command line: pair '{0}' is disabled", match[0].Name);
                return CommandLineExitCode.PairDisabled;
            }
            run = match;
        }
        else if (param.SyncAll || (param.RunPreview && !param.RunBackup))
        {
            run = pairs.Where(p => p.Enabled).ToList();
        }
        else
        {
            run = pairs.Where(p => p.Enabled && p.IsBackupMode).ToList();
        }

        DateTime started = DateTime.Now;
        if (run.Count == 0)
        {
            return CommandLineExitCode.ForRun(true, run, started);
        }

        Log?.Info("Command line: running {0} pair(s){1}", run.Count, param.RunPreview ? " as a preview" : string.Empty);
        var engine = new SyncEngine { IsPreview = param.RunPreview };
        engine.SetParameter(run);
        // Unattended: nobody is there to answer for a missing drive.
        engine.ReportIOErrorCallback = _ => Engine.MissingDriveResult.Cancel;
        engine.ProgressCallback = BackupStatus.Instance.ReportProgress;

        BackupStatus.Instance.BeginRun(run.All(p => p.IsBackupMode) ? RunKind.Backup : RunKind.Sync, run[0],
            () => { try { engine.Cancel(true); } catch { } }, true, run);
        bool completed = false;
        try
        {
            completed = await Task.Run(engine.RunSync);
        }
        catch (Exception ex)
        {
            Log?.Error("Command line run", ex);
        }
        finally
        {
            BackupStatus.Instance.EndRun(!completed);
        }

        return CommandLineExitCode.ForRun(completed, run, started);
    }

    // ---- pages ----------------------------------------------------------------------------

    private void ShowPage(FrameworkElement page)
    {
        foreach (UIElement child in Pages.Children)
        {
            child.Visibility = ReferenceEquals(child, page) ? Visibility.Visible : Visibility.Collapsed;
        }

        if (!ReferenceEquals(page, SearchPage))
        {
            SearchPage.CancelSearch();
        }
    }

    private void ShowHome()
    {
        ShowPage(HomePage);
        HomePage.RefreshList();
        HomePage.ApplyPageHeading();
    }

    private void ShowBackupWizard(Action init)
    {
        ShowPage(BackupPage);
        init();
    }

    private void ShowRestoreWizard(Action init)
    {
        ShowPage(RestorePage);
        init();
    }

    private void SetHeading(string? title, string? subline)
    {
        PageTitle.Text = title ?? string.Empty;
        PageSubline.Text = subline ?? string.Empty;
        PageSubline.Visibility = string.IsNullOrEmpty(subline) ? Visibility.Collapsed : Visibility.Visible;
    }

    private void SetNavigationEnabled(bool enabled)
    {
        Toolbar_NewPair.IsEnabled = enabled;
        Toolbar_Restore.IsEnabled = enabled;
        Toolbar_Scheduling.IsEnabled = enabled;
        SearchBox.IsEnabled = enabled;
    }

    /// <summary>(wasRun, shutdownComputer, exitApplication) from the backup wizard, which has already reset itself.</summary>
    private void BackupFinished(bool wasRun, bool shutdownComputer, bool exitApplication)
    {
        SetNavigationEnabled(true);
        ShowHome();
        ApplyIdleSleepSetting();
        _tray?.Refresh();
        FinishAfterRun(shutdownComputer, exitApplication);
    }

    /// <summary>(changed, leaveWizard, shutdownComputer) from the restore wizard.</summary>
    private void RestoreFinished(bool changed, bool leaveWizard, bool shutdownComputer)
    {
        SetNavigationEnabled(true);
        if (leaveWizard)
        {
            ShowHome();
        }
        else if (changed)
        {
            HomePage.RefreshList();
        }
        FinishAfterRun(shutdownComputer, false);
    }

    /// <summary>"Shut down after finished" on the progress page.</summary>
    private void FinishAfterRun(bool shutdownComputer, bool exitApplication)
    {
        if (shutdownComputer && OperatingSystem.IsWindows())
        {
            try
            {
                Process.Start(new ProcessStartInfo("shutdown.exe", "/s /t 60") { UseShellExecute = false, CreateNoWindow = true });
            }
            catch (Exception ex)
            {
                Log?.Error("Shutting down the computer", ex);
            }
        }

        if (shutdownComputer || exitApplication)
        {
            ExitApplication();
        }
    }

    /// <summary>Where a tray message leads when it is clicked.</summary>
    private void NavigateTo(NotifyTarget target)
    {
        ShowAndActivate();
        SyncPair? pair = AppConfig.Settings?.Pairs?.FindById(target?.PairId ?? Guid.Empty);
        switch (target?.Kind)
        {
            case NotifyTargetKind.PairDetail when pair is not null:
                ShowHome();
                HomePage.ShowPairDetail(pair);
                break;
            case NotifyTargetKind.Report when pair is not null:
                ReportDialog.TryShow(this, RunReportStore.Resolve(pair.ID, pair.LastReportFile));
                break;
            case NotifyTargetKind.NotificationSettings:
                OpenSettings(AppSettingsDialog.Page.Notifications);
                break;
            case NotifyTargetKind.Progress when BackupStatus.Instance.IsRunning:
                BackupStatus.Instance.RequestShowProgress();
                break;
            case NotifyTargetKind.Progress when pair is not null:
                ShowHome();
                HomePage.ShowPairDetail(pair);
                break;
            default:
                ShowHome();
                HomePage.ShowPairList();
                break;
        }
    }

    /// <summary>Tray "Create backup now": the enabled backup pairs run through the agent.</summary>
    private void CreateBackupNow()
    {
        if (!(AppConfig.Settings?.Pairs?.Any(p => p is not null && p.Enabled && p.IsBackupMode) ?? false))
        {
            _tray?.ShowNotice(AppResources.ApplicationName, AppResources.Tray_Backup_NoPairs);
            return;
        }

        _agent?.RunBackupPairsNow();
    }

    private void OpenSettings(AppSettingsDialog.Page page)
    {
        var dialog = new AppSettingsDialog(page);
        if (dialog.ShowDialog(this))
        {
            AppConfig.Save(true);
        }

        if (dialog.UninstallCompleted)
        {
            ExitApplication();
            return;
        }

        if (dialog.RestartAsAdminRequested && Application.Current is App adminApp)
        {
            adminApp.RestartAsAdmin();
            return;
        }

        if (dialog.LanguageChanged)
        {
            if (BackupStatus.Instance.IsRunning)
            {
                MessageBoxEx.Show(AppResources.Settings_Language_RestartPostponed, AppResources.ApplicationName,
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else if (Application.Current is App app)
            {
                app.Restart();
                return;
            }
        }

        BackupAgent.ResyncMonitor();
        ApplyIdleSleepSetting();
        HomePage.UpdateInfoTexts();
        _tray?.Refresh();
    }

    // ---- toolbar --------------------------------------------------------------------------

    private void Toolbar_Home_Click(object sender, RoutedEventArgs e)
    {
        ShowHome();
        HomePage.ShowPairList();
    }

    private void Toolbar_NewPair_Click(object sender, RoutedEventArgs e) => ShowPage(CreatePairPage);

    private void Toolbar_Restore_Click(object sender, RoutedEventArgs e) => ShowRestoreWizard(RestorePage.InitWizard);

    private void Toolbar_Scheduling_Click(object sender, RoutedEventArgs e)
    {
        ShowPage(SchedulingPage);
        SetHeading(AppResources.MainWindow_Scheduling, null);
    }

    private void Toolbar_Settings_Click(object sender, RoutedEventArgs e) => OpenSettings(AppSettingsDialog.Page.General);

    private void Toolbar_Log_Click(object sender, RoutedEventArgs e)
    {
        new LogDialog(AppConfig.LoggingFilenamePath) { Owner = this }.ShowDialog();
    }

    private void SearchBox_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            ShowPage(SearchPage);
            SetHeading(AppResources.SearchResults_Title, null);
            SearchPage.RunSearch(SearchBox.Text);
            e.Handled = true;
        }
        else if (e.Key == Key.Escape)
        {
            SearchBox.Clear();
            ShowHome();
            e.Handled = true;
        }
    }

    private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (HomePage.IsVisible)
        {
            HomePage.CollapsePairSelectionOnOutsideClick(e.OriginalSource);
        }
    }

    private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Q && Keyboard.Modifiers == ModifierKeys.Control)
        {
            e.Handled = true;
            RequestExit(confirm: true);
        }
    }

    // ---- showing, hiding and leaving ------------------------------------------------------

    /// <summary>Shows the window, also after a start in the background (minimised, transparent, not in the taskbar).</summary>
    private void ShowAndActivate()
    {
        Opacity = 1;
        ShowInTaskbar = true;
        ShowActivated = true;
        if (!IsVisible)
        {
            Show();
        }
        if (WindowState == WindowState.Minimized)
        {
            WindowState = WindowState.Normal;
        }
        Activate();
    }

    private void Window_Activated(object? sender, EventArgs e)
    {
        // Another start brings this window up through Show/Activate alone; it must become visible too.
        if (Opacity < 1)
        {
            Opacity = 1;
            ShowInTaskbar = true;
        }
    }

    private void Window_Closing(object? sender, CancelEventArgs e)
    {
        if (_exiting)
        {
            return;
        }

        e.Cancel = true;
        if (_tray is not null && AppConfig.Settings.StayResidentInTray)
        {
            HideToTray();
            return;
        }

        RequestExit(confirm: false);
    }

    private void HideToTray()
    {
        SavePlacement();
        Hide();
        if (!AppConfig.Settings.BackgroundNoticeShown)
        {
            _tray?.ShowNotice(AppResources.Close_KeepRunning_Title, AppResources.Close_KeepRunning_Message);
            AppConfig.Settings.BackgroundNoticeShown = true;
            AppConfig.Save(true);
        }
        else if (BackupStatus.Instance.IsRunning)
        {
            _tray?.ShowNotice(AppResources.ApplicationName, AppResources.Close_TrayNotice);
        }
    }

    /// <summary>Leaves the program once no run is left mid-way (<see cref="ExitGuard"/>).</summary>
    private async void RequestExit(bool confirm)
    {
        if (_exiting)
        {
            return;
        }

        bool running = BackupStatus.Instance.IsRunning || BackupAgent.AutomaticRunActive;
        if (confirm && !running
            && MessageBoxEx.Show(AppResources.Exit_Confirm_Message, AppResources.Exit_Confirm_Title,
                MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
        {
            return;
        }

        if (!await ExitGuard.MayExitAsync())
        {
            return;
        }

        ExitApplication();
    }

    private void SavePlacement()
    {
        try
        {
            if (_hwndSource is not null && AppConfig.Settings is not null)
            {
                AppConfig.Settings.WindowPlacement = this.GetPlacement();
                AppConfig.Save(true);
            }
        }
        catch (Exception ex)
        {
            Log?.Warning("The window placement could not be saved: {0}", ex.Message);
        }
    }

    private void ExitApplication(int exitCode = 0)
    {
        if (_exiting)
        {
            return;
        }
        _exiting = true;

        SavePlacement();
        StopBackground();
        _liveUpdate?.CheckForLiveUpdateAfterExit();
        Application.Current?.Shutdown(exitCode);
    }
}
