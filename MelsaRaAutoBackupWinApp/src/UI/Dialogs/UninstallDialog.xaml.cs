using System.Windows;

namespace MelsaRa.AutoBackup.WinApp.UI.Dialogs;

/// <summary>
/// The short confirmation shown before removing the program; the settings and logs are kept unless the
/// check box is used.
/// </summary>
public partial class UninstallDialog : Window
{
    public UninstallDialog()
    {
        InitializeComponent();

        // Without a parent window the dialog can still open; CenterOwner with no owner just falls
        // back to the default position.
        MessageIcon.ContentTemplate = TryFindResource("Status.Warning48") as DataTemplate;
        MessageIcon.Content = string.Empty;
    }

    /// <summary>True only if the user asked to remove the settings and log files as well.</summary>
    public bool RemoveSettingsAndLogs { get; private set; }

    private void Confirm_Click(object sender, RoutedEventArgs e)
    {
        RemoveSettingsAndLogs = Option_RemoveData.IsChecked == true;
        DialogResult = true;
    }

    /// <summary>
    /// Cancel is both the default and the cancel button, so Enter and Escape both leave without
    /// removing anything.
    /// </summary>
    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }
}
