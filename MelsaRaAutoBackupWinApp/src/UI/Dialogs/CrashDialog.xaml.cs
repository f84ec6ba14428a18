/*
 * Last-resort error window for unexpected exceptions. It shows the exception text, where the
 * report was saved, and buttons to copy the details or open the report's folder. Every visible
 * text is read through Res, so a failing resource lookup falls back to built-in English text. The
 * report path controls and the open-folder button are hidden when no path is given.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace MelsaRa.AutoBackup.WinApp.UI.Dialogs
{
    /// <summary>
    /// Letztes Sicherheitsnetz fuer unerwartete Ausnahmen: erklaert in Alltagssprache,
    /// dass etwas schiefging und dass weder Backups noch Einstellungen betroffen sind,
    /// und zeigt wohin der Bericht gespeichert wurde.
    /// </summary>
    public partial class CrashDialog : Window
    {
        private readonly string _reportPath;
        private readonly string _details;

        public CrashDialog(Exception ex, string reportPath)
        {
            InitializeComponent();

            _reportPath = reportPath;
            // A null exception still shows a placeholder text.
            _details = ex?.ToString() ?? "(no exception object)";

            string appName = Res(() => Properties.Resources.ApplicationName, "AutoBackup");

            Title = Res(() => Properties.Resources.Crash_Title, "Unexpected error");
            IntroText.Text = string.Format(
                System.Globalization.CultureInfo.CurrentCulture,
                Res(() => Properties.Resources.Crash_Intro,
                    "We are sorry: {0} ran into a problem it could not recover from and has to close. Your backups and your settings are not affected. A report has been saved here:"),
                appName);
            ReportPathBox.Text = reportPath ?? string.Empty;
            // The open-folder button copies this visibility, so both disappear together when there
            // is no path.
            ReportPathBox.Visibility = string.IsNullOrEmpty(reportPath) ? Visibility.Collapsed : Visibility.Visible;
            ContactText.Text = Res(() => Properties.Resources.Crash_Contact,
                "If this happens again, please send the report to our technical support - it contains no file contents, only technical details of the error.");

            DetailsExpander.Header = Res(() => Properties.Resources.Crash_Details, "Technical details");
            DetailsBox.Text = _details;

            CopyButton.Content = Res(() => Properties.Resources.Crash_CopyDetails, "Copy details");
            OpenFolderButton.Content = Res(() => Properties.Resources.Crash_OpenFolder, "Open folder");
            OpenFolderButton.Visibility = ReportPathBox.Visibility;
            CloseButton.Content = Res(() => Properties.Resources.Button_Close, "Close");
        }

        /// <summary>
        /// Returns the fallback when the getter throws or returns null, so the dialog can still
        /// open when resources themselves are broken.
        /// </summary>
        private static string Res(Func<string> get, string fallback)
        {
            try { return get() ?? fallback; } catch { return fallback; }
        }

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            // Example with a path: "C:\r.txt", a blank line, then the details. With a null path
            // only the details are copied. Clipboard errors are ignored.
            try { Clipboard.SetText((_reportPath == null ? _details : _reportPath + Environment.NewLine + Environment.NewLine + _details)); } catch { }
        }

        private void OpenFolder_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_reportPath)) return;
            try
            {
                // Explorer's /select opens the folder with the report highlighted; the quotes keep
                // paths with spaces as one argument.
                Process.Start(new ProcessStartInfo("explorer.exe", "/select,\"" + _reportPath + "\"") { UseShellExecute = true });
            }
            catch { }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
