/*
 * Drives a WPF page that follows a backup, restore or sync run from start to result. Init resets
 * the per-run state and starts the elapsed clock; SetRunScope or SetRestoreScope then fill the
 * header and detail rows. UpdateStatus takes each ProgressStatus from the engine and repaints at
 * most once per 100 ms, except on a phase change. It routes each repaint to the scan, cleanup or
 * copy display. FinishRun switches the page to its result view, after which status updates are
 * ignored. The last status, the Finished flag and the live report window are shared by the
 * progress, report-link and button handlers, while pause and cancel act on WorkerEngine and
 * leaving the page is reported through CallAfterFinishedFunction and the hosting MainWindow.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.DataStructures;
using MelsaRa.AutoBackup.LibEngine.Support;
using MelsaRa.AutoBackup.LibEngine.Sync;
using MelsaRa.AutoBackup.WinApp.Logic;
using MelsaRa.AutoBackup.WinApp.UI.Dialogs;
using MelsaRa.AutoBackup.WinApp.UI.Main;
using MelsaRa.AutoBackup.WinApp.ViewModels;
using MelsaRa.Shared.Lib.Base.FileEx;
using MelsaRa.Shared.Lib.UI.Converter;
using Localization = MelsaRa.AutoBackup.WinApp.Properties.Resources;

namespace MelsaRa.AutoBackup.WinApp.UI.Controls
{
    /// <summary>
    /// Progress &amp; results page for backup, restore and sync runs.
    /// </summary>
    public partial class ProgressControl : UserControl
    {
        /// <summary>
        /// Kind of run shown. It selects the status texts, the operation icon, the shutdown label,
        /// the live report kind and which speed the hero shows when read and write rates diverge.
        /// </summary>
        public enum ViewType
        {
            Backup,
            Restore,
            Sync
        }
        /// <summary>
        /// Set only by Init, so every View-dependent text before the first Init uses the Backup
        /// default of the switch expressions.
        /// </summary>
        private ViewType View { get; set; }

        /// <summary>
        /// Engine of the running operation; paused, continued and cancelled from here.
        /// </summary>
        public Engine WorkerEngine { get; set; }

        /// <summary>
        /// Called when the finished page is left, or after a finished run with shutdown requested.
        /// </summary>
        public Action<bool, bool, bool> CallAfterFinishedFunction { get; set; }

        /// <summary>
        /// LogFile name to visualize
        /// </summary>
        public Action<string> ShowLog { get; set; }

        /// <summary>
        /// Action for beeing called if cancel request come
        /// </summary>
        public Action CancelRequest { get; set; }

        /// <summary>
        /// Pairs of the current run, replaced only when SetRunScope gets a non-empty list.
        /// BuildLiveReports matches issue groups to these by pair name to fill destination and
        /// sources.
        /// </summary>
        private IReadOnlyList<SyncPair> RunPairs = new List<SyncPair>();
        /// <summary>
        /// Run elapsed: the time before Init (from the start time handed in) plus this
        /// control's own stopwatch.
        /// </summary>
        private TimeSpan RunElapsed => ElapsedOffset + Elapsed.Elapsed;
        /// <summary>
        /// Restarted in Init and stopped in FinishRun. Its reading is also the time base of the 100
        /// ms update throttle in UpdateStatus, so the throttle is independent of wall-clock
        /// changes.
        /// </summary>
        private readonly Stopwatch Elapsed = new Stopwatch();
        /// <summary>
        /// Repaints elapsed time and compact info every second, so the clock keeps moving even when
        /// no progress status arrives, for example during a long scan or while paused.
        /// </summary>
        private readonly DispatcherTimer ClockTimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = TimeSpan.FromSeconds(1) };
        /// <summary>
        /// Bound as ItemsSource in the constructor and refilled with new row objects by
        /// BuildDetailRows on every Init; the row fields below point into these two collections.
        /// </summary>
        private readonly ObservableCollection<OperationDetailRow> DetailRows = new ObservableCollection<OperationDetailRow>();
        private readonly ObservableCollection<OperationDetailRow> ProgressRows = new ObservableCollection<OperationDetailRow>();
        /// <summary>
        /// Minimum spacing of full repaints. For example, ten statuses arriving within 100 ms of
        /// the same phase produce one repaint; the others only update LastProgressStatus.
        /// </summary>
        private static readonly TimeSpan UpdateInterval = TimeSpan.FromMilliseconds(100);

        /// <summary>
        /// Time of the last rendered update; updates closer than UpdateInterval are skipped.
        /// </summary>
        private TimeSpan LastUpdate = TimeSpan.MinValue;

        /// <summary>
        /// Issue count the skipped and errors links were last built for. It starts at -1, which no
        /// real count matches, so the first pass always builds the link.
        /// </summary>
        private int LinkedIssueCount = -1;
        /// <summary>
        /// Issue count last pushed into the live report window; RefreshLiveReport does nothing
        /// while LiveIssueCount still equals it.
        /// </summary>
        private int ReportedIssueCount = -1;
        /// <summary>
        /// Open live report window, or null when none is open; its Closed handler sets this back to
        /// null.
        /// </summary>
        private ReportDialog LiveReportWindow;
        /// <summary>
        /// Cap on issues handed to the live window per refresh; more issues mark the reports as
        /// truncated.
        /// </summary>
        private const int LiveReportMaxEntries = 200;
        /// <summary>
        /// Refresh cadence of the live report window, kept separate from progress updates so a
        /// large issue list is not regrouped every 100 ms.
        /// </summary>
        private readonly DispatcherTimer LiveReportTimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = TimeSpan.FromSeconds(2) };

        // Shell operation-page wiring.
        private MainWindow? Shell => Window.GetWindow(this) as MainWindow;
        /// <summary>
        /// Most recent status, stored even when the repaint is throttled away. Pause, cancel,
        /// report, log and FinishRun all read it rather than a status argument.
        /// </summary>
        private ProgressStatus? LastProgressStatus;
        /// <summary>
        /// Set by FinishRun and cleared by Init. While true, UpdateStatus ignores statuses and the
        /// report links point at the handed-over report files.
        /// </summary>
        private bool Finished;
        private bool IsCompact;
        /// <summary>
        /// Run start shown in the detail rows and stamped on live reports; taken from Init's
        /// argument or the current time.
        /// </summary>
        private DateTime StartedAt;
        /// <summary>
        /// Time that passed before Init, added to the stopwatch by RunElapsed so a run handed over
        /// late still shows its full duration.
        /// </summary>
        private TimeSpan ElapsedOffset;

        /// <summary>
        /// The event hookups here live for the control's lifetime, while Init resets only per-run
        /// state, so one instance can be reused for several runs.
        /// </summary>
        public ProgressControl()
        {
            InitializeComponent();
            OperationDetailsItems.ItemsSource = DetailRows;
            ProgressInfoItems.ItemsSource = ProgressRows;
            // Every layout pass ratchets the hero metric columns to their widest width so far (see
            // RatchetMetricColumns).
            HeroRunningMetricsGrid.LayoutUpdated += (s, e) => RatchetMetricColumns();
            ClockTimer.Tick += ClockTimer_Tick;
            // The timer runs only while a live report window is open; OpenRunReport starts it, and
            // closing the window or finishing the run stops it.
            LiveReportTimer.Tick += (s, e) => RefreshLiveReport();

            // Each show or hide of the page is reported to BackupStatus and to the shell, which
            // marks the operation page as active or inactive.
            IsVisibleChanged += (s, e) =>
                {
                    BackupStatus.Instance.SetProgressSurfaceVisible(this, IsVisible);
                    Shell?.SetOperationPageActive(IsVisible);
                };
            // An unloaded page reports itself invisible even if no IsVisibleChanged event precedes
            // the unload.
            Unloaded += (s, e) => BackupStatus.Instance.SetProgressSurfaceVisible(this, false);
        }

        // ------------------------------------------------------------------     
        // Init

        public void Init(ViewType runType, DateTime? startedAt = null)
        {
            View = runType;
            // Clearing Finished and LastUpdate makes the first status of the new run repaint at
            // once instead of being dropped or throttled.
            Finished = false;
            LastUpdate = TimeSpan.MinValue;
            // Core-supplied start time.
            StartedAt = startedAt ?? DateTime.Now;
            // Time that passed before this page took over the run.
            TimeSpan priorRunElapsed = DateTime.Now - StartedAt;
            // Example: a start time of 10:00:00 and a current time of 10:00:05 give an offset of 5
            // s, so the clock starts at 00:00:05. A start time in the future gives a negative
            // span, which is clamped to zero.
            ElapsedOffset = priorRunElapsed > TimeSpan.Zero ? priorRunElapsed : TimeSpan.Zero;
            Elapsed.Restart();
            Shell?.SetOperationPageActive(true);
            // Creates fresh row objects and reassigns the row fields, so SetRunScope and
            // SetRestoreScope must be called after Init or their values are lost.
            BuildDetailRows();
            // Clears the column minimums left by a previous run before the ratchet starts growing
            // them again.
            ResetMetricColumns();
            // Running layout: the progress card is visible and the detail cards keep their running
            // minimum height.
            UpdateProgressCardLayout(false);
            PauseButton.Visibility = Visibility.Visible;
            CompactPauseButton.Visibility = Visibility.Visible;
            // Shows the Pause caption; a pause state from a previous run does not carry over.
            SetPauseButtonState(false);
            // The Background button needs the MainWindow shell to return home, so it is hidden
            // when the page is hosted elsewhere.
            BackgroundButton.Visibility = Shell != null ? Visibility.Visible : Visibility.Collapsed;
            ApplyOperationIcon();
            HeroStatusText.Text = RunningStatusText;
            // Titles stay blank until SetRunScope or SetRestoreScope fills them, or, for restores,
            // until a status carries the restore target path.
            HeroTitle.Text = "";
            HeroSubtitle.Text = "";
            CompactStatus.Text = HeroStatusText.Text;
            ShutdownAfterFinished.Content = View switch
            {
                ViewType.Restore => Localization.Restore_ShutdownAfterFinished,
                ViewType.Sync => Localization.Sync_ShutdownAfterFinished,
                _ => Localization.Backup_ShutdownAfterFinished,
            };
            // Short time pattern of the current culture, for example 14:05 or 2:05 PM.
            _detailStartedAtRow.Set(StartedAt.ToString("t", CultureInfo.CurrentCulture));
            ClockTimer.Start();
        }

        /// <summary>
        /// Shows the run's pairs: a count for several pairs, otherwise the pair's icon, target,
        /// source, method, subfolder, change detection and (non-backup) disposal rows.
        /// </summary>
        public void SetRunScope(IReadOnlyList<SyncPair> pairs)
        {
            // A null or empty list leaves RunPairs, titles and detail rows unchanged.
            if (pairs == null || pairs.Count == 0)
            {
                return;
            }
            RunPairs = pairs;
            // Several pairs only get a count title, for example three pairs produce the
            // multiple-pairs template with 3. Icon, subtitle and the per-pair detail rows stay as
            // Init left them.
            if (pairs.Count > 1)
            {
                HeroTitle.Text = string.Format(CultureInfo.CurrentCulture, Localization.ProgressPage_MultiplePairs_Template, pairs.Count);
                CompactTitle.Text = HeroTitle.Text;
                return;
            }

            SyncPair pair = pairs[0];
            ApplyPairAppearance(pair);
            // A missing destination yields an empty target, which leaves the destination row empty
            // and lets the pair name become the title.
            string target = pair.Destination?.Path ?? "";
            List<PairSource> sources = pair.SourceFolders ?? new List<PairSource>();
            // Source text: one source folder gives its path; three give the source-count template
            // with 3; no source list falls back to the left path or "".
            string source = sources.Count == 1 ? sources[0].Path
                : sources.Count > 1 ? string.Format(CultureInfo.CurrentCulture, Localization.Pair_SourceCount, sources.Count)
                : pair.LeftPath?.Path ?? "";
            // Title preference is the destination path, then the pair name; when both are empty
            // the title stays as it was.
            if (!string.IsNullOrEmpty(target))
            {
                HeroTitle.Text = target;
            }
            else if (!string.IsNullOrEmpty(pair.Name))
            {
                HeroTitle.Text = pair.Name;
            }
            CompactTitle.Text = HeroTitle.Text;

            string method = SyncModeInfo.GetName(pair.SyncMode);
            // The subtitle names the source when there is one; otherwise it shows the method name
            // so the line is never blank for a single pair.
            HeroSubtitle.Text = string.IsNullOrEmpty(source) ? method : string.Format(CultureInfo.CurrentCulture, Localization.ProgressDialog_Header_Source_Template, source);
            _detailMethodRow.Set(method);
            _detailSourceRow.Set(source);
            _detailDestinationRow.Set(target);
            _detailSubfoldersRow.Set(SubfoldersText(pair));
            // Only MetadataPlusHash reports content-based detection; every other mode is shown as
            // metadata-based.
            _detailChangeDetectionRow.Set(pair.ChangeDetection == SyncPair.ChangeDetectionEnum.MetadataPlusHash
                ? Localization.ProgressPage_ChangeDetection_Content
                : Localization.ProgressPage_ChangeDetection_Metadata);
            // The disposal row is filled only for non-backup pairs. Any disposal value other than
            // versions or permanent deletion is shown as recycle bin.
            if (!pair.IsBackupMode)
            {
                _detailDisposalRow.Set(pair.DeletionDisposal switch
                {
                    SyncPair.DeletionDisposalEnum.VersionedArchive => Localization.ProgressPage_Disposal_Versions,
                    SyncPair.DeletionDisposalEnum.PermanentDelete => Localization.ProgressPage_Disposal_Permanent,
                    _ => Localization.ProgressPage_Disposal_RecycleBin,
                });
            }
        }

        /// <summary>
        /// "Include subfolders" for single-pair runs: common value across all sources; no row
        /// when they diverge or no source is set.
        /// </summary>
        private static string SubfoldersText(SyncPair pair)
        {
            bool include;
            // Multi-source pairs derive the value from their sources; null or blank sources are
            // ignored. Example: sources [true, blank, true] give true, while [true, false] give
            // "".
            if (pair.IsMultiSource)
            {
                bool first = true;
                include = false;
                foreach (PairSource source in pair.SourceFolders)
                {
                    if (source == null || string.IsNullOrWhiteSpace(source.Path))
                    {
                        continue;
                    }
                    if (first)
                    {
                        include = source.IncludeSubfolders;
                        first = false;
                    }
                    else if (source.IncludeSubfolders != include)
                    {
                        return "";
                    }
                }
                // First still set means no usable source was found, so there is no common value to
                // show.
                if (first)
                {
                    return "";
                }
            }
            else
            {
                // Single-source pairs use the pair's own flag directly.
                include = pair.IncludeSubfolders;
            }
            return include
                ? Localization.BackupControl_IncludeSubfolders_True
                : Localization.BackupControl_IncludeSubfolders_False;
        }

        public void SetRestoreScope(string source, DateTime backupTimeStamp)
        {
            _detailSourceRow.Set(source);
            // A default DateTime means no backup time is known, and the backup-from row keeps its
            // empty value.
            if (backupTimeStamp != default)
            {
                _detailBackupFromRow.Set(backupTimeStamp.ToString("g", CultureInfo.CurrentCulture));
            }
            // An empty source keeps whatever subtitle is already shown.
            if (!string.IsNullOrEmpty(source))
            {
                HeroSubtitle.Text = string.Format(CultureInfo.CurrentCulture, Localization.ProgressDialog_Header_Source_Template, source);
            }
        }

        // ------------------------------------------------------------------
        // Operation icon + detail and progress rows

        private const string IconKeyBackup = "Icon.Mode.Backup";
        /// <summary>
        /// Operation icon keys are resolved by SyncModeInfo.FindIcon, while the three Status keys
        /// are looked up by ShowResultIcon as DataTemplate resources.
        /// </summary>
        private const string IconKeySync = "Icon.Sync";
        private const string IconKeyRestore = "Icon.Restore";
        private const string IconKeyMyFiles = "Icon.MyFiles";
        private const string IconKeyResultOkay = "Status.Success";
        private const string IconKeyResultWarning = "Status.Warning";
        private const string IconKeyResultError = "Status.Error";

        /// <summary>
        /// References to single rows inside DetailRows and ProgressRows, so one value can be
        /// changed in place without rebuilding the lists.
        /// </summary>
        private OperationDetailRow _detailMethodRow, _detailSourceRow, _detailDestinationRow;
        private OperationDetailRow _detailBackupFromRow, _detailSubfoldersRow;
        private OperationDetailRow _detailChangeDetectionRow, _detailDisposalRow;
        private OperationDetailRow _detailStartedAtRow, _detailLogFileRow;
        private OperationDetailRow _progressCheckedRow, _progressScanFolderRow, _progressCleanupRow, _progressCurrentFolderRow, _progressCurrentSubfolderRow;
        private OperationDetailRow _progressReadSpeedRow, _progressWriteSpeedRow;
        private OperationDetailRow _progressUpToDateRow, _progressSkippedRow;
        private OperationDetailRow _progressCloudFilesRow, _progressCloudDataRow;
        private OperationDetailRow _progressErrorsRow, _progressContinuationRow;

        private void BuildDetailRows()
        {
            // Clearing first keeps a reused control from showing the previous run's rows next to
            // the new ones.
            DetailRows.Clear();
            ProgressRows.Clear();

            // The add order is the display order. Every row starts with an empty value and is
            // filled later by the scope, status and finish methods.
            DetailRows.Add(_detailMethodRow = new OperationDetailRow(Localization.Backup_Summary_Stat_Method, "", false));
            DetailRows.Add(_detailSourceRow = new OperationDetailRow(Localization.ProgressPage_Detail_Source, "", false));
            DetailRows.Add(_detailDestinationRow = new OperationDetailRow(Localization.ProgressPage_Detail_Destination, "", false));
            DetailRows.Add(_detailBackupFromRow = new OperationDetailRow(Localization.ProgressPage_Detail_BackupFrom, "", false));
            DetailRows.Add(_detailSubfoldersRow = new OperationDetailRow(Localization.BackupControl_IncludeSubfolders, "", false));
            DetailRows.Add(_detailChangeDetectionRow = new OperationDetailRow(Localization.ProgressPage_Detail_ChangeDetection, "", false));
            DetailRows.Add(_detailDisposalRow = new OperationDetailRow(Localization.ProgressPage_Detail_Disposal, "", false));
            DetailRows.Add(_detailStartedAtRow = new OperationDetailRow(Localization.ProgressPage_Detail_StartedAt, "", false));
            DetailRows.Add(_detailLogFileRow = new OperationDetailRow(Localization.ProgressPage_Detail_LogFile, "", false));

            // Progress rows appear in this order in the progress card. UpdateProgressCardLayout
            // looks at their IsVisible flags after the run to decide whether the card stays.
            ProgressRows.Add(_progressCheckedRow = new OperationDetailRow(Localization.ProgressPage_Progress_Checked, "", false));
            ProgressRows.Add(_progressScanFolderRow = new OperationDetailRow(Localization.ProgressPage_Progress_ScanFolder, "", false));
            ProgressRows.Add(_progressCleanupRow = new OperationDetailRow(Localization.ProgressPage_Progress_Cleanup, "", false));
            ProgressRows.Add(_progressCurrentFolderRow = new OperationDetailRow(Localization.ProgressPage_Progress_CurrentFolder, "", false));
            ProgressRows.Add(_progressCurrentSubfolderRow = new OperationDetailRow(Localization.ProgressPage_Progress_CurrentSubfolder, "", false));
            ProgressRows.Add(_progressReadSpeedRow = new OperationDetailRow(Localization.ProgressPage_Progress_ReadSpeed, "", false));
            ProgressRows.Add(_progressWriteSpeedRow = new OperationDetailRow(Localization.ProgressPage_Progress_WriteSpeed, "", false));
            ProgressRows.Add(_progressCloudFilesRow = new OperationDetailRow(Localization.ProgressPage_Progress_CloudFiles, "", false));
            ProgressRows.Add(_progressCloudDataRow = new OperationDetailRow(Localization.ProgressPage_Progress_CloudData, "", false));
            ProgressRows.Add(_progressUpToDateRow = new OperationDetailRow(Localization.ProgressPage_Progress_UpToDate, "", false));
            ProgressRows.Add(_progressSkippedRow = new OperationDetailRow(Localization.ProgressPage_Progress_Skipped, "", false));
            ProgressRows.Add(_progressErrorsRow = new OperationDetailRow(Localization.ProgressPage_Progress_Errors, "", false));
            ProgressRows.Add(_progressContinuationRow = new OperationDetailRow(Localization.ProgressPage_Progress_Continuation, "", false));
        }

        /// <summary>
        /// Hero metric columns only grow — their widths track per-run backing text, so
        /// without the ratchet the grid visibly shifts on every data update.
        /// </summary>
        private void RatchetMetricColumns()
        {
            // Only auto-sized columns are ratcheted. Example: a column at MinWidth 80 that lays
            // out at 120 gets MinWidth 120 and keeps it even when its text later shrinks.
            foreach (ColumnDefinition column in HeroRunningMetricsGrid.ColumnDefinitions)
            {
                if (column.Width.IsAuto && column.ActualWidth > column.MinWidth)
                {
                    column.MinWidth = column.ActualWidth;
                }
            }
        }

        /// <summary>
        /// Metric grids reused by a new run must start from zero, or the previous run's
        /// wider columns stick.
        /// </summary>
        private void ResetMetricColumns()
        {
            // Zero minimums let the next layout pass size the columns from the new run's text
            // before the ratchet raises them again.
            foreach (ColumnDefinition column in HeroRunningMetricsGrid.ColumnDefinitions)
            {
                column.MinWidth = 0;
            }
        }

        /// <summary>
        /// While running the progress card is shown and the detail cards keep a minimum height;
        /// after the run the card stays only if one of its rows is still visible.
        /// </summary>
        private const double DetailCardsRunningMinHeight = 300;

        private void UpdateProgressCardLayout(bool runEnded)
        {
            // Looks for at least one progress row that is still visible; the loop stops at the
            // first one.
            bool anyRowVisible = false;
            foreach (OperationDetailRow row in ProgressRows)
            {
                if (row.IsVisible)
                {
                    anyRowVisible = true;
                    break;
                }
            }
            // While running the card is always shown. After the run it stays only if some row,
            // such as errors or skipped, still has something to show.
            bool visible = !runEnded || anyRowVisible;

            ProgressInfoCard.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            // The spacer and column collapse together with the card, so the detail card takes the
            // full width when the card is gone.
            DetailCardsSpacer.Width = new GridLength(visible ? 10 : 0);
            ProgressInfoColumn.Width = visible ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
            // The minimum height applies only while running; the finished page lets the detail
            // cards shrink to their content.
            DetailCardsGrid.MinHeight = runEnded ? 0 : DetailCardsRunningMinHeight;
        }

        private void ApplyOperationIcon()
        {
            // Backup, and any other value, uses the backup icon key.
            string key = View switch
            {
                ViewType.Restore => IconKeyRestore,
                ViewType.Sync => IconKeySync,
                _ => IconKeyBackup,
            };
            ApplyIcon(SyncModeInfo.FindIcon(key));
        }

        /// <summary>
        /// Single-pair runs may have a custom icon (my-files). The my-files pair is recognized
        /// by its origin flag or, failing that, by being the current effective pair.
        /// </summary>
        private void ApplyPairAppearance(SyncPair pair)
        {
            // My-files pairs get the my-files icon; every other single pair gets the icon of its
            // sync mode.
            ApplyIcon(IsMyFilesPair(pair) ? SyncModeInfo.FindIcon(IconKeyMyFiles) : SyncModeInfo.GetIcon(pair.SyncMode));
        }

        private static bool IsMyFilesPair(SyncPair pair)
        {
            // The origin flag decides first. Without it, the pair is compared by ID with the pair
            // HomeBackupLocator reports, and a null result counts as no match.
            if (pair.Origin == SyncPair.PairOriginEnum.MyFiles)
            {
                return true;
            }
            SyncPair myFiles = HomeBackupLocator.FindMyFilesPair();
            return myFiles != null && myFiles.ID == pair.ID;
        }

        /// <summary>
        /// A null icon clears both the hero and the compact image.
        /// </summary>
        private void ApplyIcon(ImageSource? icon)
        {
            HeroIcon.Source = icon;
            CompactIcon.Source = icon;
        }

        /// <summary>
        /// Status line while copying; UpdateHeroStatus replaces it during pause, cleanup, pausing
        /// and scanning.
        /// </summary>
        private string RunningStatusText => View switch
        {
            ViewType.Restore => Localization.ProgressDialog_Header_Restore,
            ViewType.Sync => Localization.ProgressDialog_Header_Sync,
            _ => Localization.ProgressDialog_Header_Backup,
        };

        /// <summary>
        /// Precedence: cancelled, then errors, then warnings, then plain finished. Restore has no
        /// warning text, so a restore with warnings shows the plain finished text.
        /// </summary>
        private string FinishedStatusText(bool cancelled, bool error, bool warning = false) => cancelled
            ? View switch
            {
                ViewType.Restore => Localization.ProgressDialog_Header_Restore_Cancelled,
                ViewType.Sync => Localization.ProgressDialog_Header_Sync_Cancelled,
                _ => Localization.ProgressDialog_Header_Backup_Cancelled,
            }
            : error
            ? View switch
            {
                ViewType.Restore => Localization.ProgressDialog_Header_Restore_FinishedWithErrors,
                ViewType.Sync => Localization.ProgressDialog_Header_Sync_FinishedWithErrors,
                _ => Localization.ProgressDialog_Header_Backup_FinishedWithErrors,
            }
            : warning && View != ViewType.Restore
            ? (View == ViewType.Sync ? Localization.ProgressDialog_Header_Sync_FinishedWithWarnings : Localization.ProgressDialog_Header_Backup_FinishedWithWarnings)
            : View switch
            {
                ViewType.Restore => Localization.ProgressDialog_Header_Restore_Finished,
                ViewType.Sync => Localization.ProgressDialog_Header_Sync_Finished,
                _ => Localization.ProgressDialog_Header_Backup_Finished,
            };

        // ------------------------------------------------------------------
        // Progress updates

        public void UpdateStatus(ProgressStatus progressStatus)
        {
            // Null statuses are ignored and do not replace LastProgressStatus.
            if (progressStatus is null)
            {
                return;
            }
            // Statuses arriving after FinishRun are ignored, so a late update cannot overwrite the
            // result view.
            if (Finished)
            {
                return;
            }
            // Operation phase change (e.g., copy → cleanup): repaint immediately.
            bool phaseChanged = LastProgressStatus == null || LastProgressStatus.Operation != progressStatus.Operation;
            // Stored before the throttle check, so handlers that read LastProgressStatus see the
            // newest status even when this one is not painted.
            LastProgressStatus = progressStatus;

            TimeSpan now = this.Elapsed.Elapsed;
            // Example: with the last repaint at 0.90 s, a status of the same phase at 0.95 s is
            // skipped, while one at 1.00 s repaints. The MinValue sentinel lets the first status
            // pass.
            if (!phaseChanged && LastUpdate != TimeSpan.MinValue && now - LastUpdate < UpdateInterval)
            {
                return;
            }
            LastUpdate = now;
            // One view model serves both the hero metrics and the progress rows of this repaint.
            ProgressStatusVM vm = new ProgressStatusVM(progressStatus);
            // Status, bar mode, bar values, warning card and log row are updated in every phase,
            // including scanning and cleanup.
            UpdateHeroStatus(progressStatus);
            UpdateScanPhase(progressStatus);
            UpdateProgressBars(progressStatus);
            UpdateWarningCard(progressStatus);
            UpdateLogRow(progressStatus);
            // During scan or cleanup the update ends here. Metrics, throughput and the copy rows
            // keep their last values, and the ClockTimer keeps the elapsed time moving.
            if (IsScanning(progressStatus) || IsCleaningUp(progressStatus))
            {
                return;
            }
            // Copy phase: the scan and cleanup rows are hidden, because their values only mean
            // something in those phases.
            _progressCheckedRow.IsVisible = false;
            _progressScanFolderRow.IsVisible = false;
            _progressCleanupRow.IsVisible = false;
            UpdateHeroMetrics(progressStatus, vm);
            UpdateThroughput(progressStatus.TimeLog);
            UpdateProgressRows(progressStatus, vm);

            // Immediate repaint of the clock and compact line, instead of waiting up to a second
            // for the ClockTimer.
            RenderElapsedTime();
            UpdateCompactInfo();
        }

        /// <summary>
        /// Compact band info: elapsed time and speed (no speed during cleanup).
        /// </summary>
        private void UpdateCompactInfo()
        {
            // The "-" placeholder means no value yet, so it becomes empty rather than appearing in
            // the compact line.
            string elapsed = HeroMetricElapsed.Text == "-" ? "" : HeroMetricElapsed.Text;
            // The && binds before the ||, so the speed is blanked during cleanup or whenever the
            // hero speed shows "-".
            string speed = LastProgressStatus != null && IsCleaningUp(LastProgressStatus) || HeroMetricSpeed.Text == "-" ? "" : HeroMetricSpeed.Text;
            // Both parts present, for example "00:01:23" and "12 MB/s", are joined by the subtitle
            // template; otherwise whichever one is non-empty is shown, or nothing.
            CompactInfo.Text = elapsed.Length > 0 && speed.Length > 0
                ? string.Format(CultureInfo.CurrentCulture, Localization.ProgressPage_Subtitle_Template, elapsed, speed)
                : elapsed + speed;
        }

        /// <summary>
        /// Scan phase = scanner running and no file total known yet (total=0 only means "unknown").
        /// </summary>
        private static bool IsScanning(ProgressStatus progressStatus) =>
            progressStatus.IsScanRunning && !(progressStatus.TotalFiles.Count > 0);

        /// <summary>
        /// Post-copy-loop window: pruner deleting obsolete versions/space-reclaim backups.
        /// </summary>
        private static bool IsCleaningUp(ProgressStatus progressStatus) => progressStatus.IsCleanupRunning;

        /// <summary>
        /// True during cleanup once the pruner reports a step total; otherwise the bar stays
        /// indeterminate.
        /// </summary>
        private static bool CleanupHasPercent(ProgressStatus progressStatus) =>
            IsCleaningUp(progressStatus) && progressStatus.CleanupTotal > 0;

        /// <summary>
        /// Status line: paused, cleaning up, pausing, scanning or the running text.
        /// </summary>
        private void UpdateHeroStatus(ProgressStatus progressStatus)
        {
            // Precedence: paused, then cleaning up, then pausing (requested but not yet reached),
            // then scanning, then the running text. A null engine counts as no pause request.
            string status = progressStatus.IsPaused
                ? Localization.Progress_Paused
                : IsCleaningUp(progressStatus)
                ? Localization.Progress_CleaningUp
                : (WorkerEngine?.IsPauseRequested ?? false)
                ? Localization.Progress_Pausing
                : IsScanning(progressStatus)
                ? Localization.ProgressDialog_Scanning
                : RunningStatusText;
            HeroStatusText.Text = status;
            CompactStatus.Text = status;
            // The continuation row is refreshed in every phase, so it appears as soon as carried
            // bytes are reported.
            UpdateContinuationNote(progressStatus);

            // Restore fallback: when no scope set a title, the first status with a restore target
            // path supplies title, compact title and destination row. A title that is already set
            // is never replaced.
            if (View == ViewType.Restore && string.IsNullOrEmpty(HeroTitle.Text) && !string.IsNullOrEmpty(progressStatus.RestoreTargetPath))
            {
                HeroTitle.Text = progressStatus.RestoreTargetPath;
                CompactTitle.Text = HeroTitle.Text;
                _detailDestinationRow.Set(progressStatus.RestoreTargetPath);
            }
        }

        /// <summary>
        /// Reported when an interrupted run is continued: core carried bytes forward instead
        /// of discarding them.
        /// </summary>
        private void UpdateContinuationNote(ProgressStatus progressStatus) =>
            _progressContinuationRow.Set(
                progressStatus.CarriedBytes <= 0
                    ? null
                    : string.Format(CultureInfo.CurrentCulture, ContinuationNoteTemplate,
                        ((ulong)progressStatus.CarriedBytes).ConvertBytes(2, false)));

        /// <summary>
        /// The same carried-bytes note is worded per kind of run; Backup and any other value use
        /// the backed-up text.
        /// </summary>
        private string ContinuationNoteTemplate => View switch
        {
            ViewType.Restore => Localization.Progress_Continuation_Restored,
            ViewType.Sync => Localization.Progress_Continuation_Synced,
            _ => Localization.Progress_Continuation_BackedUp,
        };

        /// <summary>
        /// Scan phase shows an indeterminate bar with the checked count and folder.
        /// Cleanup phase = pruner running (determinate when a step total is known).
        /// </summary>
        private void UpdateScanPhase(ProgressStatus progressStatus)
        {
            // Scan and cleanup are checked separately, because cleanup can be determinate while a
            // scan never is.
            bool scanning = IsScanning(progressStatus);
            bool cleaningUp = IsCleaningUp(progressStatus);
            // The bar is indeterminate while scanning, and during cleanup until the pruner reports
            // a step total.
            bool indeterminate = scanning || (cleaningUp && !CleanupHasPercent(progressStatus));
            ProgressBarGlobal.IsIndeterminate = indeterminate;
            CompactBar.IsIndeterminate = indeterminate;
            HeroPercentPanel.Visibility = indeterminate ? Visibility.Collapsed : Visibility.Visible;
            // In scan and cleanup the scan line replaces the running metrics grid; in copy phase
            // the reverse.
            HeroScanLine.Visibility = scanning || cleaningUp ? Visibility.Visible : Visibility.Collapsed;
            HeroRunningMetricsGrid.Visibility = scanning || cleaningUp ? Visibility.Collapsed : Visibility.Visible;
            // Cleanup takes precedence over scanning and returns before the scan texts are
            // written.
            if (cleaningUp)
            {
                UpdateCleanupPhase(progressStatus);
                return;
            }
            // Copy phase: the bars and metrics are left to UpdateProgressBars and the later steps
            // of UpdateStatus.
            if (!scanning)
            {
                return;
            }
            // Checked-entries text, for example the checked template with 12,345 entries; the
            // folder is appended with the subtitle template when known.
            string checkedText = string.Format(CultureInfo.CurrentCulture, Localization.ProgressPage_Scan_Checked_Template, progressStatus.ScannedEntries.PrettyNumberConverter());
            string folder = progressStatus.ScanningFolder ?? "";
            HeroScanLine.Text = folder.Length > 0
                ? string.Format(CultureInfo.CurrentCulture, Localization.ProgressPage_Subtitle_Template, checkedText, folder)
                : checkedText;
            // The tooltip carries the full folder path, since the scan line may cut it off.
            HeroScanLine.ToolTip = folder.Length > 0 ? folder : null;
            _progressCheckedRow.Set(progressStatus.ScannedEntries.PrettyNumberConverter());
            _progressScanFolderRow.Set(folder);
            // The compact band has no percent while scanning, so it shows the checked count
            // instead and clears its info line.
            CompactPercent.Text = checkedText;
            CompactInfo.Text = "";
        }

        /// <summary>
        /// Running cleanup display: step text plus folder in the scan line and progress rows;
        /// the compact percent shows the step while there is no percentage.
        /// </summary>
        private void UpdateCleanupPhase(ProgressStatus progressStatus)
        {
            string step = CleanupStepText(progressStatus);
            string folder = progressStatus.CleanupFolder ?? "";
            HeroScanLine.Text = folder.Length > 0
                ? string.Format(CultureInfo.CurrentCulture, Localization.ProgressPage_Subtitle_Template, step, folder)
                : step;
            HeroScanLine.ToolTip = folder.Length > 0 ? folder : null;
            // The copy-only rows are hidden during cleanup. The cleanup step and its folder reuse
            // the cleanup and scan-folder rows.
            _progressCheckedRow.IsVisible = false;
            _progressCleanupRow.Set(step);
            _progressScanFolderRow.Set(folder);
            _progressCurrentFolderRow.IsVisible = false;
            _progressCurrentSubfolderRow.IsVisible = false;
            _progressReadSpeedRow.IsVisible = false;
            _progressWriteSpeedRow.IsVisible = false;
            // Without a step total the compact percent shows the step text. With one,
            // UpdateProgressBars writes the numeric percent there.
            if (!CleanupHasPercent(progressStatus))
            {
                CompactPercent.Text = step;
            }
            CompactInfo.Text = "";
        }

        private static string CleanupStepText(ProgressStatus progressStatus)
        {
            // Negative counters are clamped to 0 before formatting.
            long done = Math.Max(0, progressStatus.CleanupDone);
            long total = Math.Max(0, progressStatus.CleanupTotal);
            // Versions stage shows removed items as done of total; Space stage shows freed bytes
            // of the target size; any other stage shows done as a checked count.
            return progressStatus.CleanupStage switch
            {
                VersionPruner.PruneStage.Versions => string.Format(CultureInfo.CurrentCulture, Localization.ProgressPage_Cleanup_Removed_Template, done.PrettyNumberConverter(), total.PrettyNumberConverter()),
                VersionPruner.PruneStage.Space => string.Format(CultureInfo.CurrentCulture, Localization.ProgressPage_Cleanup_Freed_Template, ((ulong)done).ConvertBytes(2, false), ((ulong)total).ConvertBytes(2, true)),
                _ => string.Format(CultureInfo.CurrentCulture, Localization.ProgressPage_Scan_Checked_Template, done.PrettyNumberConverter()),
            };
        }

        /// <summary>
        /// Big bar = whole transferred share of the selection; small bar = current file; both
        /// show bare integer percents ("49%").
        /// </summary>
        private void UpdateProgressBars(ProgressStatus progressStatus)
        {
            // During the scan the bars are indeterminate and their values are left unchanged.
            if (IsScanning(progressStatus))
            {
                return;
            }
            if (IsCleaningUp(progressStatus))
            {
                // The per-file bar has no meaning during cleanup; Hidden keeps its layout space so
                // the card does not jump.
                ProgressBarLocalContent.Visibility = Visibility.Hidden;
                if (!CleanupHasPercent(progressStatus))
                {
                    return;
                }
                // The cleanup percent is clamped to 0 to 100. Example: 3 of 8 steps give 37.5,
                // shown as "37%" because the cast truncates.
                double cleanupPercent = Math.Max(0, Math.Min(100, progressStatus.CleanupDone * 100.0 / progressStatus.CleanupTotal));
                ProgressBarGlobal.Value = cleanupPercent;
                CompactBar.Value = cleanupPercent;
                string cleanupText = string.Format(CultureInfo.CurrentCulture, Localization.ProgressPage_Percent_Template, (int)cleanupPercent);
                HeroPercentText.Text = cleanupText;
                CompactPercent.Text = cleanupText;
                return;
            }
            // An unknown total size leaves the global bar and percent texts at their previous
            // values.
            if (progressStatus.TotalFiles.Length > 0)
            {
                // Example: 490 of 1,000 bytes give 49.0, shown as "49%". Overshooting counters are
                // clamped to 100.
                double globalPercent = (progressStatus.ProgressBytes * 100.0) / progressStatus.TotalFiles.Length;
                globalPercent = Math.Max(0, Math.Min(100, globalPercent));
                ProgressBarGlobal.Value = globalPercent;
                CompactBar.Value = globalPercent;
                string globalText = string.Format(CultureInfo.CurrentCulture, Localization.ProgressPage_Percent_Template, (int)globalPercent);
                HeroPercentText.Text = globalText;
                CompactPercent.Text = globalText;
            }
            // The per-file bar appears only once some bytes of a non-empty file are copied;
            // otherwise it is hidden but keeps its space.
            if (progressStatus.SourceFileLength > 0 && progressStatus.BytesCopiedOfCurrentFile > 0)
            {
                double localPercent = (progressStatus.BytesCopiedOfCurrentFile * 100.0) / progressStatus.SourceFileLength;
                localPercent = Math.Max(0, Math.Min(100, localPercent));
                ProgressBarLocalContent.Visibility = Visibility.Visible;
                ProgressBarLocal.Value = localPercent;
                ProgressBarLocalText.Text = string.Format(CultureInfo.CurrentCulture, Localization.ProgressPage_Percent_Template, (int)localPercent);
            }
            else
            {
                ProgressBarLocalContent.Visibility = Visibility.Hidden;
            }
        }

        private void UpdateHeroMetrics(ProgressStatus progressStatus, ProgressStatusVM vm)
        {
            // The transferred size shows "-" until a total size is known; progress below zero is
            // clamped before the unsigned cast.
            HeroMetricTransferred.Text = progressStatus.TotalFiles.Length > 0
                ? string.Format(CultureInfo.CurrentCulture, Localization.ProgressPage_ValueOfValue_Template,
                    ((ulong)Math.Max(0, progressStatus.ProgressBytes)).ConvertBytes(2, false),
                    ((ulong)progressStatus.TotalFiles.Length).ConvertBytes(2, true))
                : "-";
            // The file count line stays empty while the total file count is unknown.
            HeroMetricTransferredCount.Text = progressStatus.TotalFiles.Count > 0
                ? string.Format(CultureInfo.CurrentCulture, Localization.ProgressPage_Metric_TransferredFiles_Template,
                    progressStatus.ProgressFiles.PrettyNumberConverter(),
                    progressStatus.TotalFiles.Count.PrettyNumberConverter())
                : "";
            // An empty current file name is shown as "-".
            string currentFile = vm.SourceFileNameAndLength;
            HeroMetricCurrentFile.Text = string.IsNullOrEmpty(currentFile) ? "-" : currentFile;
        }

        /// <summary>
        /// Throughput: when read and write rates diverge by more than 5 % both are named in
        /// their rows and the hero shows read for restore, write otherwise; else the larger one.
        /// </summary>
        private void UpdateThroughput(TimeLog? timeLog)
        {
            // A missing time log yields -1 for both rates, which counts as no rate.
            long read = timeLog?.ReadSpeedInBytesPerSecond ?? -1;
            long write = timeLog?.WriteSpeedInBytesPerSecond ?? -1;
            bool hasRead = read > 0, hasWrite = write > 0;
            // Divergence means the difference exceeds 5 % of the larger rate. Example: read 100
            // and write 90 give 10 × 20 = 200 > 100, so they diverge; read 100 and write 96 give
            // 80, so they do not.
            bool diverge = hasRead && hasWrite && Math.Abs(read - write) * 20 > Math.Max(read, write);
            long largest = Math.Max(hasRead ? read : 0, hasWrite ? write : 0);
            // When the rates diverge, restore shows the read rate and the other views show the
            // write rate; otherwise the larger positive rate is shown.
            long displayed = diverge ? (View == ViewType.Restore ? read : write) : largest;
            HeroMetricSpeed.Text = displayed > 0 ? SpeedText(displayed) : "-";
            // The separate read and write rows get values only when the rates diverge; otherwise
            // they are set to empty.
            _progressReadSpeedRow.Set(diverge ? SpeedText(read) : "");
            _progressWriteSpeedRow.Set(diverge ? SpeedText(write) : "");
        }

        private void UpdateProgressRows(ProgressStatus progressStatus, ProgressStatusVM vm)
        {
            // Current folder and subfolder come from the view model's split of the source path.
            _progressCurrentFolderRow.Set(vm.SourcePathWithoutFilename);
            _progressCurrentSubfolderRow.Set(vm.SourceSubfolderName);
            UpdateCloudRows(progressStatus);

            UpdateUpToDateRow(progressStatus);

            _progressSkippedRow.Set(SkippedSummary(progressStatus));

            _progressErrorsRow.Set(ErrorSummary(progressStatus));
            // Runs after the skipped and errors rows are set, because SetIssueLink checks those
            // rows' IsVisible.
            UpdateIssuesLink(progressStatus);
        }

        private static string ErrorSummary(ProgressStatus progressStatus)
        {
            // Without failed files the row is empty, even if the issue log holds reasons.
            long failed = progressStatus.Files[FileObject.CopyResult.Error].Count;
            if (failed <= 0)
            {
                return "";
            }
            var parts = new List<string>();
            foreach (RunIssueReason reason in progressStatus.Errors.ReasonsByCount())
            {
                // Items skipped as being on another volume are not failures and are left out of the
                // error counts.
                if (reason == RunIssueReason.SourceVolumeMismatch)
                {
                    continue; // Not a failure
                }
                // Each remaining reason contributes its own template filled with its count. The
                // parts are joined with the same separator resource as the skipped summary.
                parts.Add(string.Format(CultureInfo.CurrentCulture, ErrorReasonTemplate(reason),
                    ((long)progressStatus.Errors.CountOf(reason)).PrettyNumberConverter()));
            }
            // Counts per reason; the plain failed count when no reason applies.
            return parts.Count > 0
                ? String.Join(Localization.ProgressDialog_Backup_AlreadyExistingOrMissingFiles_Template, parts)
                : failed.PrettyNumberConverter();
        }

        private void UpdateUpToDateRow(ProgressStatus progressStatus)
        {
            // Files whose copy result says they already exist are reported as up to date, with
            // count and total size.
            FileStats upToDate = progressStatus.Files[FileObject.CopyResult.FileAlreadyExists];
            _progressUpToDateRow.Set(upToDate.Count > 0
                ? String.Format(CultureInfo.CurrentCulture, Localization.ProgressPage_Progress_UpToDate_Template,
                    upToDate.Count.PrettyNumberConverter(), ((ulong)Math.Max(0, upToDate.Length)).ConvertBytes(2, true))
                : "");
        }

        /// <summary>
        /// Cloud-download rows: the row pair shows only when online-only (Files On Demand)
        /// files were fetched this run.
        /// </summary>
        private void UpdateCloudRows(ProgressStatus progressStatus)
        {
            // Both cloud rows are set to empty when the run fetched no online-only files.
            if (!progressStatus.HasCloudDownloads)
            {
                _progressCloudFilesRow.Set("");
                _progressCloudDataRow.Set("");
                return;
            }
            // The files row shows downloaded of total file count; the data row shows downloaded of
            // total bytes, clamped at zero.
            _progressCloudFilesRow.Set(String.Format(CultureInfo.CurrentCulture, Localization.ProgressPage_ValueOfValue_Template,
                ((long)progressStatus.CloudFilesDownloaded).PrettyNumberConverter(),
                ((long)progressStatus.CloudFilesTotal).PrettyNumberConverter()));
            _progressCloudDataRow.Set(String.Format(CultureInfo.CurrentCulture, Localization.ProgressPage_ValueOfValue_Template,
                ((ulong)Math.Max(0, progressStatus.CloudBytesDownloaded)).ConvertBytes(2, false),
                ((ulong)Math.Max(0, progressStatus.CloudBytesTotal)).ConvertBytes(2, true)));
        }

        private void RenderElapsedTime()
        {
            // hh:mm:ss of the run time. Example: 3,725 s show as 01:02:05.
            string text = RunElapsed.ToString("hh\\:mm\\:ss", CultureInfo.CurrentCulture);
            // After FinishRun the clock shows the total duration text instead of the live reading.
            HeroMetricElapsed.Text = Finished ? TotalDurationText : text;
        }

        private void ClockTimer_Tick(object sender, EventArgs e)
        {
            // Timer ticks repaint only the clock and the compact line; the other displays wait for
            // the next status.
            RenderElapsedTime();
            UpdateCompactInfo();
        }

        private static string SpeedText(long bytesPerSecond)
        {
            // Zero or negative rates give an empty text.
            if (bytesPerSecond <= 0)
            {
                return "";
            }
            // Whole units are used for speeds, for example "12 MB/s" rather than two decimals.
            return string.Format(CultureInfo.CurrentCulture, Localization.ProgressPage_Speed_Template, ((ulong)bytesPerSecond).ConvertBytes(0, true));
        }

        // ------------------------------------------------------------------
        // Warning card, log row and report links
        // ------------------------------------------------------------------

        private void UpdateWarningCard(ProgressStatus progressStatus)
        {
            // Only the missing-drive status shows the card; any other status hides it again, so
            // the card goes away when the drive returns.
            bool driveMissing = progressStatus.OperationStatus == ProgressStatus.OperationStatusType.MissingDrive;
            if (driveMissing)
            {
                WarningCardTitle.Text = Localization.ProgressPage_Warning_MissingDrive_Title;
                WarningCardText.Text = Localization.ProgressPage_Warning_MissingDrive_Text;
            }
            WarningCard.Visibility = driveMissing ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Log file name last checked for existence. Null forces the next UpdateLogRow to check
        /// again, which FinishRun relies on.
        /// </summary>
        private string _checkedLogFilename;

        /// <summary>
        /// Log row follows the core log file as it appears (logging starts after init);
        /// checked once per file, link shows only when the file exists.
        /// </summary>
        private void UpdateLogRow(ProgressStatus progressStatus)
        {
            // With application logging off, the log row and its button are left as they are.
            if (!AppConfig.Settings.AppLogEnabled)
            {
                return; // logging off — no file, no row
            }
            string log = progressStatus.LogFilename ?? "";
            // The same name, ignoring case, skips the file system check. A changed name, including
            // a change to empty, is checked once.
            if (string.Equals(log, _checkedLogFilename, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            _checkedLogFilename = log;
            // An empty name or a missing file clears the row and hides the Log button.
            bool exists = log.Length > 0 && FileOps.Exists(log);
            // The row shows only the file name; the full path stays in LastProgressStatus for
            // ShowLogButton_Click.
            _detailLogFileRow.Set(exists ? System.IO.Path.GetFileName(log) : "");
            ShowLogButton.Visibility = exists ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Skipped and errors rows link to the report: the live report while running (when
        /// issues exist), the handed-over report files once finished.
        /// </summary>
        private void UpdateIssuesLink(ProgressStatus progressStatus)
        {
            // Live issue total, 0 when the status carries no issue log.
            int issueCount = progressStatus.LiveIssues?.TotalCount ?? 0;
            // While running, a link needs at least one live issue. After finishing, it needs
            // handed-over report files, which are read from LastProgressStatus.
            bool openable = Finished ? (LastProgressStatus?.ReportFiles?.Count ?? 0) > 0 : issueCount > 0;
            SetIssueLink(_progressSkippedRow, openable, issueCount);
            SetIssueLink(_progressErrorsRow, openable, issueCount);
            // Recorded after both rows, so SetIssueLink compares against the count of the previous
            // pass.
            LinkedIssueCount = issueCount;
        }

        private void SetIssueLink(OperationDetailRow row, bool openable, int count)
        {
            // An unopenable state or a hidden row removes any existing link instead of leaving a
            // stale one.
            if (!openable || !row.IsVisible)
            {
                if (row.HasLink)
                {
                    row.SetLink(null, null);
                }
                return;
            }
            // While running with an unchanged count, the existing link is kept and not rebuilt on
            // every repaint. A finished run always re-sets it, so the tooltip switches to the
            // finished text.
            if (row.HasLink && !Finished && count == LinkedIssueCount)
            {
                return;
            }
            // The live tooltip names the current issue count. Both rows open the same report
            // through OpenRunReport.
            row.SetLink(OpenRunReport, Finished
                ? Localization.Report_OpenTooltip
                : string.Format(CultureInfo.CurrentCulture, Localization.ProgressPage_Error_ShowReportLive, ((long)count).PrettyNumberConverter()));
        }

        private void DetailRowLink_Click(object sender, RoutedEventArgs e)
        {
            // The clicked link element carries its OperationDetailRow as DataContext; that row's
            // stored action runs, if any.
            if (sender is FrameworkContentElement element && element.DataContext is OperationDetailRow row)
            {
                row.LinkAction?.Invoke();
            }
        }

        /// <summary>
        /// Finished runs show the handed-over files; a running one shows the live report
        /// window, refreshed on an own timer (not the 100-ms progress cadence).
        /// </summary>
        private void OpenRunReport()
        {
            // An open live window is brought to the front rather than opened a second time, even
            // after the run finished, since it then holds the handed-over reports.
            if (LiveReportWindow != null)
            {
                LiveReportWindow.Activate();
                return;
            }
            // A finished run without a live window opens the report files handed over with the
            // last status.
            if (Finished)
            {
                ReportDialog.TryShow(Window.GetWindow(this), LastProgressStatus?.ReportFiles);
                return;
            }
            List<MelsaRa.AutoBackup.LibEngine.Sync.RunReport> reports = BuildLiveReports();
            // Nothing to show yet: no window opens and the timer stays off.
            if (reports.Count == 0)
            {
                return;
            }
            // A null result leaves no window reference and no timer running.
            LiveReportWindow = ReportDialog.ShowLive(Window.GetWindow(this), reports);
            if (LiveReportWindow == null)
            {
                return;
            }
            // Records the count just rendered, so the first timer tick does not rebuild unchanged
            // contents.
            ReportedIssueCount = LiveIssueCount;
            // Closing the window clears the reference and stops the timer, so a later click opens
            // a new window.
            LiveReportWindow.Closed += (s, e) => { LiveReportWindow = null; LiveReportTimer.Stop(); };
            LiveReportTimer.Start();
        }

        /// <summary>
        /// Total issue count of the last status, 0 when there is no status or issue log.
        /// </summary>
        private int LiveIssueCount => LastProgressStatus?.LiveIssues?.TotalCount ?? 0;

        /// <summary>
        /// Pulls issues added since the window last rendered into it; skips stable passes.
        /// </summary>
        private void RefreshLiveReport()
        {
            // A timer tick with no window stops the timer.
            if (LiveReportWindow == null)
            {
                LiveReportTimer.Stop();
                return;
            }
            int count = LiveIssueCount;
            // An unchanged count means nothing new to show, so the grouping work is skipped.
            if (count == ReportedIssueCount)
            {
                return;
            }
            ReportedIssueCount = count;
            LiveReportWindow.Update(BuildLiveReports());
        }

        /// <summary>
        /// Swaps the live window's contents for the finished run's handed-over reports.
        /// </summary>
        private void HandOverFinishedReport()
        {
            // Only an open live window is updated; otherwise the finished links open the report
            // files on demand.
            if (LiveReportWindow == null)
            {
                return;
            }
            // No report files keeps the live contents in the window.
            if (LastProgressStatus.ReportFiles.Count == 0)
            {
                return;
            }
            // An empty load result also keeps the live contents rather than blanking the window.
            List<MelsaRa.AutoBackup.LibEngine.Sync.RunReport> reports = ReportDialog.Load(LastProgressStatus.ReportFiles);
            if (reports.Count > 0)
            {
                LiveReportWindow.Update(reports);
            }
        }

        /// <summary>
        /// Current issues as live run reports (one per module in the run); empty when nothing
        /// was logged yet. Works on a snapshot copy of the issue log.
        /// </summary>
        private List<MelsaRa.AutoBackup.LibEngine.Sync.RunReport> BuildLiveReports()
        {
            // Every early return gives an empty list; callers treat an empty list as nothing to
            // show.
            var reports = new List<MelsaRa.AutoBackup.LibEngine.Sync.RunReport>();
            RunIssueLog log = LastProgressStatus?.LiveIssues;
            if (log == null)
            {
                return reports;
            }
            // Snapshot is taken once, so the count, cap and grouping all work on the same set of
            // issues.
            IReadOnlyList<RunIssue> issues = log.Snapshot();
            if (issues.Count == 0)
            {
                return reports;
            }
            // The live window shows at most LiveReportMaxEntries entries.
            bool fileCapped = issues.Count > LiveReportMaxEntries;
            // Example: 250 issues keep the first 200, and every report is marked truncated. The
            // log's own truncation flag also marks them.
            if (fileCapped)
            {
                issues = issues.Take(LiveReportMaxEntries).ToList();
            }
            // One report per module in the run, like the finished run-log.
            MelsaRa.AutoBackup.LibEngine.Sync.RunReportKind kind = View switch
            {
                ViewType.Restore => MelsaRa.AutoBackup.LibEngine.Sync.RunReportKind.Restore,
                ViewType.Sync => MelsaRa.AutoBackup.LibEngine.Sync.RunReportKind.Sync,
                _ => MelsaRa.AutoBackup.LibEngine.Sync.RunReportKind.Backup,
            };
            // Issues are grouped by pair name, with a null name forming the "" group.
            List<IGrouping<string, RunIssue>> groups = issues.GroupBy(i => i.PairName ?? "").ToList();
            foreach (IGrouping<string, RunIssue> group in groups)
            {
                // Pair names are matched ordinally. With no match, the destination falls back to
                // the status's backup target path and no sources are listed.
                SyncPair pair = RunPairs.FirstOrDefault(p => string.Equals(p?.Name, group.Key, System.StringComparison.Ordinal));
                var report = new MelsaRa.AutoBackup.LibEngine.Sync.RunReport
                {
                    IsLive = true,
                    Kind = kind,
                    PairName = group.Key,
                    Destination = pair?.Destination?.Path ?? LastProgressStatus?.BackupTargetPath ?? "",
                    Started = StartedAt,
                    IsTruncated = fileCapped || log.IsTruncated,
                };
                if (pair != null)
                {
                    // Source paths are added once each; empty paths are left out.
                    foreach (PairSource source in pair.SourceFolders ?? new List<PairSource>())
                    {
                        if (!string.IsNullOrEmpty(source?.Path) && !report.Sources.Contains(source.Path))
                        {
                            report.Sources.Add(source.Path);
                        }
                    }
                }
                foreach (RunIssue issue in group)
                {
                    report.AddIssue(issue);
                }
                // Single-module runs keep the log's total issue count; several modules fall
                // back to the kept entries.
                report.IssueCount = groups.Count == 1 ? Math.Max(log.TotalCount, report.Entries.Count) : report.Entries.Count;
                // Each group yields one report, in the order the groups first appear in the
                // snapshot.
                reports.Add(report);
            }
            return reports;
        }

        /// <summary>
        /// Runs that found files but took under a second show 00:00:01 rather than 00:00:00; runs
        /// without files show the real reading.
        /// </summary>
        private string TotalDurationText =>
            (LastProgressStatus != null && LastProgressStatus.TotalFiles.Count > 0 && RunElapsed < TimeSpan.FromSeconds(1)
                ? TimeSpan.FromSeconds(1)
                : RunElapsed).ToString("hh\\:mm\\:ss", CultureInfo.CurrentCulture);

        // ------------------------------------------------------------------
        // Finish

        /// <summary>
        /// Switches the page to its finished state. Called once per run.
        /// </summary>
        public void FinishRun(bool cancelled)
        {
            // Without any status received, an empty status stands in so the result code below can
            // read its counters.
            LastProgressStatus ??= new ProgressStatus();
            // Set before the result code: UpdateStatus now ignores statuses, and UpdateIssuesLink
            // and RenderElapsedTime switch to their finished forms.
            Finished = true;
            // Stopping both makes the shown duration final.
            Elapsed.Stop();
            ClockTimer.Stop();

            // Any failed file counts as an error result, whether or not the run was cancelled.
            bool error = LastProgressStatus.Files[FileObject.CopyResult.Error].Count > 0;
            // Finished with warnings (no failures): space reclaim notices in this run.
            bool warning = !error
                && LastProgressStatus.SpaceReclaims.Count > 0;
            HeroStatusText.Text = FinishedStatusText(cancelled, error, warning);
            // Cancelled or warning gives the warning brush, errors alone give the error brush,
            // everything else success. A cancelled run with errors is therefore colored as a
            // warning.
            HeroStatusText.Foreground = cancelled || warning
                ? (Brush)FindResource("StatusWarningBrush")
                : error ? (Brush)FindResource("StatusErrorBrush")
                : (Brush)FindResource("StatusSuccessBrush");
            CompactStatus.Text = HeroStatusText.Text;
            CompactStatus.Foreground = HeroStatusText.Foreground;
            // The compact info line shows the final duration instead of elapsed plus speed.
            CompactInfo.Text = TotalDurationText;

            // Running-progress block disappears; result summary takes over.
            HeroProgressBarGrid.Visibility = Visibility.Collapsed;
            HeroPercentPanel.Visibility = Visibility.Collapsed;
            HeroRunningMetricsGrid.Visibility = Visibility.Collapsed;
            HeroCompletedMetricsGrid.Visibility = Visibility.Visible;
            HeroScanLine.Visibility = Visibility.Collapsed;
            ProgressBarGlobal.IsIndeterminate = false;
            CompactBar.IsIndeterminate = false;

            // Scan and cleanup rows are over.
            _progressCheckedRow.IsVisible = false;
            _progressScanFolderRow.IsVisible = false;
            _progressCleanupRow.IsVisible = false;
            // Duration uses the same one-second floor as the compact line.
            HeroCompletedDuration.Text = TotalDurationText;
            // Size of successfully copied files; "-" when nothing was copied.
            HeroCompletedTransferred.Text = LastProgressStatus.Files[FileObject.CopyResult.Success].Length > 0
                ? ((ulong)LastProgressStatus.Files[FileObject.CopyResult.Success].Length).ConvertBytes(2, true)
                : "-";
            // Finish moment in the culture's general date and short time pattern.
            HeroCompletedFinishedAt.Text = System.DateTime.Now.ToString("g", System.Globalization.CultureInfo.CurrentCulture);
            // Cancelled takes the warning icon even when errors exist; errors take the error icon;
            // otherwise success.
            ShowResultIcon(cancelled, error);
            ShowResultSummary(cancelled);

            // Only clean runs set the compact bar to a full 100%; cancelled or failed runs keep
            // their last percent.
            if (!cancelled && !error)
            {
                CompactBar.Value = 100;
                CompactPercent.Text = string.Format(CultureInfo.CurrentCulture, Localization.ProgressPage_Percent_Template, 100);
            }
            // Copy-only rows are hidden, so the card layout below only counts result rows such as
            // errors and skipped.
            _progressCurrentFolderRow.IsVisible = false;
            _progressCurrentSubfolderRow.IsVisible = false;
            _progressReadSpeedRow.IsVisible = false;
            _progressWriteSpeedRow.IsVisible = false;
            // After the run the progress card stays only if a result row is still visible.
            UpdateProgressCardLayout(true);
            // The timer stops before the handover, so a late tick cannot replace the finished
            // reports with live ones.
            LiveReportTimer.Stop();
            HandOverFinishedReport();
            // Re-run with Finished set, so the links now open the handed-over report files.
            UpdateIssuesLink(LastProgressStatus);
            // Clearing the checked name forces a fresh existence check, because the log file may
            // have appeared after the last check.
            _checkedLogFilename = null;
            UpdateLogRow(LastProgressStatus); // end state: Log row + its Log button appear

            // Finish replaces Cancel in both views; pausing and backgrounding make no sense once
            // the run ended.
            CancelButton.Visibility = Visibility.Collapsed;
            FinishButton.Visibility = Visibility.Visible;
            CompactCancelButton.Visibility = Visibility.Collapsed;
            CompactFinishButton.Visibility = Visibility.Visible;
            PauseButton.Visibility = Visibility.Collapsed;
            CompactPauseButton.Visibility = Visibility.Collapsed;
            BackgroundButton.Visibility = Visibility.Collapsed;

            // Restore offers to open the restored-to folder.
            if (View == ViewType.Restore && !cancelled && !string.IsNullOrEmpty(LastProgressStatus.TargetPath))
            {
                // Only successful restores with a target path offer to open that folder.
                OpenTargetFolderButton.Visibility = Visibility.Visible;
            }

            // "Shutdown after finished"
            if (!cancelled && ShutdownAfterFinished.IsChecked == true)
            {
                // Leave the page first, then hand over to the shutdown.
                LeavePage();
                // Same callback as the Finish path in CancelButton_Click, differing only in the
                // second argument.
                CallAfterFinishedFunction?.Invoke(true, true, false);
            }
            else
            {
                // Without a shutdown the checkbox panel is hidden, since the option has no effect
                // on a finished run.
                ShutdownPanel.Visibility = Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Leaves the operation page: stops the clock, ends compact mode and tells the shell.
        /// </summary>
        private void LeavePage()
        {
            // Stopping the clock, leaving compact mode and telling the shell all happen before any
            // callback runs.
            ClockTimer.Stop();
            SetCompact(false);
            Shell?.SetOperationPageActive(false);
        }

        /// <summary>
        /// Result summary on the finished page: totals, failure summary and the space
        /// reclaim line.
        /// </summary>
        private void ShowResultSummary(bool cancelled)
        {
            string total;
            string failed;
            // No files found: the view's "no files" text and no failure line.
            if (LastProgressStatus.TotalFiles.Count == 0)
            {
                total = View switch
                {
                    ViewType.Restore => Localization.ProgressDialog_Restore_Total_NoFilesRestored,
                    ViewType.Sync => Localization.ProgressDialog_Sync_Total_NoFilesChanged,
                    _ => Localization.ProgressDialog_Backup_Total_NoFilesChanged,
                };
                failed = "";
            }
            else
            {
                // With files, the view model supplies the total and failure texts for the kind of
                // run.
                var vm = new ProgressStatusVM(LastProgressStatus);
                total = View switch
                {
                    ViewType.Restore => vm.ProgressStatusText_Restore_Total,
                    ViewType.Sync => vm.ProgressStatusText_Sync_Total,
                    _ => vm.ProgressStatusText_Backup_Total,
                };
                failed = View switch
                {
                    ViewType.Restore => vm.ProgressStatusText_Restore_Failed_Summary,
                    ViewType.Sync => vm.ProgressStatusText_Sync_Failed_Summary,
                    _ => vm.ProgressStatusText_Backup_Failed_Summary,
                };
            }

            HeroResultTotalText.Text = total;
            // Each result line is collapsed when its text is empty.
            HeroResultTotalText.Visibility = string.IsNullOrEmpty(total) ? Visibility.Collapsed : Visibility.Visible;
            HeroResultFailedText.Text = failed;
            HeroResultFailedText.Visibility = string.IsNullOrEmpty(failed) ? Visibility.Collapsed : Visibility.Visible;
            string space = SpaceReclaimSummary(LastProgressStatus);
            HeroResultSpaceText.Text = space;
            HeroResultSpaceText.Visibility = string.IsNullOrEmpty(space) ? Visibility.Collapsed : Visibility.Visible;

            // The summary panel itself hides only when all three lines are empty.
            HeroResultSummaryPanel.Visibility = string.IsNullOrEmpty(total) && string.IsNullOrEmpty(failed) && string.IsNullOrEmpty(space)
                ? Visibility.Collapsed
                : Visibility.Visible;
        }

        /// <summary>
        /// Removed versions and freed space first, then a line with the largest deficit of
        /// the reclaims that were skipped.
        /// </summary>
        private static string SpaceReclaimSummary(ProgressStatus status)
        {
            IReadOnlyList<MelsaRa.AutoBackup.LibEngine.Sync.SpaceReclaimNotice> notices = status.SpaceReclaims;
            // No notices give no space line at all.
            if (notices.Count == 0)
            {
                return "";
            }

            var lines = new List<string>();
            // Example: two applied notices deleting 3 and 2 versions and freeing 1 GB in total
            // give one line with 5 and 1 GB.
            int deletedVersions = notices.Where(n => !n.Skipped).Sum(n => n.Deleted);
            if (deletedVersions > 0)
            {
                lines.Add(string.Format(CultureInfo.CurrentCulture, Localization.ProgressPage_Result_SpaceReclaimed,
                    ((long)deletedVersions).PrettyNumberConverter(),
                    ((ulong)Math.Max(0, notices.Where(n => !n.Skipped).Sum(n => n.FreedBytes))).ConvertBytes(2, false)));
            }

            // Skipped reclaims report only the largest deficit. Example: deficits of 200 MB and
            // 500 MB show 500 MB.
            var skipped = notices.Where(n => n.Skipped).ToList();
            if (skipped.Count > 0)
            {
                lines.Add(string.Format(CultureInfo.CurrentCulture, Localization.ProgressPage_Result_SpaceNotReclaimed,
                    ((ulong)Math.Max(0, skipped.Max(n => n.DeficitBytes))).ConvertBytes(2, false)));
            }
            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// Shows the result icon template (warning, error or success) in the hero and the
        /// compact band.
        /// </summary>
        private void ShowResultIcon(bool cancelled, bool error)
        {
            // Result keys name DataTemplate resources rather than icons.
            string key = cancelled ? IconKeyResultWarning : error ? IconKeyResultError : IconKeyResultOkay;
            // A missing template leaves both status icons as they were.
            if (TryFindResource(key) is not System.Windows.DataTemplate template)
            {
                return;
            }
            HeroStatusIconContent.ContentTemplate = template;
            HeroStatusIcon.Visibility = Visibility.Visible;
            CompactStatusIconContent.ContentTemplate = template;
            CompactStatusIcon.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Reasons without a dedicated template use the generic failed template.
        /// </summary>
        private static string ErrorReasonTemplate(RunIssueReason reason) => reason switch
        {
            RunIssueReason.DestinationFull => Localization.ProgressPage_Error_Reason_DestinationFull,
            RunIssueReason.DownloadFailed => Localization.ProgressPage_Error_Reason_DownloadFailed,
            RunIssueReason.NoSpaceToDownload => Localization.ProgressPage_Error_Reason_NoSpaceToDownload,
            _ => Localization.ProgressPage_Error_Reason_Failed,
        };

        /// <summary>
        /// Missing files (count and size), locked files and skipped files each add a part only when
        /// their count is above zero; no parts join to "".
        /// </summary>
        private static string SkippedSummary(ProgressStatus progressStatus)
        {
            var parts = new List<string>();
            if (progressStatus.Files[FileObject.CopyResult.FileWasDeleted].Count > 0)
            {
                parts.Add(string.Format(CultureInfo.CurrentCulture, Localization.ProgressDialog_MissingFiles_Template,
                    progressStatus.Files[FileObject.CopyResult.FileWasDeleted].Count.PrettyNumberConverter(),
                    ((ulong)Math.Max(0, progressStatus.Files[FileObject.CopyResult.FileWasDeleted].Length)).ConvertBytes(2, true)));
            }
            if (progressStatus.Files[FileObject.CopyResult.FileIsLocked].Count > 0)
            {
                parts.Add(string.Format(CultureInfo.CurrentCulture, Localization.ProgressDialog_LockedFiles_Template,
                    progressStatus.Files[FileObject.CopyResult.FileIsLocked].Count.PrettyNumberConverter()));
            }
            if (progressStatus.SkippedFiles.Count > 0)
            {
                parts.Add(string.Format(CultureInfo.CurrentCulture, Localization.ProgressDialog_SkippedFiles_Template,
                    progressStatus.SkippedFiles.Count.PrettyNumberConverter()));
            }
            return String.Join(Localization.ProgressDialog_Backup_AlreadyExistingOrMissingFiles_Template, parts);
        }

        // ------------------------------------------------------------------
        // Commands

        /// <summary>
        /// Enables or disables both cancel buttons.
        /// </summary>
        public void EnableCancelButton(bool enable)
        {
            // Both the footer and the compact band button follow the same state.
            CancelButton.IsEnabled = enable;
            CompactCancelButton.IsEnabled = enable;
        }

        /// <summary>
        /// Hides both cancel buttons, keeping their space.
        /// </summary>
        public void HideCancelButton()
        {
            // Hidden, not Collapsed, so the footer layout does not shift.
            CancelButton.Visibility = Visibility.Hidden;
            CompactCancelButton.Visibility = Visibility.Hidden;
        }

        public void ShowCancelButton()
        {
            // A finished page keeps its Finish button, so a late call cannot bring Cancel back.
            if (Finished)
            {
                return;
            }
            CancelButton.Visibility = Visibility.Visible;
            CompactCancelButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Runs that cannot be paused show only Cancel.
        /// </summary>
        public void HidePauseButton()
        {
            // Init makes both pause buttons visible again for the next run.
            PauseButton.Visibility = Visibility.Collapsed;
            CompactPauseButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Pause/Continue toggles the cooperative engine flag (no copy work lost).
        /// </summary>
        private void PauseButton_Click(object sender, RoutedEventArgs e)
        {
            // Without an engine, or after the run ended, the click does nothing.
            if (Finished || WorkerEngine == null)
            {
                return;
            }
            // A pending request counts as paused as well as a reported pause, so a second click
            // before the engine reaches its pause point cancels the request.
            if (WorkerEngine.IsPauseRequested || LastProgressStatus?.IsPaused == true)
            {
                WorkerEngine.Continue();
                SetPauseButtonState(false);
                return;
            }
            // The caption flips to Continue at once, before the engine actually pauses;
            // UpdateHeroStatus shows Pausing meanwhile.
            WorkerEngine.RequestPause();
            SetPauseButtonState(true);
        }

        private void SetPauseButtonState(bool paused)
        {
            string text = paused ? Localization.Button_Continue : Localization.Button_Pause;
            PauseButton.Content = text;
            CompactPauseButton.Content = text;
        }

        /// <summary>
        /// Cancels the running process after confirmation; once finished, leaves the page.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // After the run this handler leaves the page instead of cancelling.
            if (Finished)
            {
                LeavePage();
                CallAfterFinishedFunction?.Invoke(true, false, false);
                return;
            }
            // A supplied CancelRequest takes over completely: no confirmation, no button disabling
            // and no engine calls here.
            if (CancelRequest != null)
            {
                CancelRequest();
                return;
            }
            // Guard against a second click while the question is open.
            EnableCancelButton(false);

            // cancel request
            string question = null, title = null;
            if (this.View == ViewType.Backup)
            {
                question = Localization.ProgressDialog_Backup_Cancel_AreYouSure;
                title = Localization.ProgressDialog_Backup_Cancel_AreYouSure_Title;
            }
            else if (this.View == ViewType.Sync)
            {
                question = Localization.ProgressDialog_Sync_Cancel_AreYouSure;
                title = Localization.ProgressDialog_Sync_Cancel_AreYouSure_Title;
            }
            else if (this.View == ViewType.Restore)
            {
                question = Localization.ProgressDialog_Restore_Cancel_AreYouSure;
                title = Localization.ProgressDialog_Restore_Cancel_AreYouSure_Title;
            }
            // a paused run keeps its paused state through the are-you-sure dialog; otherwise it
            // would resume the copy while the question box is still up.
            bool wasPaused = WorkerEngine.IsPauseRequested || LastProgressStatus?.IsPaused == true;
            // A question and title exist for each of the three views, so the confirmation appears
            // for every run kind.
            if (question != null && title != null)
            {
                // The engine is held while the question is open, so copying does not go on behind
                // the dialog.
                WorkerEngine.Pause();
                if (Shared.Lib.UI.Dialogs.MessageBoxEx.Show(question, title,
                        MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.No)
                {
                    // Answering No resumes the engine, re-requests a pause the user had set
                    // before, and re-enables the cancel buttons.
                    WorkerEngine.Continue();
                    if (wasPaused)
                    {
                        WorkerEngine.RequestPause();
                        SetPauseButtonState(true);
                    }
                    EnableCancelButton(true);
                    return;
                }
            }
            // Confirmed: the engine is cancelled, then continued so a paused engine can get past
            // its pause and stop.
            WorkerEngine.Cancel(true);
            WorkerEngine.Continue(); // to abort a paused process
        }

        // ------------------------------------------------------------------
        // Background and compact mode

        private void BackgroundButton_Click(object sender, RoutedEventArgs e)
        {
            // Compact mode is ended first, so the shell does not stay in compact run mode after
            // returning home.
            SetCompact(false);
            Shell?.LeaveRunToHome();
        }

        /// <summary>
        /// Toggles between the full page and the compact band.
        /// </summary>
        private void CompactButton_Click(object sender, RoutedEventArgs e) => SetCompact(!IsCompact);

        /// <summary>
        /// Hero as a compact band that stays on the Operation page.
        /// </summary>
        private void SetCompact(bool compact)
        {
            // Repeated calls with the same state do nothing and do not notify the shell again.
            if (IsCompact == compact)
            {
                return;
            }
            IsCompact = compact;
            ExpandedView.Visibility = compact ? Visibility.Collapsed : Visibility.Visible;
            CompactView.Visibility = compact ? Visibility.Visible : Visibility.Collapsed;
            FooterBar.Visibility = compact ? Visibility.Collapsed : Visibility.Visible;
            // The shell gets the band's measured height only when entering compact mode; leaving
            // passes 0.
            Shell?.SetCompactRunMode(compact, compact ? MeasureCompactContentHeight() : 0);
        }

        /// <summary>
        /// Natural height of the band content — the minimum the user can shrink the window to
        /// in compact mode. Width-bounded so the wrapped action line is included.
        /// </summary>
        private double MeasureCompactContentHeight()
        {
            // Measured at 400 pixels wide with unbounded height, so a wrapped action line counts
            // toward the height.
            CompactView.Measure(new Size(400, double.PositiveInfinity));
            return CompactView.DesiredSize.Height;
        }

        /// <summary>
        /// Shows the log file of the run via ShowLog.
        /// </summary>
        private void ShowLogButton_Click(object sender, RoutedEventArgs e)
        {
            // No status or no log name means there is nothing to show.
            if (LastProgressStatus?.LogFilename == null)
            {
                return;
            }
            ShowLog?.Invoke(LastProgressStatus.LogFilename);
        }

        /// <summary>
        /// Restore only: opens the restored-to path in Explorer.
        /// </summary>
        private void OpenTargetFolderButton_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(LastProgressStatus?.TargetPath))
            {
                return;
            }
            // UseShellExecute lets the shell open the folder path in Explorer instead of starting
            // it as a program.
            Process.Start(new ProcessStartInfo(LastProgressStatus.TargetPath) { UseShellExecute = true });
        }
    }
}
