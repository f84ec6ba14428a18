using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MelsaRa.Shared.Lib.UI.Converter;
using MelsaRa.Shared.Lib.UI.Dialogs;
using Res = MelsaRa.Shared.Lib.DiskControls.Properties.Resources;

namespace MelsaRa.Shared.Lib.DiskControls.BackupDestination
{
    /// <summary>
    /// Lists the backup destinations (configured ones in priority order, then detected drives),
    /// lets the user pick one for this backup, add a local folder, network share, S3 or WebDAV
    /// destination, remove one and change the priority order.
    /// </summary>
    public class BackupDestinationsControl : UserControl
    {
        private readonly IBackupDestinationService _service;
        private readonly IBackupDestinationEnvironment _environment;
        private readonly ListBox _list = new() { MinHeight = 120, HorizontalContentAlignment = HorizontalAlignment.Stretch };
        private readonly Button _setPrimary = new();
        private readonly Button _moveUp = new();
        private readonly Button _moveDown = new();
        private readonly Button _remove = new();
        private List<BackupDestination> _destinations = new();
        private string _selectedId = string.Empty;
        private long _estimatedBackupSize;
        private bool _updatingList;

        /// <summary>The user picked a destination for this backup.</summary>
        public event EventHandler<BackupDestination>? DestinationSelected;

        /// <summary>Destinations were added, removed or reordered.</summary>
        public event EventHandler? DestinationsChanged;

        /// <summary>The selected destination was removed, so nothing is selected any more.</summary>
        public event EventHandler? SelectionCleared;

        public BackupDestinationsControl(IBackupDestinationService service, IBackupDestinationEnvironment environment)
        {
            _service = service;
            _environment = environment;

            var root = new DockPanel { Margin = new Thickness(8) };

            var header = new StackPanel();
            header.Children.Add(new TextBlock { Text = Res.BackupDestinations_ManageDestinations, FontWeight = FontWeights.SemiBold, FontSize = 14 });
            header.Children.Add(new TextBlock { Text = Res.BackupDestinations_PriorityOrder, TextWrapping = TextWrapping.Wrap, Opacity = 0.75, Margin = new Thickness(0, 2, 0, 6) });
            DockPanel.SetDock(header, Dock.Top);
            root.Children.Add(header);

            var buttons = new WrapPanel { Margin = new Thickness(0, 6, 0, 0) };
            var add = new Button { ToolTip = Res.BackupDestinations_AddCardSubtitle };
            InitButton(add, Res.BackupDestinations_AddDestination, AddDestination);
            InitButton(_setPrimary, Res.BackupDestinations_SetAsPrimary, () => Reorder(id => _service.SetPrimary(id)));
            InitButton(_moveUp, Res.BackupDestinations_MoveUp, () => Reorder(id => _service.MovePriority(id, -1)));
            InitButton(_moveDown, Res.BackupDestinations_MoveDown, () => Reorder(id => _service.MovePriority(id, +1)));
            InitButton(_remove, Res.BackupDestinations_Remove, RemoveSelected);
            foreach (Button b in new[] { add, _setPrimary, _moveUp, _moveDown, _remove }) buttons.Children.Add(b);
            DockPanel.SetDock(buttons, Dock.Bottom);
            root.Children.Add(buttons);

            _list.SelectionChanged += List_SelectionChanged;
            root.Children.Add(_list);
            Content = root;

            Refresh();
        }

        /// <summary>Size of the backup, used to mark destinations without enough free space.</summary>
        public long EstimatedBackupSize
        {
            get => _estimatedBackupSize;
            set
            {
                if (_estimatedBackupSize == value) return;
                _estimatedBackupSize = value;
                Fill();
            }
        }

        /// <summary>Id of the destination used by this backup; setting it selects the row without raising <see cref="DestinationSelected"/>.</summary>
        public string SelectedDestinationId
        {
            get => _selectedId;
            set
            {
                _selectedId = value ?? string.Empty;
                SelectRow();
            }
        }

        /// <summary>Reloads the destinations and their free space.</summary>
        public void Refresh()
        {
            _destinations = _service.GetAll();
            Fill();
        }

        private void InitButton(Button button, string text, Action onClick)
        {
            button.Content = text;
            button.Padding = new Thickness(8, 2, 8, 2);
            button.Margin = new Thickness(0, 0, 6, 0);
            button.Click += (_, _) => onClick();
        }

