/*
 * Binds itself as a DataGrid's ItemsSource and fills from the excluded file objects in the app
 * settings, creating one view model per entry.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using MelsaRa.AutoBackup.LibEngine.Configuration;

namespace MelsaRa.AutoBackup.WinApp.ViewModels
{
    public class ExcludedFolderViewModelCollection : ObservableCollection<ExcludedFolderViewModel>
    {
        #region Fields

        private DataGrid DataGrid;

        #endregion

        #region Methods

        public void InitListView(DataGrid dataGrid)
        {
            // A null grid throws before the field or the list is touched.
            DataGrid = dataGrid ?? throw new ArgumentNullException(nameof(dataGrid));
            this.DataGrid.ItemsSource = this as ObservableCollection<ExcludedFolderViewModel>;

            // Clearing before Init makes a repeated InitListView reload the list instead of
            // appending duplicates.
            Clear();
            Init();
        }

        private void Init()
        {
            foreach (string excludedFolder in AppConfig.Settings.ExcludedFileObjects)
            {
                var vm = new ExcludedFolderViewModel { ExcludedFolder = excludedFolder };
                this.Add(vm);
            }
        }

        #endregion
    }
}
