/*
 * Adds or edits a backup job whose source is either a file or a folder, chosen by EditType. The
 * constructors work on a clone of the given job or view model, so the caller's object stays
 * untouched until OK. Init builds the window, loads the file-group grid and re-checks the OK
 * button whenever the source or target path changes. OK writes the chosen file-group IDs into the
 * clone and passes it, with the edit type, to UpdateFuncCallback.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibUI.UIElements;
using MelsaRa.AutoBackup.WinApp.ViewModels;
using MelsaRa.Shared.Lib.Base.Logging;
using MelsaRa.Shared.Lib.UI.Support;

namespace MelsaRa.AutoBackup.WinApp.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for BackupJobDialog.xaml
    /// </summary>
    public partial class BackupJobDialog : Window
    {
        /// <summary>
        /// Decides two things: file versus folder source (IsFileSource) and the "add" versus "edit"
        /// title (IsItemAdded).
        /// </summary>
        public enum EditType
        {
            Undefined,
            AddFile,
            EditFile,
            AddFolder,
            EditFolder
        }
        private readonly EditType _EditType = EditType.Undefined;
        public System.Action<BackupJobViewModel, EditType> UpdateFuncCallback { get; set; }

        /// <summary>
        /// Stays an empty new view model when no job is passed; the second constructor may replace
        /// it with a clone.
        /// </summary>
        private readonly BackupJobViewModel BackupJobItemVM = new BackupJobViewModel();
        private readonly FileGroupViewModelCollection FileGroupListVM = new FileGroupViewModelCollection();

        public BackupJobDialog(EditType editType, BackupJob backupJobItem = null)
        {
            if (backupJobItem != null)
            {
                // Cloned so that cancelling leaves the caller's job unchanged.
                BackupJobItemVM.BackupJob = (BackupJob)backupJobItem.Clone();
            }

            _EditType = editType;
            Init();
        }

        public BackupJobDialog(EditType editType, BackupJobViewModel backupJobItemVM)
        {
            if (backupJobItemVM != null)
            {
                BackupJobItemVM = (BackupJobViewModel)backupJobItemVM.Clone();
            }

            _EditType = editType;
            Init();
        }
        private bool IsFileSource => _EditType == EditType.AddFile || _EditType == EditType.EditFile;
        private bool IsItemAdded => _EditType == EditType.AddFile || _EditType == EditType.AddFolder;
        void Init()
        {
            InitializeComponent();

            if (IsFileSource)
            {
                SynchronizeSubfolders.Visibility = Visibility.Collapsed;
            }

            LoadAllFileGroupsToDataGrid();

            // On load, focus moves to the first focusable element of the window.
            Loaded += (object sender, RoutedEventArgs e) =>
            {
                MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            };

            #region Window.Title
            this.Title = (IsItemAdded) ?
                Properties.Resources.BackupJob_Title_Add : Properties.Resources.BackupJob_Title_Edit;
            #endregion

            // Only changes to the source or target path trigger a new check; other property
            // changes leave the OK state as it is.
            BackupJobItemVM.PropertyChanged += (_, e) =>
            {
                if ((e.PropertyName == nameof(BackupJobViewModel.SourcePath)) ||
                    (e.PropertyName == nameof(BackupJobViewModel.TargetPath)))
                {
                    UpdateDialog();
                }
            };

            UpdateDialog();
        }

        private void LoadAllFileGroupsToDataGrid()
        {
            FileGroupListVM.InitListView(FileGroupDataGrid);

            // A null or empty ID list means "all files". Otherwise every group is disabled first,
            // and then only the IDs stored in the job are enabled again.
            if ((BackupJobItemVM.FileGroupIDs == null) ||
                (BackupJobItemVM.FileGroupIDs.Count == 0))
            {
                FileGroup_AllowAllFiles.IsChecked = true;
            }
            else
            {
                FileGroup_AllowOnlySelectedFiles.IsChecked = true;

                FileGroupListVM.SetEnabled(false);
                foreach (var id in BackupJobItemVM.FileGroupIDs)
                {
                    FileGroupListVM.SetEnabled(id, true);
                }
            }
        }

        private void UpdateDialog()
        {
            // OK stays disabled until the source path names an existing file or directory, as the edit type requires.
            bool enable = IsFileSource ?
                Shared.Lib.Base.FileEx.FileOps.Exists(BackupJobItemVM.SourcePath) :
                Shared.Lib.Base.FileEx.FileOps.DirectoryExists(BackupJobItemVM.SourcePath);

            OK.IsEnabled = enable;
        }

        /// <summary>
        /// The window closes first. The remaining lines still run, because Close returns to this
        /// handler.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();

            // When "only selected" is not checked, an empty list is stored.
            // LoadAllFileGroupsToDataGrid reads that as "all files" when the job is opened again.
            BackupJobItemVM.BackupJob.FileGroupIDs = (FileGroup_AllowOnlySelectedFiles.IsChecked == true) ?
                FileGroupListVM.EnabledFileGroupsIDs() : new List<System.Guid>();

            this.UpdateFuncCallback?.Invoke(BackupJobItemVM, _EditType);
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Shared.Lib.Base.Logging.Internals.Log?.Debug("Initialize BackupJobItem/process items");

            // Bindings attach to the view model only from here on.
            DataContext = BackupJobItemVM;
        }

        private void SourceItem_BrowseForFolderButton_Click(object sender, RoutedEventArgs e)
        {
            string newPath = Browse(BackupJobItemVM.SourcePath);
            if (!string.IsNullOrEmpty(newPath))
            {
                // Sets the text box rather than the view model. A null or empty browse result
                // leaves the path unchanged.
                SourcePathTextBox.Text = newPath;
            }
        }

        /// <summary>
        /// A file picker for file sources, a folder picker for folder sources.
        /// </summary>
        private string Browse(string initialPath)
        {
            return IsFileSource ?
                FileDialogs.BrowseForFile(initialPath) :
                FileDialogs.BrowseForFolder(initialPath);
        }

        private void BackupJob_FileGroup_ApplyChanged(object sender, RoutedEventArgs e)
        {
            // The grid can be edited only while "only selected files" is checked.
            FileGroupDataGrid.IsEnabled = (FileGroup_AllowOnlySelectedFiles.IsChecked == true);
        }
    }
}
