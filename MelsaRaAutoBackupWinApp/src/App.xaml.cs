using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.Windows;
using MelsaRa.AutoBackup.WinApp.Logic;
using MelsaRa.AutoBackup.WinApp.Properties;
using AppResources = MelsaRa.AutoBackup.WinApp.Properties.Resources;
using MelsaRa.AutoBackup.WinApp.UI.Main;
using Config = MelsaRa.Shared.Lib.Base.Config;
using MelsaRa.Shared.Lib.Base.Localization;
using MelsaRa.Shared.Lib.Base.Logging;
using MelsaRa.Shared.Lib.Base.Settings;
using MelsaRa.Shared.Lib.Base.Support;
using MelsaRa.Shared.Lib.Install;
using MelsaRa.Shared.Lib.UI.Dialogs;
using MelsaRa.Shared.Lib.UI.Support;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;

namespace MelsaRa.AutoBackup.WinApp;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App
{
    public MainWindow wnd;
    /// <summary>
    /// <b>true</b> once Windows is ending the user session (log off, reboot, shutdown).
    /// From then on no update work is started.
    /// </summary>
    internal static bool IsSessionEnding => _isSessionEnding;

    /// <summary>
    /// Volatile because the flag is set from the SystemEvents thread and read from others.
    /// </summary>
    private static volatile bool _isSessionEnding;

    protected override void OnSessionEnding(SessionEndingCancelEventArgs e)
    {
        MarkSessionEnding(e?.ReasonSessionEnding.ToString());
        base.OnSessionEnding(e);
    }

    /// <summary>
    /// The same session-end notice as <see cref="OnSessionEnding"/>, delivered through
    /// <see cref="SystemEvents"/>.
    /// </summary>
    private static void OnSystemSessionEnding(object sender, SessionEndingEventArgs e) =>
        MarkSessionEnding(e?.Reason.ToString());

    private static void MarkSessionEnding(string why)
    {
        // Both session-end notices arrive for one session end; only the first one is logged.
        if (_isSessionEnding) return;
        _isSessionEnding = true;
        Internals.Log?.Info("Windows is ending the session ({0}) - no update work is started from here on",
            why ?? "unknown");
    }

    private void InitLanguage(string langCode)
    {
        // An empty or null code falls back to the configured language culture.
        var langCult = !string.IsNullOrEmpty(langCode)
            ? SettingsBase.ConvertLangCodeToCulture(langCode)
            : AppConfig.LanguageCulture;

        UICulture.SetCurrentCulture(langCult);

        // Replace some texts for this product
        var ReplacementTexts = new AppResourceManager.ReplacementTexts();
        ReplacementTexts.AddReplacement("#APPNAME#", ProductVersion.ProductName);
        ReplacementTexts.AddReplacement("#HOMEURI#", ProductURI.HomeDisplayURI);
        // The replacement set is finished before it is handed over, so no text is added after
        // that.
        ReplacementTexts.Finish();
        AppResourceManager.SetReplacements(ReplacementTexts);
    }

    /// <summary>
    /// Tells whether the executable was started with the <c>/UNINSTALL</c> switch among its arguments.
    /// </summary>
    private static bool UninstallRequested(string[] args)
    {
        if (args is null)
            return false;

        foreach (var arg in args)
        {
            // Surrounding blanks and quotes are stripped first, so "\"/uninstall\"" also matches;
            // the comparison ignores case.
            if (string.Equals(arg?.Trim().Trim('"'), "/UNINSTALL", StringComparison.OrdinalIgnoreCase))
                return true;
        }

        return false;
    }

