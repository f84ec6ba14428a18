/*
 * Lists the configured file groups and lets the user add, edit, remove or reset them, writing each
 * change straight into AppConfig.Settings.FileGroupObjects and then rebuilding the grid through
 * Update. Add and Edit both open a modal FileGroupDialog and give it ProcessFileGroupResult as its
 * callback. The dialog gets null for a new group or the selected group for an edit. Button states
 * are recalculated after every refresh and selection change, and Remove stays disabled whenever
 * the selection holds any non-custom group.
 */
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.WinApp.UI.Dialogs;
using MelsaRa.Shared.Lib.Base.Logging;
using MelsaRa.AutoBackup.WinApp.Properties;
using MelsaRa.Shared.Lib.UI.Dialogs;
using MelsaRa.AutoBackup.WinApp.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FileGroup = MelsaRa.AutoBackup.LibEngine.DataStructures.FileGroup;

namespace MelsaRa.AutoBackup.WinApp.UI.Controls
{
    /// <summary>
    /// Interaction logic for FileGroupsControl.xaml
    /// </summary>
    public partial class FileGroupsControl : UserControl
    {
        public FileGroupsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null original means the dialog created a new group, so it is only added. Otherwise the
        /// original object is removed and the new one is added, instead of the old one being
        /// changed in place. Update runs in both cases so the grid shows the changed set.
        /// </summary>
        private void ProcessFileGroupResult(FileGroup? originalFileGroup, FileGroup newFileGroup)
        {
            if (originalFileGroup == null)
            {
                Internals.Log?.Debug("Add user FileGroup to FileGroup set");
                AppConfig.Settings.FileGroupObjects.Add(newFileGroup);
            }
            else
            {
                Internals.Log?.Debug("Edit user FileGroup in FileGroup set");
                AppConfig.Settings.FileGroupObjects.Remove(originalFileGroup);
                AppConfig.Settings.FileGroupObjects.Add(newFileGroup);
            }
            Update();
        }

        private void AddFolder_Click(object sender, RoutedEventArgs e)
        {
            FileGroupDialog dlg = new FileGroupDialog(null);
            dlg.Owner = Window.GetWindow(this);
            // The callback must be assigned before ShowDialog, because ShowDialog blocks until the
            // dialog closes and the dialog reports its result through this callback.
            dlg.UpdateFuncCallback = ProcessFileGroupResult;
            dlg.ShowDialog();
        }
        private void Edit_Click(object sender, RoutedEventArgs e) => ShowEditDialog();

        private void ShowEditDialog()
        {
            if (FileGroupDataGrid.SelectedItem != null)
            {
                // Only the single SelectedItem is edited, even when several rows are selected.
                // Edit is enabled for any selection of one or more rows.
                FileGroupDialog dlg = new FileGroupDialog(((FileGroupViewModel)FileGroupDataGrid.SelectedItem).FileGroup);
                dlg.Owner = Window.GetWindow(this);
                dlg.UpdateFuncCallback = ProcessFileGroupResult;
                dlg.ShowDialog();
            }
        }
        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            // Exactly one selected row uses the singular message; any other count is formatted
            // into the plural message. For example, 3 selected rows show Remove_nItems_Msg with 3
            // filled in.
            MessageBoxResult msgBoxResult =
                MessageBoxEx.Show((FileGroupDataGrid.SelectedItems.Count == 1) ? Properties.Resources.Remove_1Item_Msg : string.Format(Properties.Resources.Remove_nItems_Msg, FileGroupDataGrid.SelectedItems.Count),
                Properties.Resources.Remove_Items_Title, MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (msgBoxResult == MessageBoxResult.Yes)
            {
                // Every selected group is removed from the config first, and the grid is rebuilt
                // only once, after the loop.
                foreach (FileGroupViewModel item in FileGroupDataGrid.SelectedItems)
                {
                    AppConfig.Settings.FileGroupObjects.Remove(item.FileGroup);
                }
                Update();
            }
        }

        private void FileGroupDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e) => UpdateFoldersButtons();

        private readonly FileGroupViewModelCollection FileGroupListVM = new FileGroupViewModelCollection();

        /// <summary>
        /// Refreshes this list from the current config's FileGroup set without
        /// resetting it - see <see cref="Reset_Click"/> for the separate action
        /// that restores the built-in FileGroup definitions.
        /// </summary>
        public void Update()
        {
            FileGroupListVM.InitListView(FileGroupDataGrid);
            UpdateFoldersButtons();
        }

        /// <summary>
        /// Enables/disables Edit/Remove according to the selection: Edit needs a
        /// selection of one or more entries; Remove additionally refuses to touch
        /// built-in (system) entries.
        /// </summary>
        private void UpdateFoldersButtons()
        {
            long selectedCount = FileGroupDataGrid.SelectedItems.Count;
            bool hasSystemItem = false;
            // The loop stops at the first non-custom item, because one is enough to disable Remove
            // for the whole selection.
            foreach (FileGroupViewModel item in FileGroupDataGrid.SelectedItems)
            {
                if (item.FileType != FileGroup.ContentType.Custom)
                {
                    hasSystemItem = true;
                    break;
                }
            }

            Edit.IsEnabled = selectedCount >= 1;
            Remove.IsEnabled = (selectedCount >= 1) && !hasSystemItem;
            AddFolder.IsEnabled = true;
        }


        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult msgBoxResult = MessageBoxEx.Show(Properties.Resources.FileGroups_Reset_Msg, Properties.Resources.FileGroups_Reset_Title, MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (msgBoxResult == MessageBoxResult.Yes)
            {
                // The grid is refreshed straight after the reset so it shows the restored groups
                // and not the previous list.
                AppConfig.ResetFileGroups();
                Update();
            }
        }
        private void FileGroupDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e) => ShowEditDialog();
    }
}
