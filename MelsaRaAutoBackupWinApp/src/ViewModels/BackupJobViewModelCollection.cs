/*
 * Holds the view models of enabled backup jobs for a DataGrid and rebuilds them from AppConfig
 * whenever the filter changes or Update is called. A rebuild sorts the configured job list in
 * place, wraps each enabled job, subscribes to its PropertyChanged and keeps the jobs whose
 * SourcePath matches the filter. Scan-running and enable changes on any item are passed on to the
 * UpdateScanRunningCallback and UpdateStats callbacks. InitListView must run first, because
 * UpdateBackupJobItem uses the stored DataGrid.
 */
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.Shared.Lib.Base.Logging;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Controls;

namespace MelsaRa.AutoBackup.WinApp.ViewModels;

public class BackupJobViewModelCollection : ObservableCollection<BackupJobViewModel>
{
    #region Private Properties

    /// <summary>
    /// Empty text means no filtering, since FilterMatch accepts every job for it.
    /// </summary>
    private string Filter = "";
    private DataGrid DataGrid;

    #endregion

    #region Callbacks

    public Action UpdateScanRunningCallback { get; set; }
    public Action<bool> UpdateStats { get; set; }

    #endregion

    #region Init

    public void SetFilter(string filter)
    {
        if (Filter != filter)
        {
            Filter = filter;
            // A changed filter rebuilds the whole list.
            Update();
        }
    }

    public void InitListView(DataGrid dataGrid)
    {
        DataGrid = dataGrid ?? throw new ArgumentNullException(nameof(dataGrid));

        // The grid binds to this collection through its DataContext.
        DataGrid.DataContext = this;

        Clear();

        //
        // Load the backupItems that match the Filter [if set]
        //
        Update();
    }

    public void AddBackupJobItem(BackupJobViewModel BackupJobItemVM)
    {
        // New items go to the top, not into their sorted position.
        Insert(0, BackupJobItemVM);
    }

    public void UpdateBackupJobItem(BackupJobViewModel backupJobItemVM)
    {
        if (backupJobItemVM == null)
        {
            throw new ArgumentNullException(nameof(backupJobItemVM));
        }

        foreach (BackupJobViewModel vm in this.Items)
        {
            // Items are matched by job ID. The replacement keeps the old index, and the grid's
            // selected index is restored because Remove and Insert shift it; if no ID matches,
            // nothing changes.
            if (vm.BackupJob.ID == backupJobItemVM.BackupJob.ID)
            {
                int index = IndexOf(vm);

                int selectedIndex = DataGrid.SelectedIndex;
                Remove(vm);
                Insert(index, backupJobItemVM);
                DataGrid.SelectedIndex = selectedIndex;

                break;
            }
        }
    }

    public void Update()
    {
        Clear();

        //
        // Load the items that match the Filter [if set]
        //
        AddBackupJobItems();
    }

    #endregion

    #region Private methods

    private void AddBackupJobItems()
    {
        // Sorts AppConfig.Settings.BackupJobs itself, so the configured list keeps this order
        // afterwards.
        AppConfig.Settings.BackupJobs.Sort(new BackupJobComparer());

        // Disabled jobs never enter this collection.
        List<BackupJob> backupJobList = AppConfig.Settings.BackupJobs.FindAll(p => p.Enabled);

        foreach (BackupJob backupJob in backupJobList)
        {
            BackupJobViewModel backupJobViewModel = new(backupJob);
            // Subscribed before the filter test, for every enabled job.
            backupJobViewModel.PropertyChanged += BackupJobViewModel_PropertyChanged;

            //
            // Add only if the filter is not set or if the filter matches the job
            //
            if (backupJobViewModel.FilterMatch(Filter) == true)
            {
                Add(backupJobViewModel);
            }
        }
    }

    private void BackupJobViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "IsScanRunning")
        {
            UpdateScanRunningCallback?.Invoke();
        }
        else if (e.PropertyName == "IsEnabled")
        {
            // Any enable change asks the owner to refresh its statistics.
            UpdateStats?.Invoke(false);
        }
    }

    #endregion

    #region Scan

    public void RunScan(string folder)
    {
        Internals.Log?.Info(Properties.Resources.Log_RunScan);

        foreach (BackupJobViewModel backupJobViewModel in this)
        {
            if (backupJobViewModel.IsEnabled == true)
            {
                //
                // If folder is null (i.e. "Refresh All"), scan every enabled job
                //
                // If a specific folder was selected, then scan it only if the selected folder matches that of the folder passed in
                //
                if ((folder == null) || (backupJobViewModel.BackupJob.Source == folder))
                {
                    // A null folder scans every enabled job; otherwise only jobs whose Source is
                    // exactly equal to the folder string are scanned. Each scan is reset first and
                    // runs on its own worker, so several can run at once.
                    backupJobViewModel.ResetChangedFiles();

                    backupJobViewModel.ScanForChangedFiles();
                }
            }
        }
    }

    public void CancelScan()
    {
        Internals.Log?.Info(Properties.Resources.Log_ScanCanceledByUser);

        foreach (BackupJobViewModel jobVM in this)
        {
            // Every item gets a cancel request; items that never started a scan ignore it.
            jobVM.CancelScan();
        }
    }

    #endregion

    #region Helper Classes

    class BackupJobComparer : IComparer<BackupJob>
    {
        public int Compare(BackupJob a, BackupJob b)
        {
            // Orders by SourcePathForSorting, case-sensitive with the invariant culture; a null
            // job or path sorts before any non-null path.
            return string.Compare(a?.SourcePathForSorting, b?.SourcePathForSorting, false, CultureInfo.InvariantCulture);
        }
    }

    #endregion
}
