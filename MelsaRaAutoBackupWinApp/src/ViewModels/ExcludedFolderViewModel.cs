/*
 * Holds one excluded path for display; Path mirrors ExcludedFolder, and neither raises change
 * notices.
 */
using MelsaRa.Shared.Lib.UI.MVVM;

namespace MelsaRa.AutoBackup.WinApp.ViewModels
{
    public class ExcludedFolderViewModel : ObservableObject
    {
        #region Properties

        public string ExcludedFolder { get; set; } = string.Empty;
        public string Path => ExcludedFolder;

        #endregion
    }
}
