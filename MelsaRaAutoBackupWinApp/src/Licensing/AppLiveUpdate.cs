/*
 * Adapts the shared LiveUpdate base class to this app. The constructor fills a LiveUpdateInfo with
 * callbacks into AppConfig, the license wrapper's update information and the browser, and with
 * fixed settings such as command-line install mode and no install after exit. Both check methods
 * first test recovery mode, the online-check setting and whether the session is ending, and only
 * then call the base class. During a download the base reports through DownloadRequestCallback,
 * which hides and reshows the main window and finally asks for shutdown. Each of these is queued
 * on the WPF dispatcher with BeginInvoke.
 */
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.WinApp.Logic;
using MelsaRa.License.LiveUpdateLib.Logic;
using MelsaRa.License.SharedLib.Data;
using MelsaRa.Shared.Lib.Base.Config;
using static MelsaRa.Shared.Lib.Base.Logging.Internals;
using MelsaRa.Shared.Lib.Base.Online;
using MelsaRa.Shared.Lib.UI.Support.Icons;

using System.Windows;
using System.Windows.Threading;
namespace MelsaRa.AutoBackup.WinApp.Licensing
{
    internal class AppLiveUpdate
        : LiveUpdate
    {
        /// <summary>
        /// The values are read once, when the object is constructed. GetUpdateInformationV2 is
        /// passed as a method group, so the license is asked again each time the base class calls
        /// it.
        /// </summary>
        internal AppLiveUpdate(LicenseWrapper license)
            : base(new LiveUpdateInfo
            {
                DownloadRequestCallback = DownloadRequestCallback,
                SaveSettingsCallback = () => AppConfig.Save(true),
                GetUpdateInformationV2Callback = license.GetUpdateInformationV2,
                MoreInfoURICallback = _ => Browser.OpenURI(ProductURI.ChangeLogURI),
                UpdateCheck = AppConfig.Settings.UpdateCheck,
                ProductImage = ImageConvert.PathToIconSource("pack://application:,,,/Resources/appicon.ico", new System.Drawing.Size(48, 48)),
                ProductName = "Northwind AutoBackup",
                ProductVersion = Product.VersionWithoutRevision,
                DownloadPath = AppConfig.UpdateStagingFolder,
                InstallMode = LiveUpdateInfo.InstallModeEnum.CommandLine,
                TargetExecutablePath = Product.ExecutablePath,
                AllowInstallAfterExit = false,
            })
        {
        }

        /// <summary>
        /// Runs the update check unless it is not allowed, or the session is ending and it is not forced.
        /// </summary>
        internal bool DoUpdateCheck(bool force)
        {
            if (!IsUpdateCheckAllowed)
                return false;

            // force overrides only the session-ending test, not IsUpdateCheckAllowed. The returned
            // bool tells the caller whether the base check was started.
            if (App.IsSessionEnding && !force)
                return false;

            base.DoUpdateCheck(force);
            return true;
        }

        internal bool CheckForLiveUpdateAfterExit()
        {
            if (!IsUpdateCheckAllowed)
                return false;

            // An ending session always blocks this check, because unlike DoUpdateCheck it has no
            // force flag.
            if (App.IsSessionEnding)
                return false;

            base.CheckForLiveUpdateAfterExit();
            return true;
        }

        // No update check in recovery mode or when online checks are turned off.
        private static bool IsUpdateCheckAllowed
            => !RecoveryLaunch.IsActive && AppConfig.Settings.UpdateCheck.DoCheckOnline;

        private static void DownloadRequestCallback(LiveUpdateInfo.DownloadRequestEnum downloadRequest)
        {
            // Any request value other than these three is ignored.
            switch (downloadRequest)
            {
                case LiveUpdateInfo.DownloadRequestEnum.BeginOfDownload:
                    SafeInvokeOnMainWindow(window => window.Hide());
                    break;

                case LiveUpdateInfo.DownloadRequestEnum.EndOfDownload:
                    SafeInvokeOnMainWindow(window => window.Show());
                    break;

                case LiveUpdateInfo.DownloadRequestEnum.RequestExitApplication:
                    SafeInvokeShutdown();
                    break;
            }
        }

        private static void SafeInvokeOnMainWindow(Action<Window> action)
        {
            var app = Application.Current;
            var dispatcher = app?.Dispatcher;

            // Tested before queuing, so nothing is posted to a dispatcher that is already shutting
            // down.
            if (dispatcher == null || dispatcher.HasShutdownStarted || dispatcher.HasShutdownFinished)
                return;

            dispatcher.BeginInvoke(new Action(() =>
            {
                // Tested again because shutdown can begin between BeginInvoke and the moment the
                // queued delegate runs.
                if (dispatcher.HasShutdownStarted || dispatcher.HasShutdownFinished)
                    return;

                // app cannot be null here, because dispatcher was read from it and was not null.
                var window = app!.MainWindow;

                // A missing or not yet loaded window is skipped, so Hide or Show is applied only
                // to a loaded main window.
                if (window == null || !window.IsLoaded)
                    return;

                try
                {
                    action(window);
                }

                catch (InvalidOperationException ex)           // window.Dispatcher already shut down
                {
                    Log?.Debug(ex);
                }
            }));
        }

        private static void SafeInvokeShutdown()
        {
            // Only the App subclass offers SafeShutdown, so any other Application instance is left
            // alone.
            if (Application.Current is not App app)
                return;

            var dispatcher = app.Dispatcher;

            if (dispatcher == null || dispatcher.HasShutdownStarted || dispatcher.HasShutdownFinished)
                return;

            dispatcher.BeginInvoke(new Action(() =>
            {
                if (dispatcher.HasShutdownStarted || dispatcher.HasShutdownFinished)
                    return;

                Log?.Info("LiveUpdate: shutting down so that the update can be applied");
                app.SafeShutdown();
            }));
        }
    }
}