    private void Application_Startup(object sender, StartupEventArgs e)
    {
        // Install the crash safety net first of all
        CrashReporter.Install(this);

        // Initialize logging
        {
            // The logger stays null when logging is disabled, which is why every log call uses
            // "?.".
            var (loggingEnabled, loggingLevel) = AppConfig.ReadLoggingPreferences();
            if (loggingEnabled)
            {
                Internals.Log = new Log();
                Internals.Log.Initialize(AppConfig.LoggingFilenamePath, // Where to write the logfile
                    "PRIBEBEX", // Prefix for the logfile name
                    loggingLevel, // Log level
                    false, // No console trace
                    false, // No auto-flush disk access (performance issue)
                    true);
            }
        }
        Internals.Log?.Info(AppResources.Log_AppStart,
            "Contoso AutoBackup", Config.Product.VersionString);

        // Windows' session-end notice is watched from here on; flagging it is all that
        // happens here (see IsSessionEnding).
        SystemEvents.SessionEnding += OnSystemSessionEnding;

        // Unpacking the bundled helper programs is a self-contained mode - done before
        // any instance checks, UI or settings.
        if (BundleExtraction.CheckAtStartup(e.Args))
        {
            Shutdown();
            return;
        }

        // Launched as a single-file updater: this process performs the update - before
        // any UI or settings.
        if (SingleFileUpdate.TryRunAsUpdater(e.Args))
        {
            Shutdown();
            return;
        }

        // A recovery start skips the hand-off, the uninstall handling, the single
        // instance check and the EULA prompt below.
        bool recoveryLaunch = RecoveryLaunch.Detect();

        // Work only from the standard location: a copy started from anywhere else may
        // hand the start off and exit.
        if (!recoveryLaunch && ProgramLocationStartup.TryHandOff(e.Args))
        {
            Shutdown();
            return;
        }

        // The /UNINSTALL switch runs the removal flow only.
        if (!recoveryLaunch && UninstallRequested(e.Args))
        {
            // The removal flow needs the configuration and the language, but nothing of the normal
            // start.
            AppConfig.Init();
            InitLanguage(null);
            UninstallFlow.RunIfRequested(true);
            Shutdown();
            return;
        }

        // Check if application is already running
        if (!recoveryLaunch && !SingleInstance.IsFirstInstanceOfApplication(true))
        {
            Internals.Log?.Info("Another instance of the application is already running; bringing that one up, shutting down this one");
            SafeShutdown();
            return;
        }
        
        // Initialize configuration
        Internals.Log?.Info("Initialising AppConfig");
        // Set before Init, so a save failure during initialisation already reaches the handler.
        AppConfig.ErrorWhenSavingConfigCallback = ErrorWhenSavingConfigCallback;
        
        if (!AppConfig.Init())
        {
            SafeShutdown();
            return;
        }

        // Clean up what a previous single-file update left behind (not on a recovery start)
        if (!recoveryLaunch)
            SingleFileUpdate.CleanUpAfterUpdate(Config.Product.ExecutablePath, AppConfig.UpdateStagingFolder);

        // Set up the crypto vault key source and read the parameters
        SyncEngine.DefaultVaultKeySource = new PromptingVaultKeySource();
        var appStartParams = new AppStartUI();
        bool parseOk = appStartParams.ParseParameters(e.Args);

        // Use the language given on the commandline, if any
        InitLanguage(appStartParams.Param.LangCode);

        // The recovery texts come from the localised resources, so they are assigned after
        // InitLanguage.
        RecoveryDeployment.ReadmeTemplate = AppResources.Vault_Readme_Template;
        RecoveryDeployment.ReadmeEncryptedSection = AppResources.Vault_Readme_Encrypted;
        RecoveryDeployment.ReadmeNamesSection = AppResources.Vault_Readme_Names;
        RecoveryDeployment.ReadmeObfuscatedNamesSection = AppResources.Vault_Readme_ObfuscatedNames;
        RecoveryDeployment.ShortcutName = AppResources.Recovery_ShortcutName;
        RecoveryDeployment.ShortcutDescription = AppResources.Recovery_ShortcutDescription;
        ShortcutManager.Description = AppResources.Shortcut_Description;

        // A configuration file that could not be read: let the user decide whether to
        // continue with the defaults (not on a recovery start).
        if (!recoveryLaunch && AppConfig.UnreadableConfiguration != null &&
            !ConfirmReplacingUnreadableConfiguration())
        {
            SafeShutdown();
            return;
        }

        // Check parameters
        Internals.Log?.Info("Parsing parameters");
        // A parse failure shows a message and ends the application with the failure exit code.
        if (!parseOk)
        {
            Internals.Log?.Error("Wrong or invalid parameters: " + e.Args);
            MessageBoxEx.Show(
                string.Format(CultureInfo.CurrentCulture, AppResources.App_Msg_WrongParameter,
                    Environment.CommandLine, AppResources.App_CommandLine_Usage),
                AppResources.ApplicationName,
                MessageBoxButton.OK, MessageBoxImage.Error);
            Shutdown(CommandLineExitCode.Failed);
            return;
        }

        // Kept for Restart and RestartAsAdmin, which pass them on to the new process.
        Args = e.Args;

        // Check EULA
        if (!recoveryLaunch)
        {
            Internals.Log?.Info("Checking EULA consent");
            // Not asked on a recovery start; refusing ends the application.
            if (!EULA_Init())
            {
                SafeShutdown();
                return;
            }
        }

        // Relocate to the standard location on demand (done before the windows are shown)
        if (appStartParams.Param.Relocate && ProgramLocationStartup.Relocate(e.Args))
        {
            SafeShutdown();
            return;
        }

        // Set up the standard location if needed - before the windows are shown
        // (not on a recovery start).
        if (!recoveryLaunch && ProgramLocationStartup.EnsureConfigured(e.Args))
        {
            SafeShutdown();
            return;
        }

        // Title of new tasks in the task scheduler
        AppConfig.TaskSchedulerDescription = AppResources.TaskScheduler_Description;
        // The engine's run log takes its texts from the program's resources
        MelsaRa.AutoBackup.LibEngine.Logic.LogLocalized.GetResource = key => AppResources.ResourceManager.GetString(key);
            
        // Create the main window (but do not show it yet)
        Internals.Log?.Debug("Creating main window");
        wnd = new MainWindow();

        // Start in background on demand
        if (appStartParams.Param.StartInBackground)
        {
            Internals.Log?.Info("Autostart as minimized");
            
            // Other parts read this flag to know the window was started hidden.
            AppConfig.StartInBackground = true;
            
            // Do not show main window from the start on
            wnd.WindowState = WindowState.Minimized;
            wnd.ShowInTaskbar = false;
            wnd.ShowActivated = false;
            // Opacity 0 together with minimised and no taskbar entry keeps the window fully
            // invisible while it still exists.
            wnd.Opacity = 0;
        }

        // Start backup as demanded on start
        wnd.RunBackup = appStartParams.Param.RunBackup;
        wnd.StartParameters = appStartParams.Param;
        
        Internals.Log?.Debug("Showing main window");
        wnd.Show();
        Internals.Log?.Debug("Main window shown");

        // Tell about a relocated start (not when started in background)
        if (!appStartParams.Param.StartInBackground)
        {
            // Skipped in background mode, where no dialog should appear.
            ProgramLocationStartup.ReportRelocation(appStartParams.Param.RelocatedFrom);
        }

        // Show post upgrade notice
        if (AppConfig.Settings.Scheduling.Migrated)
        {
            MessageBoxEx.Show(AppResources.Application_SchedulingWasMigrated, 
                AppResources.ApplicationName, 
                MessageBoxButton.OK, 
                MessageBoxImage.Information);
        }
    }

