/*
 * Adds or edits a FileGroup. In edit mode the dialog works on a clone of the given group. In add
 * mode it creates a new Custom group with a fresh Guid. OK copies the extensions text into the
 * view model and calls UpdateFuncCallback(original, new), where the original is null when adding.
 * The OK button is enabled only while the extensions text is allowed and the name is not empty;
 * this is re-checked on typing, pasting and every text change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelsaRa.AutoBackup.LibEngine.DataStructures;
using MelsaRa.AutoBackup.WinApp.ViewModels;

namespace MelsaRa.AutoBackup.WinApp.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for FileGroupDialog.xaml
    /// </summary>
    public partial class FileGroupDialog : Window
    {
        /// <summary>
        /// The first argument is null for a new group, which lets the caller tell adding from
        /// editing.
        /// </summary>
        public Action<FileGroup, FileGroup> UpdateFuncCallback { get; set; }

        private FileGroup OriginalFileGroup;
        private FileGroup NewFileGroup;

        public FileGroupDialog(FileGroup fileGroup = null)
        {
            Init(fileGroup);
        }

        private FileGroupViewModel FileGroupVM { get; set; }
        void Init(FileGroup fileGroup)
        {
            InitializeComponent();

            if (fileGroup != null)
            {
                OriginalFileGroup = fileGroup;
                // Edits go to the clone, so closing without OK leaves the original group as it
                // was.
                NewFileGroup = fileGroup.Clone() as FileGroup;

                Title = Properties.Resources.FileGroupDialog_Title_Edit;
            }
            else
            {
                OriginalFileGroup = null;
                NewFileGroup = new FileGroup(fileType: FileGroup.ContentType.Custom,
                    Guid.NewGuid(), fileExtensions: null);

                Title = Properties.Resources.FileGroupDialog_Title_Add;
            }

            FileGroupVM = new FileGroupViewModel(NewFileGroup);

            // Pasting does not raise PreviewTextInput, so this hook re-checks the OK button after
            // Paste.
            CommandManager.AddPreviewExecutedHandler(FileExtensions, FileExtensions_OnPreviewExecuted);

            UpdateButtons();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = FileGroupVM;
            // The extensions box is filled here and read back only in OK_Click.
            FileExtensions.Text = FileGroupVM.FileExtensions;

            if (FileGroupVM.FileType == LibEngine.DataStructures.FileGroup.ContentType.Custom)
            {
                FileGroupDialog_Name_ReadOnly.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                // Name ist nicht anderbar fuer Std-Group sowie fuer Groups von Intern
                FileGroupDialog_Name_ReadOnly.Visibility = System.Windows.Visibility.Visible;
                // Only Custom groups keep an editable name.
                FileGroupDialog_Name.IsReadOnly = true;
            }
        }
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;

            FileGroupVM.FileExtensions = FileExtensions.Text;

            this.UpdateFuncCallback?.Invoke(OriginalFileGroup, NewFileGroup);

            Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void FileExtensions_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Handled = true drops typed text that is not allowed. UpdateButtons runs before the
            // text is inserted, so TextChanged checks again afterwards.
            e.Handled = !FileGroupViewModel.IsTextAllowedInFileExtensions(e.Text);
            UpdateButtons();
        }

        private void FileExtensions_OnPreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Paste)
                UpdateButtons();
        }

        private void FileExtensions_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            // Skips the check when the OK button does not exist yet, as in events raised while
            // InitializeComponent is still building the window.
            if (OK != null)
            {
                OK.IsEnabled = FileGroupViewModel.IsTextAllowedInFileExtensions(FileExtensions.Text) &&
                    (FileGroupDialog_Name.Text.Length > 0);
            }
        }

        private void FileGroupDialog_Name_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateButtons();
        }
    }
}
