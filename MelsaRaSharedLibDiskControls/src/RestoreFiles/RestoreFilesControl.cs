/*
 * Builds a restore file picker in code: a caption, a tree, select-all and unselect buttons with a
 * summary, and a loading panel and a failure panel stacked over the tree. Initialize cancels any
 * earlier load and resets the tree. When the source still needs loading, it runs
 * IRestoreFileSource.Build on a worker thread while progress reports feed the bar. The reference
 * in _loadCts marks the current load, so a superseded load cannot change the panels. Tree items
 * are created for the root's children and then for each folder on its first expansion, and every
 * checkbox created is recorded in _realized. Each click writes the node's IsSelected, re-reads all
 * recorded checkboxes, recomputes the summary and raises SelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MelsaRa.Shared.Lib.UI.Converter;
using Res = MelsaRa.Shared.Lib.DiskControls.Properties.Resources;

namespace MelsaRa.Shared.Lib.DiskControls.RestoreFiles
{
    /// <summary>
    /// A checkable file tree of a restore source. Loads the source first when needed (with
    /// progress and cancel), then lets the user check files and folders; every change raises
    /// <see cref="SelectionChanged"/>.
    /// </summary>
    public class RestoreFilesControl : UserControl
    {
        private readonly TreeView _tree = new();
        private readonly TextBlock _pointCaption = new() { FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 4) };
        private readonly TextBlock _selectionText = new() { VerticalAlignment = VerticalAlignment.Center };
        /// <summary>
        /// Holds the progress text, the bar and the cancel button; it is visible only while a Build
        /// runs.
        /// </summary>
        private readonly StackPanel _loading = new() { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, Visibility = Visibility.Collapsed };
        private readonly ProgressBar _progress = new() { Width = 240, Height = 12, Minimum = 0, Maximum = 100 };
        private readonly StackPanel _failed = new() { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, Visibility = Visibility.Collapsed, MaxWidth = 400 };
        private readonly TextBlock _failedDetail = new() { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 8) };
        /// <summary>
        /// Every checkbox created so far, paired with its node. OnSelectionChanged walks this list
        /// to refresh the display, and Initialize clears it together with the tree items.
        /// </summary>
        private readonly List<(CheckBox Box, IRestoreFileNode Node)> _realized = new();
        /// <summary>
        /// Kept for the retry button, SetAll and the summary, all of which do nothing while it is
        /// null.
        /// </summary>
        private IRestoreFileSource? _source;
        private string _timestampCaption = string.Empty;
        /// <summary>
        /// Token source of the most recent load. A finishing load compares its own token source
        /// with this field to tell whether it is still current.
        /// </summary>
        private CancellationTokenSource? _loadCts;

        /// <summary>The checked files or folders changed.</summary>
        public event EventHandler? SelectionChanged;

        /// <summary>The user cancelled loading the source.</summary>
        public event EventHandler? LoadingCancelled;

        public RestoreFilesControl()
        {
            var root = new DockPanel { Margin = new Thickness(10) };
            DockPanel.SetDock(_pointCaption, Dock.Top);
            root.Children.Add(_pointCaption);

            var bottom = new DockPanel { Margin = new Thickness(0, 6, 0, 0) };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal };
            var selectAll = new Button { Content = Res.FileRestoreSelection_SelectAll, Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(0, 0, 6, 0) };
            var unselect = new Button { Content = Res.FileRestoreSelection_Unselect, Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(0, 0, 12, 0) };
            selectAll.Click += (_, _) => SetAll(true);
            unselect.Click += (_, _) => SetAll(false);
            buttons.Children.Add(selectAll);
            buttons.Children.Add(unselect);
            DockPanel.SetDock(buttons, Dock.Left);
            bottom.Children.Add(buttons);
            bottom.Children.Add(_selectionText);
            DockPanel.SetDock(bottom, Dock.Bottom);
            root.Children.Add(bottom);

            _loading.Children.Add(new TextBlock { Text = Res.FileRestoreSelection_FlatViewLoading, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 0, 0, 6) });
            _loading.Children.Add(_progress);
            var cancel = new Button { Content = Res.BackupSource_CancelScan, HorizontalAlignment = HorizontalAlignment.Center, Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(0, 8, 0, 0) };
            cancel.Click += (_, _) => CancelLoading();
            _loading.Children.Add(cancel);

            _failed.Children.Add(new TextBlock { Text = Res.FileRestoreSelection_ScanFailed_Title, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap });
            _failed.Children.Add(_failedDetail);
            var retry = new Button { Content = Res.FileRestoreSelection_ScanFailed_Retry, HorizontalAlignment = HorizontalAlignment.Left, Padding = new Thickness(8, 2, 8, 2) };
            // Retry repeats the whole Initialize with the stored source and caption, which resets
            // the panels and rebuilds from the start.
            retry.Click += (_, _) => { if (_source != null) Initialize(_source, _timestampCaption); };
            _failed.Children.Add(retry);

            // The tree, loading and failure panels share one grid cell. Later children draw on
            // top, so the loading or failure panel covers the tree while it is visible.
            var center = new Grid();
            center.Children.Add(_tree);
            center.Children.Add(_loading);
            center.Children.Add(_failed);
            root.Children.Add(center);
            Content = root;
        }

        /// <summary>Shows <paramref name="source"/>, loading it first unless it is already loaded.</summary>
        public async void Initialize(IRestoreFileSource source, string timestampCaption)
        {
            // Cancels a load still running from an earlier call. That call then sees a different
            // _loadCts and leaves the panels alone.
            _loadCts?.Cancel();
            _source = source;
            _timestampCaption = timestampCaption ?? string.Empty;
            _pointCaption.Text = string.Format(CultureInfo.CurrentCulture, Res.FileRestoreSelection_SelectedRestorePoint, _timestampCaption);
            // Items and checkbox records are cleared together, so OnSelectionChanged never updates
            // checkboxes left over from a previous source.
            _tree.Items.Clear();
            _realized.Clear();
            _failed.Visibility = Visibility.Collapsed;

            if (!source.IsAlreadyLoaded)
            {
                var cts = new CancellationTokenSource();
                _loadCts = cts;
                _progress.Value = 0;
                _loading.Visibility = Visibility.Visible;
                // Created on the UI thread, so Progress<int> posts each report back to that thread
                // and the bar can be set directly while Build runs on a worker.
                var progress = new Progress<int>(p => _progress.Value = p);
                try
                {
                    // Passing the token to Task.Run also skips Build when the load is cancelled
                    // before the task starts. Build itself must watch the token to stop early.
                    await Task.Run(() => source.Build(progress, cts.Token), cts.Token);
                }
                catch (OperationCanceledException)
                {
                    // A cancelled load shows nothing more. The loading panel is hidden by
                    // CancelLoading or by the finally block below.
                    return;
                }
                catch (Exception ex)
                {
                    // The failure of a load that has been replaced is dropped, so it cannot show
                    // an error over the newer load.
                    if (!ReferenceEquals(_loadCts, cts)) return;
                    _loading.Visibility = Visibility.Collapsed;
                    _failedDetail.Text = string.Format(CultureInfo.CurrentCulture, Res.FileRestoreSelection_ScanFailed_Detail, ex.Message);
                    _failed.Visibility = Visibility.Visible;
                    return;
                }
                finally
                {
                    // Only the current load hides the panel; otherwise an older load ending late
                    // would hide the progress of a newer one.
                    if (ReferenceEquals(_loadCts, cts)) _loading.Visibility = Visibility.Collapsed;
                }

                // A newer Initialize replaced this one while it loaded.
                if (!ReferenceEquals(_loadCts, cts) || cts.IsCancellationRequested) return;
            }

            // Reached directly when the source is already loaded. The root node itself gets no
            // item, only its children.
            foreach (IRestoreFileNode child in source.Root.Children)
            {
                _tree.Items.Add(CreateItem(child));
            }
            UpdateSelectionText();
        }

        private void CancelLoading()
        {
            _loadCts?.Cancel();
            // Hides the panel at once without waiting for Build to stop, leaving the tree empty,
            // and tells the host through LoadingCancelled.
            _loading.Visibility = Visibility.Collapsed;
            LoadingCancelled?.Invoke(this, EventArgs.Empty);
        }

        private TreeViewItem CreateItem(IRestoreFileNode node)
        {
            // A null IsSelected shows as the checkbox's indeterminate state.
            var box = new CheckBox { IsChecked = node.IsSelected, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0) };
            box.Click += (_, _) =>
            {
                // A partly selected folder becomes fully selected on click.
                node.IsSelected = node.IsSelected != true;
                // The checkbox's own toggle is then overwritten by OnSelectionChanged, which reads
                // the node back. A checked node becomes false; an unchecked node becomes true.
                OnSelectionChanged();
            };
            // Registered at creation, so children created later on expansion also take part in the
            // re-read.
            _realized.Add((box, node));

            var header = new StackPanel { Orientation = Orientation.Horizontal };
            header.Children.Add(box);
            header.Children.Add(new TextBlock { Text = node.Name, VerticalAlignment = VerticalAlignment.Center });
            // Files show their own length and creation time. Folders show the total length of
            // their files and the newest creation time among them. The time part is omitted when
            // unknown.
            long size = node.IsFile ? node.Length : node.ChildrenFilesLength;
            DateTime? time = node.IsFile ? node.CreationTime : node.ChildrenMaxCreationTime;
            string details = size.ConvertBytes() + (time != null ? "  ·  " + time.Value.ToString("g", CultureInfo.CurrentCulture) : string.Empty);
            header.Children.Add(new TextBlock { Text = details, Opacity = 0.6, Margin = new Thickness(12, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center });

            var item = new TreeViewItem { Header = header, ToolTip = node.FullPath };
            // Files and folders with no children get no placeholder and therefore no expander.
            if (!node.IsFile && node.ChildrenCount > 0)
            {
                // Children are created on first expansion; the placeholder shows the expander.
                item.Items.Add(string.Empty);
                item.Expanded += (_, e) =>
                {
                    // Expanded bubbles up from nested items, so expansions of deeper items are
                    // ignored here. The single-string test makes the children load only once, on
                    // the first expansion.
                    if (!ReferenceEquals(e.OriginalSource, item) || !(item.Items.Count == 1 && item.Items[0] is string)) return;
                    item.Items.Clear();
                    foreach (IRestoreFileNode child in node.Children)
                    {
                        item.Items.Add(CreateItem(child));
                    }
                };
            }
            return item;
        }

        private void SetAll(bool selected)
        {
            if (_source == null) return;
            // Writes only the root and relies on the nodes to update their descendants;
            // OnSelectionChanged then displays the result.
            _source.Root.IsSelected = selected;
            OnSelectionChanged();
        }

        private void OnSelectionChanged()
        {
            // A change cascades to children and parents, so every visible checkbox is re-read.
            foreach ((CheckBox box, IRestoreFileNode node) in _realized)
            {
                box.IsChecked = node.IsSelected;
            }
            UpdateSelectionText();
            // Raised after the checkboxes and summary are current, so handlers see the updated
            // state.
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateSelectionText()
        {
            if (_source == null)
            {
                _selectionText.Text = string.Empty;
                return;
            }

            IRestoreFileNode root = _source.Root;
            // Shows how many nodes AllSelectedChildren returns, with digit grouping ("N0", e.g.
            // 1234 as 1,234 in en-US), beside the root's ChildrenFilesLengthEnabled as the size.
            int count = root.AllSelectedChildren.Count;
            _selectionText.Text = count == 0
                ? Res.FileRestoreSelection_NoSelection
                : string.Format(CultureInfo.CurrentCulture, Res.FileRestoreSelection_ItemsSelected, count.ToString("N0", CultureInfo.CurrentCulture), root.ChildrenFilesLengthEnabled.ConvertBytes());
        }
    }
}