    /// <summary>
    /// Created when the App object is constructed, with the id from AppConfig.
    /// </summary>
    private MelsaRa.Shared.Lib.UI.Support.SingleInstance SingleInstance = new MelsaRa.Shared.Lib.UI.Support.SingleInstance(AppConfig.SingleInstanceGuid);
    private readonly AppResourceManager AppResourceManager = new AppResourceManager();

    protected override void OnExit(ExitEventArgs e)
    {
        // Release the system event listener first
        try { SystemEvents.SessionEnding -= OnSystemSessionEnding; } catch { }

        // Free the single instance mutex
        try { SingleInstance.DeInitialize(); } catch { }

        try
        {
            // Info is called after DeInitialize; the try block keeps any failure here from
            // stopping the exit.
            Internals.Log?.DeInitialize();
            Internals.Log?.Info(AppResources.Log_AppExits, "Contoso AutoBackup", Config.Product.VersionString);
        }
        catch { /* failed logging must not stop the termination */ }

        base.OnExit(e);
    }

    // May be called from a background thread
    private void ErrorWhenSavingConfigCallback(Exception ex)
    {
        // The error handling is a UI matter, so it is marshaled onto the dispatcher thread
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        // Nothing is reported once the dispatcher is shutting down or gone.
        if (dispatcher == null || dispatcher.HasShutdownStarted)
            return;
        if (!dispatcher.CheckAccess())
        {
            // Called again on the UI thread, where the checks below run.
            dispatcher.BeginInvoke(new Action(() => ErrorWhenSavingConfigCallback(ex)));
            return;
        }
        // Report only once - the application shuts down on the first error anyway.
        if (Interlocked.Exchange(ref _saveErrorReported, 1) != 0)
            return;

        MessageBoxEx.Show(AppResources.Application_ErrorWhenSavingConfigCallback, AppResources.Application_ErrorWhenSavingConfigCallback_Title, MessageBoxButton.OK, MessageBoxImage.Error);

        SafeShutdown();
    }

    /// <summary>
    /// 0 = no error reported yet, 1 = reported; only changed via Interlocked.
    /// </summary>
    private int _saveErrorReported;
    private string[] Args;

