/*
 * Fills a DataGrid with restore points as a two-level tree: one root row per backup-set creation
 * time, newest first, with each set created at that time as its child. Update collects every
 * BackupSet of every job in AppConfig.RestoreJobs, optionally after AppConfig.ResetAllBackups,
 * then groups the sets, adds them and refreshes the grid. InitListView must be called first,
 * because RefreshDataGrid uses the stored DataGrid. SortDataGrid is a static helper that applies
 * sort descriptions and header arrows to any DataGrid.
 */
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using Common.Wpf.Data;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;

namespace MelsaRa.AutoBackup.WinApp.ViewModels;

public class BackupSetListViewModelCollection : ObservableCollection<BackupSetViewModel>
{
    #region Private Properties

    private string Filter = "";
    private DataGrid DataGrid;
    #endregion

    #region Init
    public void SetFilter(string filter)
    {
        if (Filter != filter)
        {
            Filter = filter;

            // Rebuilds from the restore jobs already loaded, without ResetAllBackups.
            Update(false);
        }
    }

    public void InitListView(DataGrid dataGrid)
    {
        DataGrid = dataGrid ?? throw new ArgumentNullException(nameof(dataGrid));

        // The grid's ItemsSource is set to this collection directly, and the first load also
        // reloads all backups.
        DataGrid.ItemsSource = this;

        //
        // Load the items that match the Filter [if set]
        //
        Update(true);
    }

    public void AddBackupSet(BackupSetViewModel BackupSetVM)
    {
        //
        // Insert the backupItem at the TOP of the list
        //
        Insert(0, BackupSetVM);
    }

    public void Update(bool reloadBackupItems)
    {
        List<KeyValuePair<Guid, BackupSet>> listOfBackups = new();

        Clear();

        if (reloadBackupItems == true)
        {
            // Reloads the backup data before RestoreJobs is read.
            AppConfig.ResetAllBackups();
        }

        foreach (BackupJob backup in AppConfig.RestoreJobs)
        {
            foreach (BackupSet set in backup.BackupSetList)
            {
                // Each set is paired with its job ID so the job can be found again when the row is
                // built.
                listOfBackups.Add(new KeyValuePair<Guid, BackupSet>(backup.ID, set));
            }
        }

        //
        // Load the Restore Jobs = Backup Jobs with Copies 1 or higher
        //
        AddBackupItemItems(listOfBackups);

        RefreshDataGrid();
    }

    private void AddBackupItemItems(List<KeyValuePair<Guid, BackupSet>> listOfBackups)
    {
        //
        // Sort the list by dateTime DESCENDING [so we can group our BackupItems by dateTime]
        //
        SortedDictionary<DateTime, List<KeyValuePair<Guid, BackupSet>>> sortedBackups = new();

        foreach (KeyValuePair<Guid, BackupSet> item in listOfBackups)
        {
            // Sets with the same CreationTime share one list, which becomes one root row.
            if (sortedBackups.ContainsKey(item.Value.CreationTime) == false)
            {
                sortedBackups[item.Value.CreationTime] = new List<KeyValuePair<Guid, BackupSet>>();
            }

            sortedBackups[item.Value.CreationTime].Add(item);
        }

        // SortedDictionary orders keys ascending, so Reverse yields the newest time first; e.g.
        // sets at 10:00, 10:00 and 09:00 give a 10:00 root with two children, then a 09:00 root
        // with one.
        foreach (KeyValuePair<DateTime, List<KeyValuePair<Guid, BackupSet>>> item in sortedBackups.Reverse())
        {
            DateTime creationTime = item.Key;
            List<KeyValuePair<Guid, BackupSet>> listForThisDateTime = sortedBackups[creationTime];

            //
            // This is going to create a Tree View DataGrid
            //
            BackupSetViewModel backupSetVM_Root = null;

            foreach (KeyValuePair<Guid, BackupSet> jobSet in listForThisDateTime)
            {
                // The job is null if no configured job has this ID.
                BackupJob backupJob = AppConfig.Settings.BackupJobs.Find(p => p.ID == jobSet.Key);

                BackupSetViewModel backupSetVM = new(jobSet.Value, backupJob);

                if (backupSetVM_Root == null)
                {
                    // The root is a separate view model built from the group's first set and
                    // initialised with the whole group; that first set is still added below as a
                    // child.
                    backupSetVM_Root = new BackupSetViewModel(jobSet.Value, backupJob);

                    backupSetVM_Root.InitAsRoot(listForThisDateTime);

                    Add(backupSetVM_Root);
                }

                //
                // THIS is the Line that creates the Tree Hierarchy at the Root, i.e. DateTime
                //
                backupSetVM_Root.Children.Add(backupSetVM);
            }
        }
    }
    #endregion

    #region Private Methods

    // https://learn.microsoft.com/en-us/dotnet/desktop/wpf/controls/how-to-sort-the-items-of-a-wpf-datagrid-control
    public static void SortDataGrid(DataGrid dataGrid, int[] columnIndex, ListSortDirection sortDirection = ListSortDirection.Ascending)
    {
        // Each index adds one sort level, in array order and with the same direction, using that
        // column's SortMemberPath; e.g. {2, 0} sorts by column 2 and then by column 0.
        if (dataGrid == null)
        {
            throw new ArgumentNullException(nameof(dataGrid));
        }

        if (columnIndex == null)
        {
            throw new ArgumentNullException(nameof(columnIndex));
        }

        // Any exception in these steps, such as an index outside Columns, is caught and ends the
        // call.
        try
        {
            dataGrid.Items.SortDescriptions.Clear();
            foreach (int index in columnIndex)
            {
                DataGridColumn column = dataGrid.Columns[index];
                dataGrid.Items.SortDescriptions.Add(new SortDescription(column.SortMemberPath, sortDirection));
            }

            // Clearing first removes arrows left by an earlier sort on columns that are not in
            // this call.
            foreach (DataGridColumn column in dataGrid.Columns)
            {
                //
                // Clear sort arrows on all columns
                //
                column.SortDirection = null;
            }

            foreach (int index in columnIndex)
            {
                //
                // Set sort arrow on clicked column
                //
                dataGrid.Columns[index].SortDirection = sortDirection;
            }

            // Refresh makes the items view apply the new sort descriptions.
            dataGrid.Items.Refresh();
        }
        catch
        {

        }
    }

    #endregion

    #region Additional Methods
    public void RefreshDataGrid()
    {
        CollectionViewSource.GetDefaultView(DataGrid.ItemsSource);

        // The selection is cleared before refreshing, since the rows were rebuilt.
        DataGrid.SelectedIndex = -1;
        DataGrid.Items.Refresh();
    }
    #endregion
}
