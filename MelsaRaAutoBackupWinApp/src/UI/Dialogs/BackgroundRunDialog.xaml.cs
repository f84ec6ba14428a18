/*
 * Asks the user whether the program may run in the background. The explanation and consequence
 * texts depend on whether autostart, tray residency or both are missing. The caller builds the
 * dialog, shows it, then reads EnableBackgroundRun and DontAskAgain. Both buttons set DialogResult
 * to true, so only EnableBackgroundRun tells accept from decline.
 */
using System.Windows;
using System.Windows.Controls;
using MelsaRa.Shared.Lib.UI.Support;

namespace MelsaRa.AutoBackup.WinApp.UI.Dialogs
{
    /// <summary>
    /// Fragt, ob das Programm im Hintergrund laufen darf (Autostart + Tray-Residenz).
    /// </summary>
    public partial class BackgroundRunDialog : Window
    {
        public bool EnableBackgroundRun { get; private set; }
        public bool DontAskAgain { get; private set; }

        public BackgroundRunDialog(bool autostartMissing, bool residencyMissing, bool dontAskInitially)
        {
            InitializeComponent();

            // Pre-checks the box so an earlier "don't ask again" choice is kept unless the user
            // clears it.
            Option_DontAsk.IsChecked = dontAskInitially;

            Explanation.SetValue(TextBlockHelper.FormattedTextProperty, ExplanationFor(autostartMissing, residencyMissing));
            Consequence.SetValue(TextBlockHelper.FormattedTextProperty, ConsequenceFor(autostartMissing, residencyMissing));

            // If no resource has this key, TryFindResource returns null and the icon gets no
            // template.
            MessageIcon.ContentTemplate = TryFindResource("Status.Warning48") as DataTemplate;
            MessageIcon.Content = string.Empty;
        }

        /// <summary>
        /// Picks the "both" text only when both flags are set; otherwise residencyMissing decides.
        /// Example: (false, false) falls through to the NoAutostart text.
        /// </summary>
        private static string ExplanationFor(bool autostartMissing, bool residencyMissing)
        {
            if (autostartMissing && residencyMissing)
                return Properties.Resources.BackgroundRun_Question_Text_Both;

            return residencyMissing
                ? Properties.Resources.BackgroundRun_Question_Text_NoTray
                : Properties.Resources.BackgroundRun_Question_Text_NoAutostart;
        }

        private static string ConsequenceFor(bool autostartMissing, bool residencyMissing)
        {
            if (autostartMissing && residencyMissing)
                return Properties.Resources.BackgroundRun_Question_Does_Both;

            return residencyMissing
                ? Properties.Resources.BackgroundRun_Question_Does_Tray
                : Properties.Resources.BackgroundRun_Question_Does_Autostart;
        }

        private void Accept_Click(object sender, RoutedEventArgs e)
        {
            EnableBackgroundRun = true;
            // A null check state counts as unchecked.
            DontAskAgain = Option_DontAsk.IsChecked.GetValueOrDefault();
            DialogResult = true;
        }

        private void Decline_Click(object sender, RoutedEventArgs e)
        {
            EnableBackgroundRun = false;
            DontAskAgain = Option_DontAsk.IsChecked.GetValueOrDefault();
            // Declining also ends with DialogResult true, so the decline still counts as an answer
            // and DontAskAgain is kept.
            DialogResult = true;
        }

        public string Summary
        {
            // Example output: "enable=True, dontAskAgain=False"; the invariant culture keeps the
            // format stable across UI languages.
            get { return string.Format(System.Globalization.CultureInfo.InvariantCulture, "enable={0}, dontAskAgain={1}", EnableBackgroundRun, DontAskAgain); }
        }
    }
}