    /// <summary>
    /// The configuration file could not be read at startup. Asks the user whether
    /// to replace it with the defaults.
    /// </summary>
    /// <returns>
    /// <b>true</b> when the program should continue with the defaults (the user asked to
    /// replace the unreadable configuration); otherwise <b>false</b>.
    /// </returns>
    private static bool ConfirmReplacingUnreadableConfiguration()
    {
        var unreadable = AppConfig.UnreadableConfiguration;
        var message = string.Format(CultureInfo.CurrentCulture, AppResources.App_Msg_UnreadableConfiguration,
            unreadable.KeptCopy ?? unreadable.Path);

        // Temporarily switch to explicit shutdown, so closing the message box does not end the application
        var originalShutdown = System.Windows.Application.Current.ShutdownMode;
        // At this point no window is open, so with the default mode closing the box could end the
        // application.
        System.Windows.Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
        var result = MessageBoxEx.Show(message, AppResources.ApplicationName,
            MessageBoxButton.YesNo, MessageBoxImage.Warning);
        System.Windows.Application.Current.ShutdownMode = originalShutdown;
        if (result != MessageBoxResult.Yes)
        {
            Internals.Log?.Info("The user chose to exit and keep the unreadable configuration unchanged.");
            return false;
        }

        Internals.Log?.Info("The user chose to replace the unreadable configuration with the defaults.");
        // Even after a Yes the result depends on whether replacing the file succeeds.
        return AppConfig.ReplaceUnreadableConfiguration();
    }

    private static bool EULA_Init()
    {
        if (AppConfig.Settings.EULAWasAcceptedByUser)
            return true;

        // Temporarily switch to explicit shutdown, so closing the dialog does not end the application
        System.Windows.Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;

        // EULA was not accepted so far - let the user accept now
        var dlg = new EULADialog(new EULADialog.EULAOptions
        {
            AppName = AppResources.ApplicationName,
            EULAFile = "MelsaRa.AutoBackup.WinApp.Resources.eula." +
                       AppResources.EULA_File,
            CallingAssembly = typeof(App).Assembly
        });
        if (dlg.ShowDialog() == true)
        {
            // Set original shutdown again
            System.Windows.Application.Current.ShutdownMode = ShutdownMode.OnLastWindowClose;

            // EULA was accepted by the user
            AppConfig.Settings.EULAWasAcceptedByUser = true;
            
            // Save
            AppConfig.Save(true);

            return true;
        }

        // EULA was not accepted by the user, so shut down the application
        return false;
    }

    /// <summary>
    /// Replaces the running process by a fresh one: the new process re-initialises everything.
    /// </summary>
    public void Restart()
    {
        string exePath = Config.Product.ExecutablePath;
        // Without a known executable path nothing happens and the application keeps running.
        if (string.IsNullOrEmpty(exePath))
            return;

        try
        {
            var startInfo = new System.Diagnostics.ProcessStartInfo(exePath) { UseShellExecute = false };
            AppStartUI.AddRestartArguments(startInfo, Args);
            // The old process exits only once the new one has started; on failure it keeps
            // running.
            if (System.Diagnostics.Process.Start(startInfo) == null)
            {
                Internals.Log?.Error("Restart: the new process could not be started; the application keeps running unchanged.");
                return;
            }
        }
        catch (Exception ex)
        {
            Internals.Log?.Error("Restart: the new process could not be started ({0}); the application keeps running unchanged.", ex.Message);
            return;
        }

        SafeShutdown();
    }

    /// <summary>
    /// Starts a fresh process with administrative rights (UAC), passing the arguments on.
    /// Only after the new process was actually started this one shuts down; if the request
    /// is declined the application keeps running unchanged.
    /// </summary>
    public async void RestartAsAdmin()
    {
        string exePath = Config.Product.ExecutablePath;
        if (string.IsNullOrEmpty(exePath))
            return;

        // Ask whether this process may exit now
        if (!await ExitGuard.MayExitAsync())
            return;

        // The background switch is not passed on, so the elevated copy shows its window
        string[] elevatedArgs = (Args ?? Array.Empty<string>())
            .Where(a => !string.Equals(a, "/BACKGROUND", StringComparison.OrdinalIgnoreCase)).ToArray();
        // A null process means the UAC prompt was declined.
        if (ProcessManager.StartProcess(exePath, new ProcessManager.Parameters
            {
                RunAsAdmin = true,
                Args = elevatedArgs
            }) == null)
        {
            // Declined the UAC prompt; the application keeps running unchanged
            Internals.Log?.Info("RestartAsAdmin: Rechteanfrage wurde abgelehnt, die Anwendung läuft unverändert weiter.");
            return;
        }

        SafeShutdown();
    }

    // In case the application has to be shut down for misc reasons
    public void SafeShutdown()
    {
        Shutdown();
    }
}
