/*
 * A bindable row model for one folder preset, raising change notifications only for its toggle
 * state and separator flag.
 */
using MelsaRa.Shared.Lib.UI.MVVM;

namespace MelsaRa.AutoBackup.WinApp.UI.Controls
{
    public class AddFolderPresetItem : ObservableObject
    {
        private bool _isOn;
        /// <summary>
        /// Starts as true; AddFolderControl sets it false for the last row.
        /// </summary>
        private bool _showSeparator = true;

        public AddFolderPresetKind Kind { get; set; }
        public string Title { get; set; } = string.Empty;
        public string Info { get; set; } = string.Empty;
        public string Recommendation { get; set; } = string.Empty;
        /// <summary>
        /// Set only for OneDrive presets, where it holds the account folder.
        /// </summary>
        public string Path { get; set; } = string.Empty;

        public bool IsOn
        {
            get => _isOn;
            set => SetProperty(ref _isOn, value);
        }

        public bool ShowSeparator
        {
            get => _showSeparator;
            set => SetProperty(ref _showSeparator, value);
        }
    }
}
