/*
 * Mirrors the configured file groups as view models bound to a DataGrid. Callers can switch groups
 * on or off by ID or all at once, then read back the IDs of those enabled. Update rebuilds the
 * list from AppConfig, and the IDs reported are taken from whatever Enabled holds on the current
 * view models.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.DataStructures;

namespace MelsaRa.AutoBackup.WinApp.ViewModels
{
    public class FileGroupViewModelCollection : ObservableCollection<FileGroupViewModel>
    {
        #region Fields
        private DataGrid FileGroupDataGrid;
        #endregion

        #region Methods and functions
        public void InitListView(DataGrid dataGrid)
        {
            FileGroupDataGrid = dataGrid ?? throw new ArgumentNullException(nameof(dataGrid));
            this.FileGroupDataGrid.ItemsSource = this as ObservableCollection<FileGroupViewModel>;
            // Update clears first, so calling InitListView again rebuilds the list rather than
            // appending to it.
            Update();
        }

        public void Update()
        {
            this.Clear();
            foreach (FileGroup fileGroup in AppConfig.Settings.FileGroupObjects)
            {
                var vm = new FileGroupViewModel(fileGroup);
                this.Add(vm);
            }
        }

        public void SetEnabled(Guid id, bool enabled)
        {
            foreach (FileGroupViewModel item in this)
            {
                // Every item with a matching ID is set, so duplicate IDs all change; an unknown ID
                // changes nothing.
                if (item.FileGroup.ID == id)
                {
                    item.Enabled = enabled;
                }
            }
        }

        public void SetEnabled(bool enabled)
        {
            foreach (FileGroupViewModel item in this)
            {
                item.Enabled = enabled;
            }
        }

        private List<FileGroup> EnabledFileGroups()
        {
            List<FileGroup> enabledFileGroups = new List<FileGroup>();

            foreach (FileGroupViewModel item in this)
            {
                if (item.Enabled)
                {
                    enabledFileGroups.Add(item.FileGroup);
                }
            }
            return enabledFileGroups;
        }

        public List<Guid> EnabledFileGroupsIDs()
        {
            List<FileGroup> fileGroups = EnabledFileGroups();
            List<Guid> fileGroupsIDs = new List<Guid>();
            // The IDs follow collection order, and an empty or fully disabled collection yields an
            // empty list.
            if (fileGroups != null)
            {
                foreach (FileGroup item in fileGroups)
                {
                    fileGroupsIDs.Add(item.ID);
                }
            }

            return fileGroupsIDs;
        }
        #endregion
    }
}
