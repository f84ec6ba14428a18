/*
 * Lists the sync actions for one folder in a grid, wrapping each action in a
 * SyncOperationViewModel. The window title is built from a localized format string and the folder
 * name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MelsaRa.AutoBackup.LibEngine.Sync;
using MelsaRa.AutoBackup.WinApp.Properties;
using MelsaRa.AutoBackup.WinApp.ViewModels;

namespace MelsaRa.AutoBackup.WinApp.UI.Dialogs;

public partial class AffectedFilesDialog {
    public AffectedFilesDialog(string folderName, IEnumerable<SyncAction> actions) {
        InitializeComponent();
        Title = string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.AffectedFilesDialog_Title, folderName);
        Header.Text = Title;
        // Null actions give an empty grid. The list is materialized once.
        FilesGrid.ItemsSource = (actions ?? []).Select(a => new SyncOperationViewModel(a)).ToList();
    }

    private void Close_Click(object sender, RoutedEventArgs e) {
        Close();
    }
}
