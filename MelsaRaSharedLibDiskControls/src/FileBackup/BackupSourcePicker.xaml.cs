/*
 * Displays a host-supplied collection of IBackupSource rows in a list control, sorted by SortKey
 * and, in grouped mode, split into common, OneDrive and additional folders through the
 * collection's default view. The add, add-files, refresh, cancel and remove buttons only raise
 * events; this code never adds or removes items itself. Refresh re-applies sorting and grouping
 * and recomputes the empty state, the exclusive-choice hint and the summary. A checkbox click only
 * recomputes the summary. ViewMode, the two radio buttons and ApplyViewMode stay in step through
 * the _viewMode field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using MelsaRa.Shared.Lib.UI.Converter;
using Res = MelsaRa.Shared.Lib.DiskControls.Properties.Resources;

namespace MelsaRa.Shared.Lib.DiskControls.FileBackup
{
    /// <summary>
    /// The backup sources as a list or grouped (common folders, OneDrive, additional folders),
    /// each with a checkbox, size and scan state, plus add/remove/refresh commands and a
    /// summary of the checked sources.
    /// </summary>
    public partial class BackupSourcePicker : UserControl
    {
        /// <summary>
        /// Defaults come from resources, so a control that never sets the property still shows the
        /// standard empty-state title.
        /// </summary>
        public static readonly DependencyProperty EmptyStateTitleProperty =
            DependencyProperty.Register(nameof(EmptyStateTitle), typeof(string), typeof(BackupSourcePicker), new PropertyMetadata(Res.BackupSource_EmptyTitle));

        public static readonly DependencyProperty EmptyStateTextProperty =
            DependencyProperty.Register(nameof(EmptyStateText), typeof(string), typeof(BackupSourcePicker), new PropertyMetadata(Res.BackupSource_EmptyText));

        /// <summary>
        /// Kept alongside List.ItemsSource so that the view setup, the summary and the hints can
        /// query the items through Sources. It stays null until a host assigns a collection.
        /// </summary>
        private IEnumerable? _itemsSource;
        /// <summary>
        /// Grouped is the starting mode, and the constructor's ApplyViewMode copies it onto the
        /// radio buttons.
        /// </summary>
        private BackupSourceViewMode _viewMode = BackupSourceViewMode.Grouped;
        private bool _isScanning;
        private bool _showViewSwitch = true;
        private string _oneDriveExclusiveHint = string.Empty;

        public event EventHandler? AddFolderRequested;
        public event EventHandler? AddFilesRequested;
        public event EventHandler? RefreshRequested;
        public event EventHandler? CancelRequested;
        public event EventHandler? RemoveSelectedRequested;
        public event EventHandler<BackupSourceEventArgs>? RemoveRequested;

        public BackupSourcePicker()
        {
            InitializeComponent();
            HintText.Text = Res.BackupSource_SelectionHint;
            // There are no items yet, so ApplyViewMode only sets the radio buttons and returns
            // before it touches any view.
            ApplyViewMode();
        }

        public string EmptyStateTitle
        {
            get => (string)GetValue(EmptyStateTitleProperty);
            set => SetValue(EmptyStateTitleProperty, value);
        }

        public string EmptyStateText
        {
            get => (string)GetValue(EmptyStateTextProperty);
            set => SetValue(EmptyStateTextProperty, value);
        }

        public string SelectionHint
        {
            get => HintText.Text;
            // Null is stored as an empty string, so the hint line never holds null.
            set => HintText.Text = value ?? string.Empty;
        }

        /// <summary>Shown while some rows are exclusive choices (only one of them can be checked).</summary>
        public string OneDriveExclusiveHint
        {
            get => _oneDriveExclusiveHint;
            set
            {
                _oneDriveExclusiveHint = value ?? string.Empty;
                ExclusiveHintText.Text = _oneDriveExclusiveHint;
                // Visibility depends on the text as well, so an empty hint hides the line even
                // when exclusive rows exist.
                UpdateHints();
            }
        }

        public bool IsScanning
        {
            get => _isScanning;
            set
            {
                _isScanning = value;
                CancelButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                ScanningText.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                // Refresh is disabled while scanning, and the Cancel button and scanning label
                // show only then. All three follow this one flag.
                RefreshButton.IsEnabled = !value;
            }
        }

        public BackupSourceViewMode ViewMode
        {
            get => _viewMode;
            set
            {
                _viewMode = value;
                ApplyViewMode();
            }
        }

        public bool ShowViewSwitch
        {
            get => _showViewSwitch;
            set
            {
                _showViewSwitch = value;
                ViewSwitch.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public IEnumerable? ItemsSource
        {
            get => _itemsSource;
            set
            {
                _itemsSource = value;
                // The order matters. The list receives the collection first. ApplyViewMode then
                // puts sorting and grouping on the collection's default view, which the list
                // displays. Refresh finally updates the empty state, hint and summary for the new
                // items.
                List.ItemsSource = value;
                ApplyViewMode();
                Refresh();
            }
        }

        /// <summary>The rows highlighted in the list (not the checked ones).</summary>
        public IEnumerable<IBackupSource> SelectedSources => List.SelectedItems.OfType<IBackupSource>().ToList();

        /// <summary>
        /// Items that are not IBackupSource are skipped, and a null ItemsSource yields an empty
        /// sequence, so every count below treats it as no rows.
        /// </summary>
        private IEnumerable<IBackupSource> Sources => _itemsSource?.OfType<IBackupSource>() ?? Enumerable.Empty<IBackupSource>();

        /// <summary>Re-sorts and re-groups the rows and updates the empty state, hints and summary.</summary>
        public void Refresh()
        {
            if (_itemsSource != null)
            {
                // Re-applies the view's sorting and grouping to the items' current values, for
                // example after a row's SortKey or group flags change.
                CollectionViewSource.GetDefaultView(_itemsSource)?.Refresh();
            }
            EmptyState.Visibility = Sources.Any() ? Visibility.Collapsed : Visibility.Visible;
            UpdateHints();
            UpdateStats();
        }

        /// <summary>Updates the summary line: number of checked sources and their measured size.</summary>
        public void UpdateStats()
        {
            // Only rows whose Selected is exactly true count. Partly selected rows (null) are left
            // out of both the count and the size.
            List<IBackupSource> selected = Sources.Where(s => s.Selected == true).ToList();
            // Unscanned rows add 0. For example, checked rows with FilesLength 1,000 and null give
            // a count of 2 and a size of 1,000 bytes.
            long bytes = selected.Sum(s => s.FilesLength ?? 0);
            StatsText.Text = selected.Count == 0
                ? Res.BackupSource_NoFiles
                : string.Format(CultureInfo.CurrentCulture, Res.BackupSource_SelectedCount, selected.Count) + "  ·  "
                  + string.Format(CultureInfo.CurrentCulture, Res.BackupSource_EstimatedSize, bytes.ConvertBytes());
        }

        private void UpdateHints()
        {
            ExclusiveHintText.Visibility = _oneDriveExclusiveHint.Length > 0 && Sources.Any(s => s.IsExclusiveChoice)
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        private void ApplyViewMode()
        {
            GroupedRadio.IsChecked = _viewMode == BackupSourceViewMode.Grouped;
            ListRadio.IsChecked = _viewMode == BackupSourceViewMode.List;
            if (_itemsSource == null) return;

            ICollectionView view = CollectionViewSource.GetDefaultView(_itemsSource);
            if (view == null) return;
            // DeferRefresh batches the clear and add steps, so the view rebuilds once when the
            // block ends instead of after each change.
            using (view.DeferRefresh())
            {
                view.SortDescriptions.Clear();
                // Sorting applies in both modes; only grouping differs.
                view.SortDescriptions.Add(new SortDescription(nameof(IBackupSource.SortKey), ListSortDirection.Ascending));
                // Cleared first, so switching to list mode removes grouping and switching back
                // never stacks a second group level.
                view.GroupDescriptions?.Clear();
                if (_viewMode == BackupSourceViewMode.Grouped)
                {
                    // With a null property name, the whole row item is passed to
                    // SourceGroupConverter, which returns the header text.
                    view.GroupDescriptions?.Add(new PropertyGroupDescription(null, new SourceGroupConverter()));
                }
            }
        }

        private void ViewRadio_Checked(object sender, RoutedEventArgs e)
        {
            BackupSourceViewMode mode = sender == ListRadio ? BackupSourceViewMode.List : BackupSourceViewMode.Grouped;
            // ApplyViewMode sets IsChecked on both radios, which can raise Checked again. This
            // comparison turns that echo into a no-op instead of re-applying the view.
            if (mode != _viewMode) ViewMode = mode;
        }

        private void AddFolder_Click(object sender, RoutedEventArgs e) => AddFolderRequested?.Invoke(this, EventArgs.Empty);

        private void AddFiles_Click(object sender, RoutedEventArgs e) => AddFilesRequested?.Invoke(this, EventArgs.Empty);

        private void Refresh_Click(object sender, RoutedEventArgs e) => RefreshRequested?.Invoke(this, EventArgs.Empty);

        private void Cancel_Click(object sender, RoutedEventArgs e) => CancelRequested?.Invoke(this, EventArgs.Empty);

        private void RemoveSelected_Click(object sender, RoutedEventArgs e) => RemoveSelectedRequested?.Invoke(this, EventArgs.Empty);

        private void RemoveRow_Click(object sender, RoutedEventArgs e)
        {
            // Row buttons inherit the row's item as their DataContext, so the clicked row is known
            // without tracking it. Any other DataContext is ignored.
            if ((sender as FrameworkElement)?.DataContext is IBackupSource source)
            {
                RemoveRequested?.Invoke(this, new BackupSourceEventArgs(source));
            }
        }

        private void Check_Click(object sender, RoutedEventArgs e)
        {
            // The binding writes the new state first; the summary follows once it has.
            Dispatcher.BeginInvoke(new Action(UpdateStats));
        }

        private void List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The button is enabled when at least one highlighted row allows removal, so a mixed
            // selection still enables it. Checkbox state plays no part.
            RemoveButton.IsEnabled = List.SelectedItems.OfType<IBackupSource>().Any(s => s.CanRemove);
        }

        /// <summary>Group header of a row: common folders, OneDrive folders or additional folders.</summary>
        private sealed class SourceGroupConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value is IBackupSource s)
                {
                    // IsCommon is tested first, so a row that is both common and OneDrive goes
                    // under common folders. Values that are not IBackupSource fall into additional
                    // folders.
                    if (s.IsCommon) return Res.BackupSource_CommonFolders;
                    if (s.IsOneDrive) return Res.BackupSource_OneDriveFolders;
                }
                return Res.BackupSource_AdditionalFolders;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
        }
    }

    /// <summary>Shows a byte count (long or long?) as a readable size; empty when unknown.</summary>
    public sealed class SourceBytesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-null long? arrives boxed as a long and is formatted by ConvertBytes. Null or
            // any other type yields an empty string.
            return value is long bytes ? bytes.ConvertBytes() : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }
}
