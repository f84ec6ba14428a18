using System.Windows.Media;
using MelsaRa.Shared.Lib.UI.Support.Icons;

namespace MelsaRa.AutoBackup.WinApp.ViewModels
{
    /// <summary>
    /// One physical folder of a shell library and whether its sub-folders
    /// are included.
    /// </summary>
    public class PairFolderRow
    {
        public string Path { get; set; } = "";
        public bool IncludeSubfolders { get; set; } = true;

        private ImageSource _iconPath;

        /// <summary>
        /// The icon is looked up once on first read and cached; later Path changes keep the old
        /// icon.
        /// </summary>
        public ImageSource IconPath => _iconPath ??= IconHelper.FindIconForFolder(Path ?? "", IconReader.IconSize.Small);
    }
}
