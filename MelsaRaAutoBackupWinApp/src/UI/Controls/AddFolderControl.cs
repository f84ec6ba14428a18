/*
 * Shows a list of folder presets the user can switch on or off, and passes each toggle to
 * callbacks supplied by the host. BuildPresets fills a fixed list of three presets, followed by
 * one entry per OneDrive account found when the control is built. Update syncs each preset's IsOn
 * with the current state of BackupJobCollection. The click handler calls the matching callback and
 * then calls Update, so the switches show the collection's state and not just the click.
 */
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.Windows;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace MelsaRa.AutoBackup.WinApp.UI.Controls
{
    public partial class AddFolderControl : UserControl
    {
        /// <summary>
        /// The host sets these callbacks; a callback left null makes its preset's toggle do nothing
        /// except resync.
        /// </summary>
        public Action<bool>? AddLibraryFoldersCallback { get; set; }
        public Action<bool>? AddMediaFoldersCallback { get; set; }
        public Action<bool>? AddAllFilesCallback { get; set; }
        /// <summary>
        /// Gets the account folder path and whether it should be included.
        /// </summary>
        public Action<string, bool>? AddOneDriveFolderCallback { get; set; }

        private readonly ObservableCollection<AddFolderPresetItem> _presets = new();

        public AddFolderControl()
        {
            InitializeComponent();
            BuildPresets();
            PresetsList.ItemsSource = _presets;
        }

        private void BuildPresets()
        {
            // Clearing first lets the list be rebuilt without duplicate entries.
            _presets.Clear();

            _presets.Add(new AddFolderPresetItem
            {
                Kind = AddFolderPresetKind.Library,
                Title = Properties.Resources.AddFolderControl_AddLibraries,
                Info = Properties.Resources.AddFolderControl_AddLibraries_Info,
                Recommendation = Properties.Resources.AddFolderControl_AddLibraries_Recommendation,
            });

            _presets.Add(new AddFolderPresetItem
            {
                Kind = AddFolderPresetKind.Media,
                Title = Properties.Resources.AddFolderControl_AddMedia,
                Info = Properties.Resources.AddFolderControl_AddMedia_Info,
                Recommendation = Properties.Resources.AddFolderControl_AddMedia_Recommendation,
            });

            _presets.Add(new AddFolderPresetItem
            {
                Kind = AddFolderPresetKind.AllFiles,
                Title = Properties.Resources.AddFolderControl_AddAllFiles,
                Info = Properties.Resources.AddFolderControl_AddAllFiles_Info,
                Recommendation = Properties.Resources.AddFolderControl_AddAllFiles_Recommendation,
            });

            // OneDrive accounts are read only here, in the constructor, so accounts added later do
            // not appear until the control is rebuilt.
            foreach (var account in CloudFolderCollection.GetOneDriveAccounts())
            {
                _presets.Add(new AddFolderPresetItem
                {
                    Kind = AddFolderPresetKind.OneDrive,
                    Path = account.Path,
                    Title = account.DisplayName,
                    Info = Properties.Resources.AddFolderControl_AddOneDrive_Info,
                    Recommendation = account.Path,
                });
            }

            UpdateSeparators();
        }

        /// <summary>
        /// Every item except the last shows a separator. With three presets and two OneDrive
        /// accounts, indices 0 to 3 get true and index 4 gets false.
        /// </summary>
        private void UpdateSeparators()
        {
            for (int i = 0; i < _presets.Count; i++)
            {
                _presets[i].ShowSeparator = i < _presets.Count - 1;
            }
        }

        /// <summary>
        /// Overwrites every IsOn from the collection, so a toggle whose callback did not change the
        /// backup state reverts to what the collection reports.
        /// </summary>
        public void Update()
        {
            foreach (var preset in _presets)
            {
                switch (preset.Kind)
                {
                    case AddFolderPresetKind.Library:
                        preset.IsOn = BackupJobCollection.CheckForLibraryFolders;
                        break;
                    case AddFolderPresetKind.Media:
                        preset.IsOn = BackupJobCollection.CheckForMediaFolders;
                        break;
                    case AddFolderPresetKind.AllFiles:
                        preset.IsOn = BackupJobCollection.CheckForAllFiles;
                        break;
                    case AddFolderPresetKind.OneDrive:
                        preset.IsOn = BackupJobCollection.ContainsVisibleFolderInBackup(preset.Path, false);
                        break;
                }
            }
        }

        private void Preset_Toggle_Click(object sender, RoutedEventArgs e)
        {
            // Ignores clicks whose element is not bound to a preset item.
            if ((sender as FrameworkElement)?.DataContext is not AddFolderPresetItem preset)
            {
                return;
            }

            // The preset's current IsOn is passed on as the requested on or off state.
            bool isChecked = preset.IsOn;
            switch (preset.Kind)
            {
                case AddFolderPresetKind.Library:
                    AddLibraryFoldersCallback?.Invoke(isChecked);
                    break;
                case AddFolderPresetKind.Media:
                    AddMediaFoldersCallback?.Invoke(isChecked);
                    break;
                case AddFolderPresetKind.AllFiles:
                    // Turning on all files first turns off the library and media presets, then
                    // enables all files; turning it off leaves the other two unchanged.
                    if (isChecked)
                    {
                        AddLibraryFoldersCallback?.Invoke(false);
                        AddMediaFoldersCallback?.Invoke(false);
                        AddAllFilesCallback?.Invoke(true);
                    }
                    else
                    {
                        AddAllFilesCallback?.Invoke(false);
                    }
                    break;
                case AddFolderPresetKind.OneDrive:
                    AddOneDriveFolderCallback?.Invoke(preset.Path, isChecked);
                    break;
            }

            Update();
        }
    }
}
