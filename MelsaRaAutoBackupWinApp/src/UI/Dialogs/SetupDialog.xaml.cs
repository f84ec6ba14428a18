/*
 * Asks on first run whether to move the program to its permanent folder and which of autostart,
 * start-menu and desktop shortcuts to set up, then exposes the answers as four flags. The
 * constructor pre-ticks the check boxes from the caller's current state and either shows a
 * location-specific warning with the target path or hides the move option. Accept copies the
 * controls into the flags and Decline clears all four. Both end with DialogResult true, so callers
 * must read the flags to tell the two apart.
 */
using System.Globalization;
using System.Windows;
using MelsaRa.AutoBackup.LibEngine.Windows;
using MelsaRa.Shared.Lib.UI.Support;

namespace MelsaRa.AutoBackup.WinApp.UI.Dialogs;

/// <summary>
/// The first-run question dialog: move the program to its permanent folder and optionally put it on the
/// desktop / in the start menu / start it with the operating system.
/// </summary>
public partial class SetupDialog : Window
{
    public SetupDialog(bool offerMove, ProgramLocationKind currentKind, bool autostartInitially, bool startMenuInitially, bool desktopInitially)
    {
        InitializeComponent();

        Option_Autostart.IsChecked = autostartInitially;
        Option_StartMenu.IsChecked = startMenuInitially;
        Option_Desktop.IsChecked = desktopInitially;

        if (offerMove)
        {
            Explanation.SetValue(TextBlockHelper.FormattedTextProperty, ExplanationFor(currentKind));
            Option_Move_Path.Text = ProgramLocation.PermanentFolder;
        }
        else
        {
            Explanation.SetValue(TextBlockHelper.FormattedTextProperty, Properties.Resources.Setup_Question_Text_LocationIsFine);
            Option_Move.Visibility = Visibility.Collapsed;
            Option_Move_Path.Visibility = Visibility.Collapsed;
        }

        // The warning icon goes with a move offer and the info icon with an acceptable location.
        // If the key is not found, TryFindResource returns null and the template is cleared.
        MessageIcon.ContentTemplate = TryFindResource(offerMove ? "Status.Warning48" : "Status.Info48") as DataTemplate;
        MessageIcon.Content = string.Empty;
    }

    /// <summary>
    /// Removable, network and temporary locations have their own texts; every other kind falls back
    /// to the downloads explanation.
    /// </summary>
    private static string ExplanationFor(ProgramLocationKind kind) =>
        kind switch
        {
            ProgramLocationKind.Removable => Properties.Resources.Setup_Question_Text_Removable,
            ProgramLocationKind.Network => Properties.Resources.Setup_Question_Text_Network,
            ProgramLocationKind.Temporary => Properties.Resources.Setup_Question_Text_Temporary,
            _ => Properties.Resources.Setup_Question_Text_Downloads
        };

    public bool MoveToPermanentLocation { get; private set; }
    public bool StartWithWindows { get; private set; }
    public bool StartMenuShortcut { get; private set; }
    public bool DesktopShortcut { get; private set; }

    private void Accept_Click(object sender, RoutedEventArgs e)
    {
        // The visibility test keeps the move flag false whenever the option was hidden, whatever
        // state the collapsed check box holds.
        MoveToPermanentLocation = Option_Move.Visibility == Visibility.Visible && (Option_Move.IsChecked == true);
        StartWithWindows = Option_Autostart.IsChecked == true;
        StartMenuShortcut = Option_StartMenu.IsChecked == true;
        DesktopShortcut = Option_Desktop.IsChecked == true;
        DialogResult = true;
    }

    private void Decline_Click(object sender, RoutedEventArgs e)
    {
        // Declining discards everything, including boxes pre-ticked by the constructor, yet still
        // reports true.
        MoveToPermanentLocation = false;
        StartWithWindows = false;
        StartMenuShortcut = false;
        DesktopShortcut = false;
        DialogResult = true;
    }

    /// <summary>
    /// Produces a fixed-format line such as "move=True, autostart=False, startMenu=False,
    /// desktop=True".
    /// </summary>
    public string Summary => string.Format(CultureInfo.InvariantCulture,
        "move={0}, autostart={1}, startMenu={2}, desktop={3}",
        MoveToPermanentLocation, StartWithWindows, StartMenuShortcut, DesktopShortcut);
}
