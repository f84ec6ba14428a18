using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibUI.UIElements;
using MelsaRa.AutoBackup.WinApp.Properties;
using MelsaRa.Shared.Lib.UI.Dialogs;
using MelsaRa.AutoBackup.WinApp.ViewModels;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MelsaRa.AutoBackup.WinApp.UI.Controls
{
    /// <summary>
    /// Lets the user edit the file/folder exclude list: a folder entry covers
    /// every path beneath it, a file entry covers a single file. Entries can be
    /// added with a browse dialog, and existing entries can be edited either by
    /// opening the same dialog or by typing a path in the field below the list.
    /// </summary>
    public partial class ExcludedFoldersControl : UserControl
    {
        public ExcludedFoldersControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A whole folder is stored with a trailing "\*" (for example
        /// "c:\temp\*"); a single file is stored by its full path without a
        /// wildcard.
        /// </summary>
        private static bool IsFolderEntry(string entry) =>
            entry.EndsWith(@"\*", StringComparison.Ordinal);

        /// <summary>
        /// The folder a folder entry refers to, without its trailing "\*", so
        /// opening the browse dialog starts in the right place.
        /// </summary>
        private static string FolderOf(string entry) =>
            IsFolderEntry(entry) ? entry[..^2] : entry;

        /// <summary>
        /// Opens the folder browser, preselecting <paramref name="oldEntry"/>'s
        /// folder when it has one; picking a different folder adds it as a
        /// folder entry, replacing <paramref name="oldEntry"/> if that was being
        /// edited.
        /// </summary>
        private void BrowseFolder(string oldEntry)
        {
            string? folder = FileDialogs.BrowseForFolder(FolderOf(oldEntry));
            if (string.IsNullOrEmpty(folder))
            {
                return;
            }

            // Re-picking the folder already stored (compared case-insensitively) changes nothing
            // and shows no duplicate warning.
            if (string.Equals(FolderOf(oldEntry), folder, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // Path.Combine adds the separator, so "c:\temp" becomes the folder entry "c:\temp\*".
            ReplaceEntry(oldEntry, Path.Combine(folder, "*"));
        }

        /// <summary>
        /// Replaces <paramref name="oldEntry"/> (may be empty, in which case this
        /// just adds <paramref name="newEntry"/>) with <paramref name="newEntry"/>
        /// and refreshes the list, unless an identical entry already exists - in
        /// which case the user is told and nothing changes.
        /// </summary>
        private bool ReplaceEntry(string oldEntry, string newEntry)
        {
            // Comparing an entry with itself is excluded first, so saving an edit that only
            // changes letter case is not reported as a duplicate of its own old value.
            if (!string.Equals(oldEntry, newEntry, StringComparison.OrdinalIgnoreCase) &&
                AppConfig.Settings.ExcludedFileObjects.Exists(e => string.Equals(e, newEntry, StringComparison.OrdinalIgnoreCase)))
            {
                MessageBoxEx.Show(string.Format(Properties.Resources.Msg_AddFolder_AlreadyExists, FolderOf(newEntry)),
                    Properties.Resources.Msg_AddFolder_AlreadyExists_Title, MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }

            if (!string.IsNullOrEmpty(oldEntry))
            {
                // Remove uses the list's own equality, while the duplicate check above ignores
                // case, so only an exact-case match of the old entry is removed.
                AppConfig.Settings.ExcludedFileObjects.Remove(oldEntry);
            }

            AppConfig.Settings.ExcludedFileObjects.Add(newEntry);
            // Update rebuilds the grid from the settings list, so the view never holds its own
            // copy to keep in sync.
            Update();
            return true;
        }

        private void AddFolder_Click(object sender, RoutedEventArgs e) => BrowseFolder("");

        private void Edit_Click(object sender, RoutedEventArgs e) => ShowEditDialog();

        private readonly ExcludedFolderViewModelCollection ExcludedFolderList_ViewModel = new ExcludedFolderViewModelCollection();

        /// <summary>
        /// The entry currently shown in the path field for editing. Empty while
        /// the field is being used to add a new entry rather than edit one.
        /// </summary>
        private string _editingEntry = string.Empty;

        private void ShowEditDialog()
        {
            if (ExcludedFoldersDataGrid.SelectedItem is ExcludedFolderViewModel entry)
            {
                // Only an entry whose single wildcard is its final "*" goes to the folder picker;
                // an entry such as "c:\*\tmp\*" has an earlier wildcard and is edited as text
                // instead.
                if (IsFolderEntry(entry.ExcludedFolder) && entry.ExcludedFolder.IndexOfAny(['*', '?']) == entry.ExcludedFolder.Length - 1)
                {
                    // A folder entry has nothing beyond its trailing "\*", so the
                    // native folder picker is the natural way to change it.
                    BrowseFolder(entry.ExcludedFolder);
                }
                else
                {
                    _editingEntry = entry.ExcludedFolder;
                    PathBox.Text = entry.ExcludedFolder;
                    PathBox.Focus();
                    PathBox.SelectAll();
                }
            }
        }

        /// <summary>
        /// Turns what was typed in the field below the list into an exclude
        /// entry (see <see cref="IsFolderEntry"/>): whatever was typed is used
        /// as-is when it contains a wildcard, otherwise a folder becomes
        /// "&lt;path&gt;\*" and a file becomes its full path without "\*".
        /// Returns an empty string when the typed text is empty, is just a drive
        /// root such as "c:\" (which would exclude an entire drive), is relative,
        /// or contains characters that can't appear in a Windows path.
        /// </summary>
        private static string EntryFromTypedPath(string typed)
        {
            // Surrounding quotes are removed so a path pasted as "C:\My Files" is accepted;
            // trimming again drops spaces that sat inside the quotes.
            string cleaned = (typed ?? string.Empty).Trim().Trim('"').Trim();
            if (cleaned.Length == 0)
            {
                return string.Empty;
            }

            try
            {
                // A failed expansion leaves the text unexpanded rather than rejecting it.
                cleaned = Environment.ExpandEnvironmentVariables(cleaned);
            }
            catch
            {
            }

            // Wildcard patterns skip every check below, including the rooted and drive-root
            // checks, and are stored exactly as typed.
            if (cleaned.IndexOfAny(['*', '?']) >= 0)
            {
                return cleaned;
            }

            try
            {
                // GetPathRoot("c:\") returns "c:\", so a bare drive root is rejected here;
                // "temp\x" is rejected as relative.
                if (!Path.IsPathRooted(cleaned) || Path.GetPathRoot(cleaned) == cleaned)
                {
                    return string.Empty;
                }
                if (cleaned.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                {
                    return string.Empty;
                }

                // Anything that is not an existing file is treated as a folder, even if it does
                // not exist: "c:\temp\" becomes "c:\temp\*", because trailing backslashes are
                // trimmed before "*" is appended.
                return File.Exists(cleaned)
                    ? Path.GetFullPath(cleaned)
                    : Path.Combine(Path.GetFullPath(cleaned).TrimEnd('\\'), "*");
            }
            catch
            {
                return string.Empty;
            }
        }

        private void PathBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The Add button is enabled by the same conversion that AddTypedPath uses, so an
            // enabled button always yields a usable entry.
            AddPath.IsEnabled = EntryFromTypedPath(PathBox.Text).Length > 0;
            if (PathBox.Text.Length == 0)
            {
                // Clearing the field means the next Enter should add a new entry
                // rather than edit whatever was being edited before.
                _editingEntry = string.Empty;
            }
        }

        private void PathBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return;
            }

            // Marked handled so Return does not also reach a default button in the hosting window.
            e.Handled = true;
            AddTypedPath();
        }

        private void AddPath_Click(object sender, RoutedEventArgs e) => AddTypedPath();

        /// <summary>
        /// Validates and commits whatever is typed in the field below the list:
        /// a new entry while the field is in "add" mode, or a change to an
        /// existing entry when one was opened for editing. Does nothing when the
        /// typed path isn't acceptable (see <see cref="EntryFromTypedPath"/>), or
        /// when it matches another entry already in the list - which is reported
        /// to the user by <see cref="ReplaceEntry"/> rather than added twice, so
        /// the field is only cleared when the commit actually succeeded.
        /// </summary>
        private void AddTypedPath()
        {
            string entry = EntryFromTypedPath(PathBox.Text);
            if (entry.Length == 0)
            {
                return;
            }

            // While _editingEntry is empty, this adds a new entry; otherwise it replaces the entry
            // being edited.
            if (!ReplaceEntry(_editingEntry, entry))
            {
                return;
            }

            _editingEntry = string.Empty;
            PathBox.Clear();
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            // Runs even with nothing selected; the Remove button is disabled in that state by
            // UpdateFoldersButtons.
            MessageBoxResult msgBoxResult =
                MessageBoxEx.Show((ExcludedFoldersDataGrid.SelectedItems.Count == 1) ? Properties.Resources.Remove_1Item_Msg : string.Format(Properties.Resources.Remove_nItems_Msg, ExcludedFoldersDataGrid.SelectedItems.Count),
                Properties.Resources.Remove_Items_Title, MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (msgBoxResult == MessageBoxResult.Yes)
            {
                // Entries are removed from the settings list, not from the grid, so the enumerated
                // selection stays intact until Update rebuilds the grid.
                foreach (ExcludedFolderViewModel item in ExcludedFoldersDataGrid.SelectedItems)
                {
                    AppConfig.Settings.ExcludedFileObjects.Remove(item.ExcludedFolder);
                }
                Update();
            }
        }

        /// <summary>
        /// Refreshes this list from the current config's exclude list without
        /// resetting it - see <see cref="Reset_Click"/> for the separate action
        /// that restores the built-in exclude list.
        /// </summary>
        public void Update()
        {
            ExcludedFolderList_ViewModel.InitListView(ExcludedFoldersDataGrid);
            UpdateFoldersButtons();
        }

        private void ExcludedFoldersDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e) => UpdateFoldersButtons();

        /// <summary>
        /// Enables or disables Edit/Remove according to how many entries are
        /// selected; both need at least one. Edit also opens on a plain double
        /// click of a row via <see cref="ExcludedFoldersDataGrid_MouseDoubleClick"/>.
        /// </summary>
        private void UpdateFoldersButtons()
        {
            long selectedCount = ExcludedFoldersDataGrid.SelectedItems.Count;
            Edit.IsEnabled = selectedCount >= 1;
            Remove.IsEnabled = selectedCount >= 1;
            AddFolder.IsEnabled = true;
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult msgBoxResult = MessageBoxEx.Show(Properties.Resources.ExcludedFolders_Reset_Msg, Properties.Resources.ExcludedFolders_Reset_Title, MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (msgBoxResult == MessageBoxResult.Yes)
            {
                AppConfig.ResetExcludedFolders();
                Update();
            }
        }

        private void ExcludedFoldersDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e) => ShowEditDialog();

    }
}