        private void Fill()
        {
            _updatingList = true;
            try
            {
                _list.Items.Clear();
                bool first = true;
                foreach (BackupDestination d in _destinations)
                {
                    // The first configured destination is the primary one (list order = priority).
                    bool primary = d.IsConfigured && (first || d.IsPrimary);
                    if (d.IsConfigured) first = false;
                    _list.Items.Add(new ListBoxItem { Content = BuildRow(d, primary), Tag = d, Padding = new Thickness(4) });
                }
            }
            finally
            {
                _updatingList = false;
            }
            SelectRow();
        }

        private UIElement BuildRow(BackupDestination d, bool primary)
        {
            var panel = new StackPanel();
            var title = new TextBlock { FontWeight = FontWeights.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis };
            title.Inlines.Add(d.Name);
            if (primary) title.Inlines.Add(new System.Windows.Documents.Run("  · " + Res.BackupDestinations_Primary) { FontWeight = FontWeights.Normal });
            panel.Children.Add(title);

            string type = d.Type switch
            {
                BackupDestinationType.NetworkDrive => Res.BackupDestinations_Type_NetworkShare,
                BackupDestinationType.S3 => Res.BackupDestinations_Type_S3Compatible,
                BackupDestinationType.WebDav => Res.BackupDestinations_Type_WebDav,
                _ => Res.BackupDestinations_Type_LocalFolder,
            };
            panel.Children.Add(new TextBlock { Text = type + " · " + d.PathOrUri, Opacity = 0.75, TextTrimming = TextTrimming.CharacterEllipsis });

            string status = d.IsAvailable && d.Status == BackupDestinationStatus.Valid ? Res.BackupDestinations_Status_Available : Res.BackupDestinations_Status_NotAvailable;
            string space = d.TotalSpace > 0
                ? string.Format(Res.BackupDestinations_FreeOfTotal, d.FreeSpace.ConvertBytes(), d.TotalSpace.ConvertBytes())
                : Res.BackupDestinations_CapacityUnknown;
            string line = status + " · " + space;
            if (d.TotalSpace > 0 && _estimatedBackupSize > 0 && d.FreeSpace < _estimatedBackupSize)
            {
                line += " · " + Res.BackupDestinations_Drive_Tag_NotEnoughSpace;
            }
            panel.Children.Add(new TextBlock { Text = line, Opacity = 0.75 });
            return panel;
        }

        private void SelectRow()
        {
            _updatingList = true;
            try
            {
                _list.SelectedItem = null;
                foreach (ListBoxItem item in _list.Items)
                {
                    if (item.Tag is BackupDestination d && d.Id == _selectedId && _selectedId.Length > 0)
                    {
                        _list.SelectedItem = item;
                        break;
                    }
                }
            }
            finally
            {
                _updatingList = false;
            }
            UpdateButtons();
        }

        private BackupDestination? Current => (_list.SelectedItem as ListBoxItem)?.Tag as BackupDestination;

        private void UpdateButtons()
        {
            BackupDestination? d = Current;
            bool configured = d != null && d.IsConfigured;
            _setPrimary.IsEnabled = configured;
            _moveUp.IsEnabled = configured;
            _moveDown.IsEnabled = configured;
            _remove.IsEnabled = configured;
        }

        private void List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateButtons();
            if (_updatingList) return;

            BackupDestination? d = Current;
            if (d == null) return;
            _selectedId = d.Id;
            DestinationSelected?.Invoke(this, d);
        }

        private void AddDestination()
        {
            BackupDestination? added = new AddDestinationFlow(Window.GetWindow(this), _environment, _estimatedBackupSize).Run();
            if (added == null) return;

            _service.Add(added);
            _service.SaveChanges();
            Refresh();
            DestinationsChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Reorder(Action<string> change)
        {
            BackupDestination? d = Current;
            if (d == null || !d.IsConfigured) return;

            // The row acted on is the selected one, so it stays selected after the reload.
            change(d.Id);
            _service.SaveChanges();
            Refresh();
            DestinationsChanged?.Invoke(this, EventArgs.Empty);
        }

        private void RemoveSelected()
        {
            BackupDestination? d = Current;
            if (d == null || !d.IsConfigured) return;

            string question = string.Format(Res.BackupDestinations_RemoveConfirm, d.Name);
            if (MessageBoxEx.Show(question, Res.BackupDestinations_Remove, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            _service.Remove(d.Id);
            _service.SaveChanges();
            bool wasSelected = d.Id == _selectedId;
            if (wasSelected) _selectedId = string.Empty;
            Refresh();
            DestinationsChanged?.Invoke(this, EventArgs.Empty);
            if (wasSelected) SelectionCleared?.Invoke(this, EventArgs.Empty);
        }
    }
}
