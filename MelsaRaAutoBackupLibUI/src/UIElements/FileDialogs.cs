/*
 * Wraps the WPF folder and open-file dialogs and returns the chosen path or paths. ShowDialog
 * returns a nullable bool, and only true counts as a choice; false or null returns null. Both file
 * pickers take their title and filter from one factory and accept only files that exist.
 */
namespace MelsaRa.AutoBackup.LibUI.UIElements
{
    using System.IO;
    using Microsoft.Win32;
    using MelsaRa.AutoBackup.LibUI.Properties;

    /// <summary>
    /// Folder and file pickers. Each returns null when the user cancels.
    /// </summary>
    public static class FileDialogs
    {
        public static string? BrowseForFolder(string initialPath)
        {
            var dialog = new OpenFolderDialog();
            // A missing or empty path leaves the dialog at its default folder.
            if (!string.IsNullOrEmpty(initialPath) && Directory.Exists(initialPath))
            {
                dialog.InitialDirectory = initialPath;
            }

            return dialog.ShowDialog() == true ? dialog.FolderName : null;
        }

        public static string? BrowseForFile(string initialPath)
        {
            var dialog = CreateOpenFileDialog(false);
            if (!string.IsNullOrEmpty(initialPath))
            {
                // The initial path may name a file or a folder.
                string? folder = Directory.Exists(initialPath) ? initialPath : Path.GetDirectoryName(initialPath);
                if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
                {
                    dialog.InitialDirectory = folder;
                }

                // The file name is preselected only when the path names an existing file, so a
                // folder path selects nothing.
                if (File.Exists(initialPath))
                {
                    dialog.FileName = Path.GetFileName(initialPath);
                }
            }

            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        public static string[]? BrowseForFiles()
        {
            var dialog = CreateOpenFileDialog(true);
            // With multiselect on, every selected path is returned in one array.
            return dialog.ShowDialog() == true ? dialog.FileNames : null;
        }

        private static OpenFileDialog CreateOpenFileDialog(bool multiselect)
        {
            return new OpenFileDialog
            {
                Title = Resources.BrowseForFile_OpenFile_Title,
                Filter = Resources.BrowseForFile_OpenFile_Filter,
                CheckFileExists = true,
                Multiselect = multiselect,
            };
        }
    }
}
