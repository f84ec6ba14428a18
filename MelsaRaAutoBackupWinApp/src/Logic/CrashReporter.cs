using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using MelsaRa.AutoBackup.LibEngine.Windows;
using MelsaRa.AutoBackup.WinApp.UI.Dialogs;
using MelsaRa.Shared.Lib.Base.Logging;

namespace MelsaRa.AutoBackup.WinApp.Logic {
    /// <summary>
    /// The last safety net: an unhandled exception used to simply end the process, with no message and
    /// no crash report. Now there is exactly one funnel for the UI thread, the thread pool and unobserved
    /// task exceptions: a report in the Crash folder under the local application data, the regular log
    /// entry (so the report and the log are correlatable on a timestamp) and a dialog that names both.
    /// The process goes down in the end - but cleanly, and never twice at once.
    /// </summary>
    internal static class CrashReporter
    {
        /// <summary>
        /// 0 until the first fatal exception, then 1 for good. This is set atomically in
        /// HandleFatal.
        /// </summary>
        private static int _crashing;

        public static void Install(Application app)
        {
            app.Dispatcher.UnhandledException += (_, e) =>
            {
                HandleFatal(e.Exception, "UI thread");
                // No resume story - the dispatcher would carry on in an undefined state.
                // Mark it and end cleanly instead.
                e.Handled = true;
                ShutdownNow(app);
            };

            // This event cannot stop the runtime from ending the process. The handler only
            // reports, and the dialog has to block before returning.
            AppDomain.CurrentDomain.UnhandledException += (_, e) =>
                HandleFatal(e.ExceptionObject as Exception, "background thread");

            TaskScheduler.UnobservedTaskException += (_, e) =>
            {
                try
                {
                    Internals.Log?.Error("Unobserved task exception", e.Exception);
                }
                catch
                {
                }

                // Marked observed, so the process carries on. These are only logged, with no
                // report or dialog.
                e.SetObserved();
            };
        }

        /// <summary>
        /// Ends the application; falls back to <see cref="Environment.Exit"/> when the regular shutdown fails.
        /// </summary>
        private static void ShutdownNow(Application app)
        {
            try
            {
                app.Shutdown(1);
            }
            catch
            {
                Environment.Exit(1);
            }
        }

        private static void HandleFatal(Exception ex, string origin)
        {
            // The first caller wins. Later fatal exceptions on any thread return at once without a
            // report, log entry or dialog.
            if (Interlocked.Exchange(ref _crashing, 1) != 0)
            {
                // Another thread is already handling a fatal exception - one dialog is enough.
                return;
            }

            // Each step has its own catch, so a failed report still leaves the log entry and the
            // dialog. reportPath stays null when writing fails.
            string reportPath = null;
            try
            {
                reportPath = WriteReport(ex, origin);
            }
            catch
            {
            }

            try
            {
                Internals.Log?.Error($"Fatal: unhandled exception ({origin})", ex ?? new Exception("(no exception object)"));
            }
            catch
            {
            }

            // A library that could not be loaded from the unpacked folder is repaired and the app relaunched
            // with the same arguments; the dialog below stays as the fallback when that attempt cannot run at all.
            try
            {
                if (BundleExtraction.LooksLikeExtractionFailure(ex)
                    && BundleExtraction.Repair("a library could not be loaded from the unpacked folder", StartupArguments()))
                {
                    // After a successful repair no dialog is shown. The relaunched process takes
                    // over.
                    return;
                }
            }
            catch
            {
            }

            try
            {
                ShowDialog(ex, reportPath);
            }
            catch
            {
            }
        }

        /// <summary>The process's own command line minus the program name, for carrying a repair onward.</summary>
        private static string[] StartupArguments()
        {
            try
            {
                var all = Environment.GetCommandLineArgs();
                // The first entry is the program itself. For example, "app.exe /x /y" becomes
                // ["/x", "/y"].
                if (all.Length <= 1)
                {
                    return Array.Empty<string>();
                }

                var rest = new string[all.Length - 1];
                Array.Copy(all, 1, rest, 0, rest.Length);
                return rest;
            }
            catch
            {
                return Array.Empty<string>();
            }
        }

        private static string WriteReport(Exception ex, string origin)
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OO Software", "OO AutoBackup", "Crash");
            Directory.CreateDirectory(dir);
            // The name is in local time to the second, and the Time line below uses the same
            // clock.
            var path = Path.Combine(dir, "crash_" + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + ".txt");

            var sb = new StringBuilder();
            sb.AppendLine("ALRITRA AutoBackup crash report");
            sb.AppendLine("Time:    " + DateTime.Now.ToString("u", CultureInfo.InvariantCulture));
            sb.AppendLine("Version: " + SafeVersion());
            sb.AppendLine("Windows: " + SafeOsVersion());
            sb.AppendLine("Origin:  " + origin);
            sb.AppendLine();
            sb.AppendLine(ex != null ? ex.ToString() : "(no exception object)");
            sb.AppendLine();
            sb.AppendLine("The optional diagnostic log (if enabled in Settings > Log) is stored next to the Crash folder.");

            File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
            return path;
        }

        /// <summary>The version of the release the user is running.</summary>
        private static string SafeVersion()
        {
            try
            {
                return ProductVersion.VersionString;
            }
            catch
            {
                return "unknown";
            }
        }

        /// <summary>The Windows version the crash came with, plus whether it is a 64-bit system.</summary>
        private static string SafeOsVersion()
        {
            try
            {
                return Environment.OSVersion.VersionString + (Environment.Is64BitOperatingSystem ? " (x64)" : " (x86)");
            }
            catch
            {
                return "unknown";
            }
        }

        private static void ShowDialog(Exception ex, string reportPath)
        {
            // Must not throw - this is reached from inside the last safety net, and anything it threw
            // would take the whole dialog away with it.
            Action show = () => new CrashDialog(ex, reportPath).ShowDialog();

            var app = Application.Current;
            if (app != null && !app.Dispatcher.CheckAccess())
            {
                // We are on a background thread - a synchronous Invoke on the dispatcher gets pumped properly.
                app.Dispatcher.Invoke(show);
                return;
            }

            if (app != null)
            {
                show();
                return;
            }

            // No Application object at all (crash before it got that far) - WPF windows still work
            // on a fresh STA thread with their own dispatcher.
            var thread = new System.Threading.Thread(() =>
            {
                try
                {
                    show();
                }
                catch
                {
                }
            });
            // WPF windows require an STA thread.
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
            // Join keeps the crashing thread waiting until the dialog closes.
            thread.Join();
        }
    }
}
