/*
 * Loads the entries of one log file into view models bound to a DataGrid and, on first binding,
 * scrolls to the selected entry or the last one. Update can be called again later to reread the
 * same file; a wait cursor is shown while it runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using MelsaRa.Shared.Lib.UI.Support;
using MelsaRa.AutoBackup.LibEngine;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.Logic;
using MelsaRa.AutoBackup.LibEngine.ViewModel;

namespace MelsaRa.AutoBackup.WinApp.ViewModels
{
    public class LogEntryViewModelCollection : ObservableCollection<LogEntryViewModel>
    {
        #region Fields
        private DataGrid LogDataGrid;
        private string LogFilename = "";
        private List<LogEntry> LogEntries = new List<LogEntry>();
        #endregion

        #region Methods
        public void InitListView(DataGrid logDataGrid, string logFilename)
        {
            LogDataGrid = logDataGrid ?? throw new ArgumentNullException(nameof(logDataGrid));
            LogDataGrid.ItemsSource = this as ObservableCollection<LogEntryViewModel>;

            LogFilename = logFilename;
            Update();
            // Scrolling happens only here, not after later Update calls.
            ScrollIntoView();
        }

        public void Update()
        {
            using (var waitCursor = new WaitCursor())
            {
                LogEntries.Clear();
                Clear();

                // The reader's result replaces the field rather than being appended to it; the
                // collection is rebuilt from it in file order.
                LogEntries = LogReader.GetLogEntries(LogFilename);
                foreach (LogEntry item in LogEntries)
                {
                    var logEntryViewModel = new LogEntryViewModel(item);
                    Add(logEntryViewModel);
                }
            }
        }

        private void ScrollIntoView()
        {
            // Skipped while the grid is hidden or empty. Otherwise the selected row is kept in
            // view, and with no selection the last row is shown.
            if (LogDataGrid.IsVisible && LogDataGrid.Items.Count > 0)
            {
                if (LogDataGrid.SelectedItem != null)
                {
                    LogDataGrid.ScrollIntoView(LogDataGrid.SelectedItem);
                }
                else
                {
                    LogDataGrid.ScrollIntoView(LogDataGrid.Items[LogDataGrid.Items.Count - 1]);
                }
            }
        }
        #endregion
    }
}
