/*
 * Lists the archived copies kept for one sync pair and lets the user copy one back to its restore
 * path or save it to a chosen file. On load, the info bar is set from the pair's deletion setting,
 * and archive entries are then gathered on a worker thread: always from the right side, and from
 * the left side too for two-way pairs. The entries are sorted newest first and handed back to the
 * UI thread, which stores them in _rows and applies the search filter. The search box re-filters
 * that in-memory list. Selecting a grid row enables Restore and Save As, which both copy the
 * entry's artifact file, and failed copies are logged and shown in a message box.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.WinApp.Properties;
using MelsaRa.Shared.Lib.Base.Logging;
using MelsaRa.Shared.Lib.UI.Converter;
using MelsaRa.Shared.Lib.UI.Dialogs;

namespace MelsaRa.AutoBackup.WinApp.UI.Dialogs;

public partial class RecoverFilesDialog : Window
{
    private readonly SyncPair _pair;

    /// <summary>
    /// Wraps one archive entry for grid binding; the display strings are computed on each read
    /// rather than stored.
    /// </summary>
    private sealed class RecoverRow
    {
        public RecoverRow(ArchivedFileEntry entry, string sideText)
        {
            Entry = entry;
            SideText = sideText;
        }

        public ArchivedFileEntry Entry { get; }

        public string FileName => Entry.LogicalName;

        public string Folder => Entry.Directory;

        public string WhenText => Entry.Stamp.ToString("g", CultureInfo.CurrentCulture);

        /// <summary>
        /// A negative length is clamped to zero before the cast, because casting a negative long to
        /// ulong would wrap to a huge value; a null result from the converter becomes an empty
        /// string.
        /// </summary>
        public string SizeText =>
            Converter.ConvertBytes((ulong)Math.Max(0L, Entry.Length), 2, true) ?? string.Empty;

        public string SideText { get; }

        /// <summary>
        /// When PlainExists is true the row is labelled with the replaced status, otherwise with
        /// the deleted status.
        /// </summary>
        public string StatusText => Entry.PlainExists
            ? Properties.Resources.Recover_Status_Replaced
            : Properties.Resources.Recover_Status_Deleted;
    }

    /// <summary>
    /// Never mutated in place; the dispatcher callback swaps in a whole new list, and ApplyFilter
    /// reads from it.
    /// </summary>
    private List<RecoverRow> _rows = new();

    public RecoverFilesDialog(SyncPair pair)
    {
        _pair = pair ?? throw new ArgumentNullException(nameof(pair));
        InitializeComponent();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        InitInfoBar();
        Recover_Col_Side.Visibility = _pair.IsTwoWay ? Visibility.Visible : Visibility.Collapsed;

        // Listing walks the archive storage — run it off the UI thread and paint the rows once here.
        Recover_Empty.Text = Properties.Resources.Recover_Loading;
        Recover_Empty.Visibility = Visibility.Visible;
        // The worker lambda reads these locals instead of the pair itself.
        string left = _pair.Left;
        string right = _pair.Right;
        bool twoWay = _pair.IsTwoWay;

        _ = System.Threading.Tasks.Task.Run(() =>
        {
            var rows = new List<RecoverRow>();
            try
            {
                // Right-side rows get a side label only in two-way mode; otherwise the label is
                // empty and the side column is collapsed.
                foreach (var entry in ArchiveArtifactLister.List(right, 5000))
                    rows.Add(new RecoverRow(entry, twoWay ? Properties.Resources.Recover_Side_Right : ""));
                if (twoWay)
                    foreach (var entry in ArchiveArtifactLister.List(left, 5000))
                        rows.Add(new RecoverRow(entry, Properties.Resources.Recover_Side_Left));
                // Compares b to a, so the order is descending: an entry stamped later comes before
                // an earlier one.
                rows.Sort((a, b) => b.Entry.Stamp.CompareTo(a.Entry.Stamp));
            }
            catch (Exception ex)
            {
                // Only logged, so any rows collected before the failure are still published,
                // possibly unsorted.
                Internals.Log?.Error(nameof(RecoverFilesDialog) + " list", ex);
            }

            // Runs even after a listing failure, so the loading text is always replaced; grid
            // updates happen on the UI thread through the dispatcher.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _rows = rows;
                ApplyFilter();
            }));
        });
    }

    /// <summary>
    /// Recovering only works while the backup still holds a copy: with the recycle bin it is
    /// merely hidden there (the button opens it); with
    /// "no backup copies" (permanent delete) the delete leaves nothing to recover.
    /// </summary>
    private void InitInfoBar()
    {
        // Any other disposal value leaves the info bar as it was.
        switch (_pair.DeletionDisposal)
        {
            case SyncPair.DeletionDisposalEnum.RecycleBin:
                Recover_InfoText.Text = Properties.Resources.Recover_RecycleBinInfo;
                Recover_RecycleBinLink.Visibility = Visibility.Visible;
                Recover_InfoBar.Visibility = Visibility.Visible;
                break;
            case SyncPair.DeletionDisposalEnum.PermanentDelete:
                Recover_InfoText.Text = Properties.Resources.Recover_PermanentDeleteInfo;
                Recover_InfoBar.Visibility = Visibility.Visible;
                break;
        }
    }

    private void ApplyFilter()
    {
        // A null, empty or whitespace-only search shows the full list.
        string filter = Recover_Search.Text?.Trim() ?? "";
        List<RecoverRow> list = filter.Length == 0
            ? _rows
            : _rows.Where(r => r.FileName.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0
                               || r.Folder.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0).ToList();
        Recover_Grid.ItemsSource = list;
        // Overwrites the loading text, so an empty result now shows the empty-list message.
        Recover_Empty.Text = Properties.Resources.Recover_Empty;
        Recover_Empty.Visibility = list.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    private void Recover_Search_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Guards against the handler running before the grid exists.
        if (Recover_Grid != null && _rows != null)
            ApplyFilter();
    }

    private void Recover_Grid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        bool selected = Recover_Grid.SelectedItem is RecoverRow;
        Recover_RestoreButton.IsEnabled = selected;
        Recover_SaveAsButton.IsEnabled = selected;
    }

    private void Recover_Restore_Click(object sender, RoutedEventArgs e)
    {
        if (Recover_Grid.SelectedItem is not RecoverRow row)
            return;
        try
        {
            // With PlainExists set, the copy would overwrite a present file, so anything but Yes
            // cancels.
            if (row.Entry.PlainExists)
            {
                var choice = MessageBoxEx.Show(
                    string.Format(CultureInfo.CurrentCulture, Properties.Resources.Recover_ConfirmOverwrite_Text, row.FileName),
                    Properties.Resources.Recover_ConfirmOverwrite_Title,
                    MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (choice != MessageBoxResult.Yes)
                    return;
            }

            // Overwrite is enabled because the user has already confirmed, or there was nothing at
            // the restore path to confirm.
            File.Copy(row.Entry.ArtifactPath, row.Entry.RestorePath, overwrite: true);
            MessageBoxEx.Show(
                string.Format(CultureInfo.CurrentCulture, Properties.Resources.Recover_Restored_Text, row.FileName),
                Properties.Resources.Recover_Title, icon: MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            Internals.Log?.Error(nameof(RecoverFilesDialog) + " restore", ex);
            MessageBoxEx.Show(ex.Message, Properties.Resources.Recover_Title,
                icon: MessageBoxImage.Error);
        }
    }

    private void Recover_SaveAs_Click(object sender, RoutedEventArgs e)
    {
        if (Recover_Grid.SelectedItem is not RecoverRow row)
            return;
        var dialog = new SaveFileDialog { FileName = row.FileName, Title = Properties.Resources.Recover_SaveAs };
        // ShowDialog returns a nullable bool; only an explicit true continues.
        if (dialog.ShowDialog(this) != true)
            return;
        try
        {
            // The user already agreed to any overwrite in the save dialog; unlike restore, success
            // shows no message.
            File.Copy(row.Entry.ArtifactPath, dialog.FileName, overwrite: true);
        }
        catch (Exception ex)
        {
            Internals.Log?.Error(nameof(RecoverFilesDialog) + " save-as", ex);
            MessageBoxEx.Show(ex.Message, Properties.Resources.Recover_Title,
                icon: MessageBoxImage.Error);
        }
    }

    private void Recover_RecycleBinLink_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Opens the Recycle Bin through the shell; a failure is only logged, with no message
            // to the user.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("explorer.exe", "shell:RecycleBinFolder") { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            Internals.Log?.Error(nameof(RecoverFilesDialog) + " recycle-bin link", ex);
        }
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();
}
