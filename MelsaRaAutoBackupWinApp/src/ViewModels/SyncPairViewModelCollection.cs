/*
 * Turns the sync pairs in AppConfig.Settings.Pairs into rows for a DataGrid, keeping only rows
 * whose FilterMatch accepts the current filter. The pair returned by
 * HomeBackupLocator.FindMyFilesPair sorts first and the rest sort by name. InitListView attaches
 * the grid and fills it. Update clears and rebuilds the rows, then stores a signature string that
 * UpdateIfChanged compares against so it can skip a rebuild. UpdateSyncPair swaps one row in
 * place, and the scan and status methods forward to each visible row.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.WinApp.Logic;

namespace MelsaRa.AutoBackup.WinApp.ViewModels
{
    public class SyncPairViewModelCollection : ObservableCollection<SyncPairViewModel>
    {
        /// <summary>
        /// The filter text is part of the signature, so a changed filter alone makes
        /// UpdateIfChanged rebuild.
        /// </summary>
        string Filter = "";

        #region Filter
        public void SetFilter(string filter)
        {
            if (Filter != filter)
            {
                Filter = filter;
                Update();
            }
        }
        #endregion
        #region InitListView
        public void InitListView(DataGrid dataGrid)
        {
            // The grid is kept so UpdateSyncPair can restore its selection; a null grid throws
            // before any state changes.
            DataGrid = dataGrid ?? throw new System.ArgumentNullException(nameof(dataGrid));
            DataGrid.DataContext = this;
            this.Clear();
            Update();
        }
        #endregion
        #region AddSyncPair
        public void AddSyncPair(SyncPairViewModel vm)
        {
            // New rows go to the top whatever their sort position; the next Update puts them back
            // in sorted order.
            Insert(0, vm);
        }
        #endregion
        #region UpdateSyncPair
        public void UpdateSyncPair(SyncPairViewModel vm)
        {
            if (vm == null)
            {
                throw new System.ArgumentNullException(nameof(vm));
            }

            foreach (SyncPairViewModel item in Items)
            {
                if (item.SyncPair.ID == vm.SyncPair.ID)
                {
                    int index = this.IndexOf(item);
                    // The selected index is read before Remove so the same position can be
                    // selected again after the swap.
                    int selectedIndex = DataGrid != null ? DataGrid.SelectedIndex : -1;
                    this.Remove(item);
                    this.Insert(index, vm);
                    if (DataGrid != null)
                    {
                        DataGrid.SelectedIndex = selectedIndex;
                    }
                    // Changing the collection while enumerating it would throw on the next
                    // iteration, so the loop must stop here.
                    break;
                }
            }
        }
        #endregion
        #region DataGrid
        private DataGrid DataGrid;
        #endregion
        #region Update
        public void Update()
        {
            this.Clear();
            AddSyncPairs();
            // The signature is read from the settings right after the rebuild, so it describes
            // what was just loaded.
            _signature = ComputeSignature();
        }
        #endregion
        #region UpdateIfChanged
        /// <summary>
        /// Rebuilds the collection only if a pair's identity or status changed since the last
        /// rebuild, so the periodic status refresh leaves the rows and their bindings intact.
        /// </summary>
        /// <returns>True if the collection was rebuilt.</returns>
        public bool UpdateIfChanged()
        {
            // An empty collection always rebuilds, even when the signature is unchanged, for
            // example when the filter matches nothing.
            if (Count > 0 && ComputeSignature() == _signature)
            {
                return false;
            }
            Update();
            return true;
        }
        #endregion
        #region ComputeSignature
        private string ComputeSignature()
        {
            // The settings list is copied before sorting so its own order is left untouched.
            var list = new System.Collections.Generic.List<SyncPair>(AppConfig.Settings.Pairs);
            list.Sort(new SyncPairComparer());
            var sb = new System.Text.StringBuilder();
            sb.Append(Filter).Append('|');
            foreach (SyncPair pair in list)
            {
                if (pair == null)
                {
                    continue;
                }
                // A single-source pair counts as one source, and a multi-source pair with a null
                // list counts as zero.
                int sourceCount = pair.IsMultiSource ? (pair.SourceFolders?.Count ?? 0) : 1;
                var s = pair.Schedule;
                // For example, Recurrence 2, Day 3 and Hour 14 give 1 + 200 + 30000 + 14 = 30215;
                // a missing or disabled schedule gives 0.
                int scheduleSig = s != null && s.Enabled
                    ? (1 + (int)s.Recurrence * 100 + s.Day * 10000 + s.Hour)
                    : 0;
                sb.Append(pair.ID).Append(':').Append(pair.Name).Append(':')
                  .Append((int)pair.SyncMode).Append(':').Append(pair.Enabled ? '1' : '0').Append(':')
                  .Append(pair.DateLastRun.Ticks).Append(':').Append((int)pair.LastRunOutcome).Append(':')
                  .Append(sourceCount).Append(':').Append(pair.Left).Append(':').Append(pair.Right).Append(':')
                  .Append(scheduleSig).Append(';');
            }
            return sb.ToString();
        }
        private string _signature = string.Empty;
        #endregion
        #region AddSyncPairs
        private void AddSyncPairs()
        {
            var sortedPairs = new System.Collections.Generic.List<SyncPair>(AppConfig.Settings.Pairs);
            sortedPairs.Sort(new SyncPairComparer());
            foreach (SyncPair pair in sortedPairs)
            {
                // Each rebuild creates new row objects, which is why UpdateIfChanged avoids
                // rebuilding when nothing changed.
                var vm = new SyncPairViewModel(pair);
                if (vm.FilterMatch(Filter))
                {
                    Add(vm);
                }
            }
        }

        /// <summary>Re-evaluates the status of every pair.</summary>
        public void RefreshAllStatus()
        {
            // Only rows that passed the filter are refreshed, and the same holds for RunScan and
            // CancelScan.
            foreach (SyncPairViewModel vm in this)
            {
                vm.RefreshStatus();
            }
        }

        /// <summary>
        /// Starts a scan for changes for every visible pair.
        /// </summary>
        public void RunScan()
        {
            foreach (SyncPairViewModel vm in this)
            {
                vm.ScanForChanges();
            }
        }

        /// <summary>
        /// Cancels an in-flight background scan for every visible pair.
        /// </summary>
        public void CancelScan()
        {
            foreach (SyncPairViewModel vm in this)
            {
                vm.CancelScan();
            }
        }


        #endregion
        private class SyncPairComparer : System.Collections.Generic.IComparer<SyncPair>
        {
            private readonly System.Guid _myFilesId;

            public SyncPairComparer()
            {
                // The pair is looked up once per comparer; Guid.Empty means no pair is moved to
                // the front.
                var myFiles = HomeBackupLocator.FindMyFilesPair();
                _myFilesId = myFiles?.ID ?? System.Guid.Empty;
            }

            public int Compare(SyncPair a, SyncPair b)
            {
                // A null pair never counts as the front pair.
                bool aIsMyFiles = a != null && _myFilesId != System.Guid.Empty && a.ID == _myFilesId;
                bool bIsMyFiles = b != null && _myFilesId != System.Guid.Empty && b.ID == _myFilesId;
                if (aIsMyFiles != bIsMyFiles)
                {
                    return aIsMyFiles ? -1 : 1;
                }
                // Names compare case-sensitively with the invariant culture, and a null name sorts
                // before any non-null name.
                return string.Compare(a?.Name, b?.Name, false, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
}
