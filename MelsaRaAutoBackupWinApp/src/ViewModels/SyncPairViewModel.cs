/*
 * Wraps one stored SyncPair for the WPF card and list row. Its settings properties are two-way
 * bindings, and it turns the pair's run history, schedule, filesystem checks and app-wide
 * singletons into display text, brushes and visibilities. Setters write straight into the SyncPair
 * and raise change notifications for the derived properties that read the changed field. The
 * issue, next run, target availability and volume verdict are computed lazily and cached in
 * fields, so callers must call RefreshRunState or RefreshStatus after the underlying state
 * changes. The single issue chosen by ComputeIssue feeds Health, StatusBrush, StatusText,
 * IssueTitle, IssueDetail and IssueAction. ScanForChanges runs a preview sync on a
 * BackgroundWorker and stores its counts beside the persisted scan result loaded at construction.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Runtime.CompilerServices;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.DataStructures;
using MelsaRa.AutoBackup.LibEngine.Engines;
using MelsaRa.AutoBackup.LibEngine.Sync;
using MelsaRa.AutoBackup.LibEngine.Windows;
using MelsaRa.Shared.Lib.Base.FileEx;
using System.Text.RegularExpressions;

namespace MelsaRa.AutoBackup.WinApp.ViewModels
{
        /// <summary>
        /// Settings properties keep no state of their own: each reads and writes the wrapped
        /// SyncPair, so bindings and the stored pair stay in step. The fields below only cache
        /// derived verdicts, scan numbers and UI flags such as selection.
        /// </summary>
        public class SyncPairViewModel : Shared.Lib.UI.MVVM.ObservableObject, ICloneable
        {
                #region DataObjects.

                /// <summary>
                /// Most members dereference this without a null check, so both constructors set it
                /// and Clone swaps in a copy. IsMyFilesPair is the one member here that tests it
                /// for null.
                /// </summary>
                public SyncPair SyncPair
                {
                        get; set;
                }

                /// <summary>
                /// Quick-action visibility: shown while the row is selected and no run is in progress.
                /// </summary>
                public Visibility ActionsVisibility => (IsSelected && IsSyncRunning == false) ? Visibility.Visible : Visibility.Collapsed;

                private bool _isSelected;
                public bool IsSelected
                {
                        get => _isSelected;
                        set
                        {
                                if (_isSelected != value)
                                {
                                        _isSelected = value;
                                        // ActionsVisibility depends on IsSelected, so it is
                                        // announced too. The equality check above keeps a repeated
                                        // assignment from raising either notification.
                                        RaisePropertyChanged(nameof(IsSelected));
                                        RaisePropertyChanged(nameof(ActionsVisibility));
                                }
                        }
                }

                /// <summary>
                /// A sync pair never shows it. A backup pair whose only run was cancelled does show
                /// it, because WasRun also counts a recorded LastRunEnd.
                /// </summary>
                public Visibility RestoreActionVisibility => IsBackupMode && WasRun ? Visibility.Visible : Visibility.Collapsed;

                /// <summary>The run-now button's label: a first run or a repeat, worded for a backup or for a sync.</summary>
                public string RunAgainText => !IsBackupMode ? (!WasRun ? Properties.Resources.PairPage_SyncNow : Properties.Resources.Home_Action_SyncAgain) : (!WasRun ? Properties.Resources.PairPage_BackUpNow : Properties.Resources.Home_Action_BackUpAgain);

                /// <summary>Visible when the last run skipped files.</summary>
                public Visibility CatchUpVisibility => HasSkippedFiles ? Visibility.Visible : Visibility.Collapsed;

                /// <summary>Strips a trailing file-count suffix such as " (482 Files)" from a pair's name.</summary>
                private static string StripCountSuffix(string name)
                {
                        // Null and empty names come back unchanged, so DisplayName passes them
                        // through rather than throwing.
                        if (String.IsNullOrEmpty(name))
                                return name;
                        // The pattern needs, inside parentheses at the very end, digits,
                        // whitespace and then a letter. Example: "Photos (482 Files)" becomes
                        // "Photos". "Trip (2019)" stays as it is because no letter follows the
                        // digits, and "A (3 B) C" stays because the group is not at the end.
                        return Regex.Replace(name, @"\s*\([0-9]+\s+\p{L}[^)]*\)\s*$", "").Trim();
                }

                /// <summary>Card title: the My Files title for that pair, otherwise the pair's name without a count suffix.</summary>
                public string DisplayName => IsMyFilesPair ? Properties.Resources.Home_MyFiles_Title : StripCountSuffix(SyncPair.Name);

                /// <summary>The pair's stored name.</summary>
                public string PairName
                {
                        get => SyncPair.Name;
                        set
                        {
                                // Compares against the stored name, so assigning the same text
                                // raises nothing. DisplayName is announced as well because it is
                                // built from the name.
                                if (value != SyncPair.Name)
                                {
                                        SyncPair.Name = value;
                                        RaisePropertyChanged(nameof(PairName));
                                        RaisePropertyChanged(nameof(DisplayName));
                                }
                        }
                }

                public string LeftPath
                {
                        get => SyncPair.Left;
                        set
                        {
                                // The comparison uses the string the getter reads, while the write
                                // stores a new DrivePath built from the value. DirectionSummary is
                                // re-announced because it shows the source's last folder name.
                                if (value != SyncPair.Left)
                                {
                                        SyncPair.LeftPath = new DrivePath(value);
                                        RaisePropertyChanged(nameof(LeftPath));
                                        RaisePropertyChanged(nameof(DirectionSummary));
                                }
                        }
                }

                public string RightPath
                {
                        get => SyncPair.Right;
                        set
                        {
                                if (value != SyncPair.Right)
                                {
                                        // A new destination clears the pair's stored destination
                                        // volume before the pair is handed to
                                        // DestinationVolumeGuard.Record. The cached _volumeState
                                        // here is left as it is; only RefreshStatus drops it.
                                        SyncPair.RightPath = new DrivePath(value);
                                        SyncPair.DestinationVolume = null;
                                        DestinationVolumeGuard.Record(SyncPair);
                                        RaisePropertyChanged(nameof(RightPath));
                                        RaisePropertyChanged(nameof(DirectionSummary));
                                        // TargetFreeSpace reads the drive of the destination path,
                                        // so it is re-announced for the new path.
                                        RaisePropertyChanged(nameof(TargetFreeSpace));
                                }
                        }
                }

                /// <summary>Legacy aliases for LeftPath and RightPath.</summary>
                public string Source
                {
                        // Source and Destination go through the LeftPath and RightPath setters, so
                        // they get the same change checks, notifications and volume handling.
                        get => LeftPath;
                        set => LeftPath = value;
                }

                public string Destination
                {
                        get => RightPath;
                        set => RightPath = value;
                }

                public string Comment
                {
                        // A null comment reads as an empty string, so bindings never receive null.
                        // The setter still stores exactly what it is given.
                        get => SyncPair.Comment ?? "";
                        set
                        {
                                if (value != SyncPair.Comment)
                                {
                                        SyncPair.Comment = value;
                                        RaisePropertyChanged(nameof(Comment));
                                }
                        }
                }

                public SyncPair.SyncModeEnum Mode
                {
                        get => SyncPair.SyncMode;
                        set
                        {
                                // ModeDisplayName and DirectionSummary both include the mode's
                                // title, so they are re-announced with Mode.
                                if (value != SyncPair.SyncMode)
                                {
                                        SyncPair.SyncMode = value;
                                        RaisePropertyChanged(nameof(Mode));
                                        RaisePropertyChanged(nameof(ModeDisplayName));
                                        RaisePropertyChanged(nameof(DirectionSummary));
                                }
                        }
                }

                public bool IncludeSubfolders
                {
                        get => SyncPair.IncludeSubfolders;
                        set
                        {
                                if (value != SyncPair.IncludeSubfolders)
                                {
                                        SyncPair.IncludeSubfolders = value;
                                        RaisePropertyChanged(nameof(IncludeSubfolders));
                                }
                        }
                }

                public bool IsEnabled
                {
                        get => SyncPair.Enabled;
                        set
                        {
                                if (SyncPair.Enabled != value)
                                {
                                        // The issue cache is cleared first so the notifications
                                        // below read a fresh verdict. ComputeIssue returns
                                        // Disabled before any other check when the pair is off.
                                        SyncPair.Enabled = value;
                                        _issueComputed = false;
                                        RaisePropertyChanged(nameof(IsEnabled));
                                        RaisePropertyChanged(nameof(Health));
                                        RaisePropertyChanged(nameof(StatusBrush));
                                        RaisePropertyChanged(nameof(StatusText));
                                        RaisePropertyChanged(nameof(ShortStatusText));
                                        // Unlike the other setters here, which only change the
                                        // in-memory pair, this one writes the change to the
                                        // configuration at once.
                                        AppConfig.Save(true);
                                }
                        }
                }

                #endregion

                #region Card decoration — what the Home card renders.

                /// <summary>The mode's title in plain words.</summary>
                public string ModeDisplayName => SyncModeInfo.GetTitle(SyncPair.SyncMode);

                /// <summary>The card's mode chip — the mode name only.</summary>
                public string ModeChipName => SyncModeInfo.GetName(SyncPair.SyncMode);

                /// <summary>A pair's picture, per mode; the My Files pair gets its own picture.</summary>
                public ImageSource ModeIcon => IsMyFilesPair ? SyncModeInfo.FindIcon("Icon.MyFiles") : SyncModeInfo.GetIcon(SyncPair.SyncMode);

                /// <summary>A backup archive keeps history (every run is a new version), so its numbers speak of versions and runs, not files and copies.</summary>
                public bool IsBackupMode => SyncPair.IsBackupMode;

                /// <summary>
                /// Backup pairs word these labels as backups and other pairs as syncs. The choice
                /// uses the same IsBackupMode test as Kind and RunAgainText.
                /// </summary>
                public string LastRunLabel => IsBackupMode ? Properties.Resources.Dashboard_Metric_LastBackup : Properties.Resources.SyncStatus_Metric_LastSync;
                public string NextRunLabel => IsBackupMode ? Properties.Resources.Dashboard_Metric_NextBackup : Properties.Resources.Dashboard_Metric_NextSync;
                public string RunCountLabel => IsBackupMode ? Properties.Resources.Dashboard_Metric_Backups : Properties.Resources.Dashboard_Metric_Syncs;

                /// <summary>The card's kind for this pair, decided by the same predicate its actions use.</summary>
                public UI.Controls.PairKind Kind => IsBackupMode ? UI.Controls.PairKind.Backup : UI.Controls.PairKind.Sync;

                /// <summary>The route as a sentence: single source "Photos → Backup (Mirror)";
                /// several "3 folders → Backup (Archive)".</summary>
                public string DirectionSummary
                {
                        get
                        {
                                // The destination is shortened to its last folder name; for
                                // example, E:\Copy\Photos\ gives Photos.
                                string destination = ShortFolderName(SyncPair.Right);
                                // A multi-source pair shows how many sources it has instead of one
                                // folder, and it always uses the one-way arrow whatever IsTwoWay
                                // says.
                                if (SyncPair.IsMultiSource)
                                        return String.Format(CultureInfo.CurrentCulture, "{0} → {1} ({2})", String.Format(CultureInfo.CurrentCulture, Properties.Resources.Pair_SourceCount, SyncPair.SourceFolders.Count), destination, ModeDisplayName);
                                string source = ShortFolderName(SyncPair.Left);
                                // Only single-source two-way pairs get the double arrow. Example:
                                // Left C:\Data\Docs and Right E:\Copy, two-way, give "Docs ↔ Copy"
                                // followed by the mode title in parentheses.
                                string arrow = SyncPair.IsTwoWay ? "↔" : "→";
                                return String.Format(CultureInfo.CurrentCulture, "{0} {1} {2} ({3})", source, arrow, destination, ModeDisplayName);
                        }
                }

                #endregion

                #region Runtime status — persisted statistics plus what the live job publishes.

                /// <summary>When the pair last ran; MinValue = never.</summary>
                public DateTime DateLastRun => SyncPair.DateLastRun;

                /// <summary>
                /// Any stamp later than DateTime.MinValue counts as a completed run. WasRun below
                /// also counts runs that only recorded LastRunEnd.
                /// </summary>
                public bool WasSynced => SyncPair.DateLastRun > DateTime.MinValue;

                /// <summary>True when the last run was stopped, recorded apart from a failed run.</summary>
                public bool WasCancelled => SyncPair.LastRunOutcome == SyncPair.LastRunOutcomeEnum.Cancelled;

                /// <summary>True when the pair has ever run, including a run that ended before it completed.</summary>
                public bool WasRun => WasSynced || SyncPair.LastRunEnd > DateTime.MinValue;

                /// <summary>True while this pair's job is running.</summary>
                private bool _isSyncRunning;
                public bool IsSyncRunning
                {
                        get => _isSyncRunning;
                        set
                        {
                                // This setter leaves the issue cache alone. RefreshRunState clears
                                // the cache before it assigns this property, so on that path the
                                // notifications raised here read a recomputed issue.
                                if (_isSyncRunning != value)
                                {
                                        _isSyncRunning = value;
                                        RaisePropertyChanged(nameof(IsSyncRunning));
                                        RaisePropertyChanged(nameof(ActionsVisibility));
                                        RaisePropertyChanged(nameof(Health));
                                        RaisePropertyChanged(nameof(StatusText));
                                        RaisePropertyChanged(nameof(ShortStatusText));
                                        RaisePropertyChanged(nameof(StatusBrush));
                                }
                        }
                }

                /// <summary>The changed-file count from the most recent persisted scan, when one exists.</summary>
                private long? _changedFilesCount;
                /// <summary>
                /// Null means no scan result is known, which ChangedSinceText shows as not checked
                /// and ChangedFilesText as a dash. Zero means a scan found nothing to copy.
                /// </summary>
                public long? ChangedFilesCount => _changedFilesCount;

                /// <summary>
                /// The byte total the last scan would copy. ChangedSinceText treats null as zero.
                /// </summary>
                private long? _changedFilesLength;
                public long? ChangedFilesLength => _changedFilesLength;

                /// <summary>True when there is no recorded changed-file count to show.</summary>
                public bool IsScanMissing => !_changedFilesCount.HasValue;

                /// <summary>True while this pair's own scan is in flight — the card shows "Checking…" until it completes.</summary>
                private bool _isScanRunning;
                /// <summary>
                /// Only ScanForChanges and CancelScan change this. ChangedSinceText is re-announced
                /// because it shows the checking text while this is true.
                /// </summary>
                public bool IsScanRunning
                {
                        get => _isScanRunning;
                        private set
                        {
                                if (_isScanRunning != value)
                                {
                                        _isScanRunning = value;
                                        RaisePropertyChanged(nameof(IsScanRunning));
                                        RaisePropertyChanged(nameof(ChangedSinceText));
                                }
                        }
                }

                public string StatusText
                {
                        get
                        {
                                // Each branch reads the cached Issue, so StatusText agrees with
                                // Health, IssueTitle and StatusBrush between refreshes.
                                switch (Issue)
                                {
                                        case PairIssueKind.Disabled:
                                                return Properties.Resources.SyncStatus_Disabled;
                                        case PairIssueKind.Running:
                                                return Properties.Resources.SyncStatus_Running;
                                        case PairIssueKind.Cancelled:
                                                // A cancelled run is stamped with LastRunEnd, the
                                                // end of the stopped run, rather than with
                                                // DateLastRun, the last completed run. Both stamps
                                                // use the general short date and time pattern "g".
                                                return String.Format(CultureInfo.CurrentCulture, Properties.Resources.SyncStatus_Cancelled, SyncPair.LastRunEnd.ToString("g", CultureInfo.CurrentCulture));
                                        case PairIssueKind.NeverRun:
                                                return Properties.Resources.SyncStatus_NeverSynced;
                                        case PairIssueKind.Overdue:
                                                return Properties.Resources.SyncStatus_Overdue;
                                        case PairIssueKind.None:
                                                return String.Format(CultureInfo.CurrentCulture, Properties.Resources.SyncStatus_LastSynced, SyncPair.DateLastRun.ToString("g", CultureInfo.CurrentCulture));
                                        default:
                                                // A problem: the detail when there is one, otherwise the title.
                                                string issueDetail = IssueDetail;
                                                // Issues that have a detail line, such as a missing
                                                // source, show the detail. Issues whose detail is
                                                // empty fall back to their title.
                                                return !String.IsNullOrEmpty(issueDetail) ? issueDetail : IssueTitle;
                                }

                        }
                }

                /// <summary>The one-line status: the issue's title.</summary>
                public string ShortStatusText => IssueTitle;

                /// <summary>The last run's report file, or null when there is none.</summary>
                public string ReportPath => RunReportStore.Resolve(SyncPair.ID, SyncPair.LastReportFile);

                /// <summary>
                /// The report path is resolved again on every read, so there is no cached answer to
                /// go stale.
                /// </summary>
                public bool HasReport => ReportPath != null;

                /// <summary>True when the last run completed but skipped files.</summary>
                public bool HasSkippedFiles => SyncPair.LastRunOutcome == SyncPair.LastRunOutcomeEnum.CompletedWithSkipped && SyncPair.LastRunSkippedCount > 0;

                /// <summary>
                /// This decides whether LastRunHadErrors is raised at all. A CompletedWithErrors
                /// run whose errors count as transient is passed over by ComputeIssue and falls
                /// through to the power, idle and schedule checks.
                /// </summary>
                private bool LastRunErrorsAreTransient => Logic.RunErrorSummary.IsTransient(SyncPair);

                /// <summary>
                /// Formatted with group separators (N0); for example, 1234 errors read as 1,234 in
                /// an English culture.
                /// </summary>
                private string LastRunErrorCountText => SyncPair.LastRunErrorCount.ToString("N0", CultureInfo.CurrentCulture);

                /// <summary>The detail for a run that finished with errors: how many, when, why and an example file.</summary>
                private string LastRunErrorDetail
                {
                        get
                        {
                                string when = SyncPair.LastRunEnd.ToString("g", CultureInfo.CurrentCulture);
                                // With no positive count, the unknown-count wording is used and
                                // only the time is passed to it.
                                if (SyncPair.LastRunErrorCount <= 0)
                                        return String.Format(CultureInfo.CurrentCulture, Properties.Resources.Issue_HadErrors_Detail_Unknown, when);
                                // Singular and plural wordings are separate resources, and a count
                                // of exactly 1 picks the _One variant.
                                bool one = SyncPair.LastRunErrorCount == 1;
                                string format;
                                // Locked and Vanished reasons get their own wording, and any other
                                // reason uses the general error wording. Example: 3 locked files
                                // pick Issue_FilesInUse_Detail and fill it with "3", the end time
                                // and the example clause.
                                switch (SyncPair.LastRunErrorReason)
                                {
                                        case RunIssueReason.Locked:
                                                format = one ? Properties.Resources.Issue_FilesInUse_Detail_One : Properties.Resources.Issue_FilesInUse_Detail;
                                                break;
                                        case RunIssueReason.Vanished:
                                                format = one ? Properties.Resources.Issue_FilesGone_Detail_One : Properties.Resources.Issue_FilesGone_Detail;
                                                break;
                                        default:
                                                format = one ? Properties.Resources.Issue_HadErrors_Detail_One : Properties.Resources.Issue_HadErrors_Detail;
                                                break;
                                }
                                // The example clause is empty when no example file was stored, so
                                // the third placeholder then adds nothing.
                                return String.Format(CultureInfo.CurrentCulture, format, LastRunErrorCountText, when, ExampleClause);
                        }
                }

                private string ExampleClause
                {
                        get
                        {
                                string fileName = ExampleFileName;
                                // Without an example file, the clause is dropped entirely rather
                                // than formatted around an empty name.
                                if (fileName.Length == 0)
                                        return String.Empty;
                                return String.Format(CultureInfo.CurrentCulture, Properties.Resources.Issue_Example_Clause, fileName);
                        }
                }

                private string ExampleFileName
                {
                        get
                        {
                                // A null example is treated the same as an empty one.
                                string example = SyncPair.LastRunErrorExample ?? String.Empty;
                                if (example.Length == 0)
                                        return String.Empty;
                                try
                                {
                                        // Only the file name is shown; for example,
                                        // D:\Data\report.docx gives report.docx. If GetFileName
                                        // throws on the stored text, the text is shown whole.
                                        return Path.GetFileName(example);
                                }
                                catch
                                {
                                        return example;
                                }
                        }
                }

                #endregion

                #region Archival health — versions, size and the protected folders.

                /// <summary>Number of kept version folders in this pair's archive — "—" before its first version has been kept.</summary>
                public string BackupCountText => SyncPair.ArchiveVersionCount > 0 ? SyncPair.ArchiveVersionCount.ToString("N0", CultureInfo.CurrentCulture) : "—";

                /// <summary>The archive's size on the disk, once it has been measured.</summary>
                public string ArchiveSizeText => SyncPair.ArchiveBytes > 0 ? Shared.Lib.UI.Converter.Converter.ConvertBytes(SyncPair.ArchiveBytes, 2, false) ?? "—" : "—";

                /// <summary>Folders this pair protects — 1 for a normal pair, the number of sources for a multi-folder one.</summary>
                public int SourceCount => SyncPair.IsMultiSource ? SyncPair.SourceFolders.Count : 1;

                /// <summary>
                /// A multi-source pair with 3 entries in SourceFolders gives "3", and a
                /// single-source pair always gives "1".
                /// </summary>
                public string SourceCountText => SourceCount.ToString(CultureInfo.CurrentCulture);

                /// <summary>"1 folder" / "3 folders" — how many folders this pair protects, worded.</summary>
                public string FolderCountText => String.Format(CultureInfo.CurrentCulture, SourceCount == 1 ? Properties.Resources.Pair_SourceCount_One : Properties.Resources.Pair_SourceCount, SourceCount);

                /// <summary>"3 folders · 3,8 GB" — what is being protected and how much of it is kept.</summary>
                public string ProtectedSummaryText => SyncPair.ArchiveBytes > 0 ? String.Format(CultureInfo.CurrentCulture, "{0} · {1}", FolderCountText, ArchiveSizeText) : FolderCountText;

                /// <summary>The destination folder, for the card's "where it saves" line.</summary>
                public string TargetPath => SyncPair.Right;

                #endregion

                #region Destination volume — presence and correctness.

                /// <summary>The volume guard's verdict for this pair's destination, cached until the status is refreshed.</summary>
                private DestinationVolumeResult _volumeState;
                /// <summary>
                /// Null means the guard has not been asked yet. The first read calls
                /// DestinationVolumeGuard.Peek and stores the result, and later reads reuse it
                /// until RefreshStatus sets the field back to null. RefreshRunState leaves it in
                /// place.
                /// </summary>
                private DestinationVolumeResult VolumeState => _volumeState ?? (_volumeState = DestinationVolumeGuard.Peek(SyncPair));

                /// <summary>True for a local destination (not remote, not a UNC path).</summary>
                public bool HasDestinationVolumeInfo
                {
                        get
                        {
                                // A null destination is read as empty, so the test below needs no
                                // null check.
                                string right = SyncPair.Right ?? string.Empty;
                                // Example: E:\Backup counts as local. \\server\share\Backup is
                                // excluded by the double-backslash test, and any path
                                // DestinationStorage.IsRemote accepts is excluded as well.
                                return !(string.IsNullOrEmpty(right) || DestinationStorage.IsRemote(right) || right.StartsWith("\\\\", StringComparison.Ordinal));
                        }
                }

                /// <summary>The card's drive line: connected, not connected, or a different volume answering in its place.</summary>
                public string DestinationVolumeText
                {
                        get
                        {
                                // Remote, network and empty destinations show no drive line at
                                // all.
                                if (!HasDestinationVolumeInfo)
                                return string.Empty;
                                DestinationVolumeResult state = VolumeState;
                                VolumeIdentity expected = state.Expected;
                                // Without a known, unique expected volume there is nothing to
                                // compare against, so the text says not yet known whatever the
                                // state is.
                                if (expected == null || !expected.IsUnique)
                                return Properties.Resources.Detail_Volume_NotYetKnown;
                                switch (state.State)
                                {
                                        case DestinationVolumeState.NotConnected:
                                        // The absent volume is named by its display name and
                                        // serial.
                                        return String.Format(CultureInfo.CurrentCulture, Properties.Resources.Detail_Volume_NotConnected, expected.DisplayName, expected.Serial);
                                        case DestinationVolumeState.WrongVolume:
                                        // Found may be null, and the other volume's name then
                                        // shows as empty.
                                        return String.Format(CultureInfo.CurrentCulture, Properties.Resources.Detail_Volume_Wrong, state.Found?.DisplayName ?? String.Empty, expected.DisplayName);
                                        // Every other state, including a present and matching
                                        // volume, reads as connected.
                                        default:
                                        return String.Format(CultureInfo.CurrentCulture, Properties.Resources.Detail_Volume_Connected, expected.DisplayName, expected.Serial);
                                }
                        }
                }

                /// <summary>The colour of the drive line — the warning colour when a different volume answers, muted otherwise.</summary>
                public Brush DestinationVolumeBrush => VolumeState.State == DestinationVolumeState.WrongVolume ? BrushFromKey("StatusWarningBrush") : BrushFromKey("TextMutedBrush");

                /// <summary>The glyph next to the drive line: the destination, or a warning when a different volume answers.</summary>
                public DataTemplate DestinationVolumeIcon => Application.Current?.TryFindResource(VolumeState.State == DestinationVolumeState.WrongVolume ? "Backup.WrongVolume12" : "Backup.Destination12") as DataTemplate;

                #endregion

                #region Derived schedule text for the list row

                /// <summary>A short schedule description for the list row: not scheduled, continuous, every 15 minutes, hourly, weekly, monthly or daily, with the run time where there is one.</summary>
                public string ScheduleSummary
                {
                        get
                        {
                                Scheduling schedule = SyncPair.Schedule;
                                // A missing or disabled schedule reads as not scheduled before any
                                // pattern is looked at.
                                if (schedule == null || !schedule.Enabled)
                                        return Properties.Resources.SyncStatus_NotScheduled;

                                // Only the hour is used. It is clamped to 0–23 and placed on a
                                // fixed date just to format it with the culture's short time
                                // pattern. Example: Hour 25 shows as 23:00 and Hour -2 as 00:00 in
                                // a 24-hour culture.
                                string time = new DateTime(2000, 1, 1, Math.Max(0, Math.Min(23, schedule.Hour)), 0, 0).ToString("t", CultureInfo.CurrentCulture);
                                switch (schedule.Recurrence)
                                {
                                        case Scheduling.RecurrencePattern.Continuous:
                                                return Properties.Resources.Detail_Schedule_Continuous;
                                        case Scheduling.RecurrencePattern.Hourly:
                                                // An hourly schedule with a 15-minute interval gets
                                                // its own text, and every other interval reads as
                                                // hourly.
                                                return schedule.IntervalMinutes == 15 ? Properties.Resources.Detail_Schedule_Every15 : Properties.Resources.Detail_Schedule_Hourly;
                                        case Scheduling.RecurrencePattern.Weekly:
                                                // For weekly schedules, Day is a weekday index;
                                                // WeekdayName maps it to a name.
                                                return String.Format(CultureInfo.CurrentCulture, Properties.Resources.Detail_Schedule_Weekly, WeekdayName(schedule.Day), time);
                                        case Scheduling.RecurrencePattern.Monthly:
                                                // For monthly schedules, Day is zero-based, so Day 0
                                                // is shown as 1 and Day 14 as 15.
                                                return String.Format(CultureInfo.CurrentCulture, Properties.Resources.Detail_Schedule_Monthly, schedule.Day + 1, time);
                                        // Any other pattern, daily included, uses the daily
                                        // wording with the time.
                                        default:
                                                return String.Format(CultureInfo.CurrentCulture, Properties.Resources.Detail_Schedule_Daily, time);
                                }
                        }
                }

                /// <summary>Weekday name for the schedule summary — 0 = Monday … 6 = Sunday.</summary>
                private static string WeekdayName(int index)
                {
                        // Indexes outside 0–5, negative ones included, all name Sunday.
                        switch (index)
                        {
                                case 0: return Properties.Resources.Settings_Schedule_WeekDay_Monday;
                                case 1: return Properties.Resources.Settings_Schedule_WeekDay_Tuesday;
                                case 2: return Properties.Resources.Settings_Schedule_WeekDay_Wednesday;
                                case 3: return Properties.Resources.Settings_Schedule_WeekDay_Thursday;
                                case 4: return Properties.Resources.Settings_Schedule_WeekDay_Friday;
                                case 5: return Properties.Resources.Settings_Schedule_WeekDay_Saturday;
                                default: return Properties.Resources.Settings_Schedule_WeekDay_Sunday;
                        }
                }

                #endregion

                #region Current status helpers — derived from persisted fields

                /// <summary>The next scheduled run, computed once and cached until the run state is refreshed.</summary>
                private bool _nextRunComputed;
                /// <summary>
                /// After computing, null means the pair has no next run or the calculator threw.
                /// </summary>
                private DateTime? _nextRun;
                public DateTime? NextRun
                {
                        get
                        {
                                // A flag, not a null check, marks the cache as filled, because
                                // null is a valid cached answer.
                                if (!_nextRunComputed)
                                {
                                        try
                                        {
                                                // The next run is derived from the schedule, the
                                                // last completed run and the current time.
                                                _nextRun = ScheduleCalculator.NextRun(SyncPair.Schedule, SyncPair.DateLastRun, DateTime.Now);
                                        }
                                        catch
                                        {
                                                // Any failure reads as no next run instead of
                                                // reaching the binding.
                                                _nextRun = null;
                                        }
                                        // This is set even after a failure, so a failing
                                        // calculation is not retried until RefreshRunState or
                                        // RefreshStatus clears the flag.
                                        _nextRunComputed = true;
                                }
                                return _nextRun;
                        }
                }

                /// <summary>
                /// True exactly when NextRun holds a time, so a schedule whose calculation failed
                /// counts as not scheduled.
                /// </summary>
                public bool IsScheduled => NextRun.HasValue;

                /// <summary>True when the next run time has passed.
                /// Continuous pairs are never overdue: they run by themselves.</summary>
                public bool IsRunOverdue
                {
                        get
                        {
                                // The null test comes first so IsContinuous is never handed a
                                // missing schedule.
                                if (SyncPair.Schedule == null || ScheduleCalculator.IsContinuous(SyncPair.Schedule))
                                        return false;
                                // The comparison is inclusive: a run due at 09:00 is overdue when
                                // read at 09:00 or later.
                                return NextRun.HasValue && NextRun.Value <= DateTime.Now;
                        }
                }

                public string NextRunText
                {
                        get
                        {
                                // The checks run in this order: no next run, continuous, overdue,
                                // then the stamp. A continuous pair with a next run always reads
                                // as monitoring.
                                if (!NextRun.HasValue)
                                        return Properties.Resources.SyncStatus_NotScheduled;
                                if (ScheduleCalculator.IsContinuous(SyncPair.Schedule))
                                        return Properties.Resources.SyncStatus_Monitoring;
                                // Example: a next run today at 18:00 shows the time only, while a
                                // next run tomorrow shows date and time.
                                return IsRunOverdue ? Properties.Resources.SyncStatus_DueNow : FriendlyStamp(NextRun.Value);
                        }
                }

                /// <summary>The time alone when the stamp is today, the full date and time otherwise.</summary>
                private static string FriendlyStamp(DateTime stamp)
                {
                        // Compares calendar days in local time. A stamp at 23:59 today shows the
                        // time only, and one a minute past the coming midnight shows the full
                        // stamp.
                        return stamp.Date == DateTime.Today
                                ? stamp.ToString("t", CultureInfo.CurrentCulture)
                                : stamp.ToString("g", CultureInfo.CurrentCulture);
                }

                /// <summary>
                /// Unlike ChangedSinceText, this is the bare number, and a dash until a scan result
                /// exists.
                /// </summary>
                public string ChangedFilesText => _changedFilesCount.HasValue ? _changedFilesCount.Value.ToString("N0", CultureInfo.CurrentCulture) : "—";

                /// <summary>The card's main stat: "Up to date" when the last scan found nothing to do, "12 files · 3,8 MB" when it did, "Checking…" while the scan runs, "Not checked" before the first scan.</summary>
                public string ChangedSinceText
                {
                        get
                        {
                                // A running scan wins over any older result, so the card says
                                // checking even when an earlier count is known.
                                if (IsScanRunning)
                                        return Properties.Resources.Detail_Changed_Checking;
                                if (!_changedFilesCount.HasValue)
                                        return Properties.Resources.Detail_Changed_Unknown;
                                if (_changedFilesCount.Value == 0)
                                        return Properties.Resources.Detail_Changed_UpToDate;
                                // A missing byte total counts as zero, and a null from the
                                // converter becomes an empty size.
                                string size = Shared.Lib.UI.Converter.Converter.ConvertBytes(_changedFilesLength ?? 0x0, 2, false) ?? String.Empty;
                                // The count is formatted with group separators and fills the first
                                // placeholder; the converted size fills the second.
                                return String.Format(CultureInfo.CurrentCulture, Properties.Resources.Detail_Changed_Summary, _changedFilesCount.Value.ToString("N0", CultureInfo.CurrentCulture), size);
                        }
                }

                /// <summary>When the pair last ran (or last attempted a run), "Never" before that.</summary>
                public string LastRunText
                {
                        get
                        {
                                // Without a completed run, the end of an unfinished run is shown
                                // when there is one; otherwise the never text is shown.
                                if (!WasSynced)
                                        return SyncPair.LastRunEnd > DateTime.MinValue ? FriendlyStamp(SyncPair.LastRunEnd) : Properties.Resources.SyncStatus_Never;
                                return FriendlyStamp(SyncPair.DateLastRun);
                        }
                }


                /// <summary>True for the My Files pair.</summary>
                public bool IsMyFilesPair
                {
                        get
                        {
                                // The My Files pair is looked up again on every read and matched
                                // by ID, not by reference.
                                SyncPair myFiles = Logic.HomeBackupLocator.FindMyFilesPair();
                                // If either side is null, the answer is false.
                                return myFiles != null && SyncPair != null && myFiles.ID == SyncPair.ID;
                        }
                }



                #endregion

                #region Background Scan-for-Changes and target presence.

                /// <summary>Whether the destination can be reached, computed once and cached until the status is refreshed.</summary>
                private bool IsTargetAvailable
                {
                        get
                        {
                                // Cached behind a flag because ComputeTargetAvailable touches the
                                // filesystem. Only RefreshStatus clears the flag, so
                                // RefreshRunState reuses the previous answer.
                                if (!_targetAvailableComputed)
                                {
                                        _targetAvailable = ComputeTargetAvailable();
                                        _targetAvailableComputed = true;
                                }
                                return _targetAvailable;
                        }
                }


                /// <summary>Target drive's free bytes (0 when unknown).</summary>
                public long TargetFreeSpace
                {
                        get
                        {
                                try
                                {
                                        // Reads the available free space of the destination's
                                        // drive. An empty path or an unresolved drive leaves the
                                        // value at 0.
                                        return GetDriveFreeSpace(SyncPair.Right).FreeBytes;
                                }
                                catch
                                {
                                        // Any exception from the drive query also reads as 0.
                                        return 0;
                                }
                        }
                }

                /// <summary>
                /// A one-field carrier for the free-space result. FreeBytes starts at 0 and stays
                /// there unless a drive is found.
                /// </summary>
                private struct DriveInfoLike
                {
                        public long FreeBytes;
                }

                private static DriveInfoLike GetDriveFreeSpace(string path)
                {
                        DriveInfoLike info = new DriveInfoLike { FreeBytes = 0 };
                        if (string.IsNullOrEmpty(path))
                                return info;
                        // FileOps.GetDriveInfo resolves the drive from the path, and a null result
                        // keeps the zero.
                        DriveInfo drive = FileOps.GetDriveInfo(path);
                        if (drive != null)
                                info.FreeBytes = drive.AvailableFreeSpace;
                        return info;
                }

                /// <summary>The last folder name of a path; "?" when there is no path.</summary>
                private static string ShortFolderName(string path)
                {
                        // A missing path shows as a question mark in the route sentence.
                        if (String.IsNullOrEmpty(path)) return "?";
                        // Trailing separators are removed first, so a path that ends in a slash
                        // still yields its last folder.
                        string trimmed = path.TrimEnd('\\', '/');
                        int slash = trimmed.LastIndexOfAny(new[] { '\\', '/' });
                        // Example: D:\Backup\Photos\ trims to D:\Backup\Photos and yields Photos.
                        // D:\ trims to D:, has no separator left and is returned as D:.
                        if (slash < 0 || slash >= trimmed.Length - 1) return trimmed;
                        return trimmed.Substring(slash + 1);
                }


                /// <summary>True if the string matches any of the three shown fields — used for the search-filter.</summary>
                public bool FilterMatch(string filter)
                {
                        // An empty or null filter keeps every row visible.
                        if (String.IsNullOrEmpty(filter))
                                return true;

                        // Matching is a case-insensitive substring test in the current culture;
                        // for example, "photo" matches a pair named Photos. With the
                        // null-conditional, a null field compares as null >= 0, which is false, so
                        // a missing value simply does not match.
                        if (PairName?.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0)
                                return true;
                        if (LeftPath?.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0)
                                return true;
                        if (RightPath?.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0)
                                return true;
                        return false;
                }

                #endregion

                #region Inline backup progress (this card's own running job).

                /// <summary>Percent (0–100) of the backup currently running, or 0 when this pair is not running.</summary>
                public double RunProgressPercent => IsSyncRunning ? Logic.BackupStatus.Instance.CurrentPercent : 0;

                /// <summary>True while the running job cannot be measured — the strip shows an indeterminate bar.</summary>
                public bool RunProgressIndeterminate => IsSyncRunning && Logic.BackupStatus.Instance.ProgressIndeterminate;

                /// <summary>Visible while this card's own job is running.</summary>
                public Visibility RunProgressVisibility => IsSyncRunning ? Visibility.Visible : Visibility.Collapsed;

                /// <summary>True while a pending run is held for this pair.</summary>
                public bool IsRunPending => Logic.PendingRun.Instance.IsPending && Logic.PendingRun.Instance.PairId == SyncPair.ID;

                /// <summary>The pending run's headline while this pair waits.</summary>
                public string PendingText => IsRunPending ? Logic.PendingRun.Instance.HeadlineText : "";

                /// <summary>
                /// PendingRun holds one pair ID, so only cards for the matching pair show the
                /// pending strip.
                /// </summary>
                public Visibility PendingVisibility => IsRunPending ? Visibility.Visible : Visibility.Collapsed;

                /// <summary>Whether skipping the pending run is offered on this card.</summary>
                public bool CanSkipRun => IsRunPending && Logic.PendingRun.Instance.CanSkip;

                /// <summary>
                /// Skipping is offered only while this pair's run is pending and PendingRun allows
                /// a skip.
                /// </summary>
                public Visibility SkipVisibility => CanSkipRun ? Visibility.Visible : Visibility.Collapsed;

                /// <summary>True when the pair has run before and its last due run was skipped.</summary>
                public bool IsRunSkipped => WasRun && SyncPair.Schedule != null && SyncPair.Schedule.SkipReason == Scheduling.SkipCause.User && ScheduleCalculator.IsSkipped(SyncPair.Schedule, DateTime.Now);

                /// <summary>
                /// IsRunSkipped needs all of these: an earlier run, a schedule, a user-chosen skip
                /// reason, and ScheduleCalculator reporting the current time as skipped.
                /// </summary>
                public Visibility SkippedVisibility => IsRunSkipped ? Visibility.Visible : Visibility.Collapsed;

                /// <summary>Re-reads only the run-state fields (next run, issue, running flag, progress) — the cheap periodic refresh, leaving change counts and target availability untouched.</summary>
                public void RefreshRunState()
                {
                        // Both cache flags are cleared before IsSyncRunning is assigned, so the
                        // notifications its setter raises already read a recomputed next run and
                        // issue. Target availability and the volume verdict stay cached, and the
                        // new issue reuses them.
                        _nextRunComputed = false;
                        _issueComputed = false;
                        // The running flag comes from the app-wide BackupStatus, keyed by this
                        // pair's ID.
                        IsSyncRunning = Logic.BackupStatus.Instance.IsRunningPair(SyncPair.ID);
                        RaisePropertyChanged(nameof(Issue));
                        RaisePropertyChanged(nameof(IssueTitle));
                        RaisePropertyChanged(nameof(IssueDetail));
                        RaisePropertyChanged(nameof(IssueDetailVisibility));
                        RaisePropertyChanged(nameof(IssueActionVisibility));
                        RaisePropertyChanged(nameof(IssueActionText));
                        RaisePropertyChanged(nameof(HasReport));
                        RaisePropertyChanged(nameof(ShortStatusText));
                        RaisePropertyChanged(nameof(StatusText));
                        RaisePropertyChanged(nameof(StatusBrush));
                        RaisePropertyChanged(nameof(Health));
                        // Progress values are read from BackupStatus only when these notifications
                        // make the bindings re-read them, so calling this method periodically is
                        // what moves the bar.
                        RaisePropertyChanged(nameof(RunProgressPercent));
                        RaisePropertyChanged(nameof(RunProgressIndeterminate));
                        RaisePropertyChanged(nameof(RunProgressVisibility));
                        RaisePropertyChanged(nameof(RunAgainText));
                        RaisePropertyChanged(nameof(RestoreActionVisibility));
                        RaisePropertyChanged(nameof(IsRunPending));
                        RaisePropertyChanged(nameof(PendingText));
                        RaisePropertyChanged(nameof(PendingVisibility));
                        RaisePropertyChanged(nameof(CanSkipRun));
                        RaisePropertyChanged(nameof(SkipVisibility));
                        RaisePropertyChanged(nameof(IsRunSkipped));
                        RaisePropertyChanged(nameof(SkippedVisibility));
                        RaisePropertyChanged(nameof(NextRun));
                        RaisePropertyChanged(nameof(NextRunText));
                        RaisePropertyChanged(nameof(IsScheduled));
                        RaisePropertyChanged(nameof(IsRunOverdue));
                }

                /// <summary>Drops every cached verdict (next run, target availability, volume state, issue) and re-announces the whole status.</summary>
                public void RefreshStatus()
                {
                        // Clears every cache this class keeps, so the next reads recompute the
                        // issue, next run, destination probe and volume verdict. The first Issue
                        // read afterwards pays for a new filesystem probe.
                        _nextRunComputed = false;
                        _targetAvailableComputed = false;
                        _volumeState = null;
                        _issueComputed = false;
                        RaisePropertyChanged(nameof(Issue));
                        RaisePropertyChanged(nameof(IssueTitle));
                        RaisePropertyChanged(nameof(IssueDetail));
                        RaisePropertyChanged(nameof(IssueDetailVisibility));
                        RaisePropertyChanged(nameof(IssueAction));
                        RaisePropertyChanged(nameof(HasIssueAction));
                        RaisePropertyChanged(nameof(IssueActionVisibility));
                        RaisePropertyChanged(nameof(IssueActionText));
                        RaisePropertyChanged(nameof(Health));
                        RaisePropertyChanged(nameof(StatusText));
                        RaisePropertyChanged(nameof(ShortStatusText));
                        RaisePropertyChanged(nameof(HasReport));
                        RaisePropertyChanged(nameof(StatusBrush));
                        RaisePropertyChanged(nameof(CatchUpVisibility));
                        RaisePropertyChanged(nameof(RunAgainText));
                        RaisePropertyChanged(nameof(RestoreActionVisibility));
                        RaisePropertyChanged(nameof(TargetFreeSpace));
                        RaisePropertyChanged(nameof(DateLastRun));
                        RaisePropertyChanged(nameof(WasSynced));
                        RaisePropertyChanged(nameof(LastRunText));
                        RaisePropertyChanged(nameof(NextRun));
                        RaisePropertyChanged(nameof(IsScheduled));
                        RaisePropertyChanged(nameof(NextRunText));
                        RaisePropertyChanged(nameof(IsRunOverdue));
                        RaisePropertyChanged(nameof(ScheduleSummary));
                        // Scan numbers are only re-announced here; their values change in the
                        // constructor and when a background scan completes.
                        RaisePropertyChanged(nameof(ChangedFilesCount));
                        RaisePropertyChanged(nameof(ChangedFilesLength));
                        RaisePropertyChanged(nameof(ChangedFilesText));
                        RaisePropertyChanged(nameof(IsScanMissing));
                        RaisePropertyChanged(nameof(BackupCountText));
                        RaisePropertyChanged(nameof(ArchiveSizeText));
                        RaisePropertyChanged(nameof(DestinationVolumeText));
                        RaisePropertyChanged(nameof(DestinationVolumeBrush));
                        RaisePropertyChanged(nameof(DestinationVolumeIcon));
                        RaisePropertyChanged(nameof(HasDestinationVolumeInfo));
                }

                #endregion

                #region Construction and scanning

                /// <summary>Wraps an existing persisted pair.</summary>
                public SyncPairViewModel(SyncPair syncPair)
                {
                        // The persisted scan numbers are loaded first so the card shows the last
                        // known count at once. The archive measurement is then started if the pair
                        // needs one.
                        SyncPair = syncPair;
                        LoadPersistedScanResult();
                        EnsureArchiveStats();
                }

                /// <summary>Parameterless constructor for the designer — creates a fresh SyncPair rather than null so design-time binding never fails on an empty row.</summary>
                public SyncPairViewModel()
                {
                        // Nothing is loaded or measured for this row, so it starts with no scan
                        // result.
                        SyncPair = new SyncPair();
                }

                /// <summary>Loads the changed-file count and size of the pair's persisted scan result, when there is one.</summary>
                private void LoadPersistedScanResult()
                {
                        // Any failure while reading the statistics is swallowed, leaving the card
                        // in its not-checked state.
                        try
                        {
                                // The first stored result whose BackupJobID equals this pair's ID
                                // is used. Missing statistics or result lists leave both values
                                // null.
                                MelsaRa.AutoBackup.LibEngine.Configuration.Statistics.ScanResult latest = AppConfig.Settings.Statistics?.ScanResults?.Find(r => r.BackupJobID == SyncPair.ID);
                                if (latest != null)
                                {
                                        // A stored zero count shows as up to date, and a stored
                                        // count of any other value as a changed-files summary.
                                        _changedFilesCount = latest.Count;
                                        _changedFilesLength = latest.Size;
                                }
                        }
                        catch
                        {
                        }
                }

                /// <summary>Starts the archive measurement for a pair that needs one, and announces the new numbers when they arrive.</summary>
                private void EnsureArchiveStats()
                {
                        // A pair that does not need a backfill starts no work.
                        if (!Logic.ArchiveStats.NeedsBackfill(SyncPair))
                                return;
                        // The callback only re-announces the three texts built from the archive
                        // numbers; those texts read the numbers from the pair again when bindings
                        // re-read them.
                        Logic.ArchiveStats.BackfillAsync(SyncPair, () =>
                        {
                                RaisePropertyChanged(nameof(BackupCountText));
                                RaisePropertyChanged(nameof(ArchiveSizeText));
                                RaisePropertyChanged(nameof(ProtectedSummaryText));
                        });
                }

                /// <summary>
                /// Holds the worker of the latest scan. CancelScan clears it, and a clone starts
                /// with it null.
                /// </summary>
                private BackgroundWorker _scanWorker;

                /// <summary>Starts this pair's background preview scan (no files moved) — a no-op while one is already in flight; the result lands in ChangedFilesCount/Length and is added to the persisted scan statistics.</summary>
                public void ScanForChanges()
                {
                        // A call while IsScanRunning is true returns at once.
                        if (IsScanRunning) return;
                        // Without a left path or a destination there is nothing to preview, and
                        // the running flag is not set.
                        if (string.IsNullOrEmpty(SyncPair.Left) || string.IsNullOrEmpty(SyncPair.Right))
                                return;

                        // Set before the worker starts, so ChangedSinceText switches to the
                        // checking text straight away.
                        IsScanRunning = true;

                        _scanWorker = new BackgroundWorker();
                        _scanWorker.DoWork += (s, e) =>
                                {
                                        // IsPreview makes the run produce a plan, and only
                                        // PreviewPlan leaves the worker thread, through e.Result.
                                        SyncEngine sync = new SyncEngine { IsPreview = true };
                                        sync.SetParameter(SyncPair);
                                        // The engine gets a vault key source backed by the
                                        // configured vault key cache directory.
                                        sync.VaultKeySource = new CachedVaultKeySource(new VaultKeyCache(MelsaRa.AutoBackup.LibEngine.Configuration.AppConfig.VaultKeyCacheDirectory));
                                        sync.RunSync();
                                        e.Result = sync.PreviewPlan;
                                };
                        // BackgroundWorker raises this through the synchronization context
                        // captured when RunWorkerAsync was called. When the scan is started from
                        // the UI thread, the notifications below are raised there.
                        _scanWorker.RunWorkerCompleted += (s, e) =>
                                {
                                        // Cleared before the result is checked, so a failed scan
                                        // still leaves the checking state and shows the earlier
                                        // numbers again.
                                        IsScanRunning = false;
                                        // A worker exception or a null plan leaves the old count
                                        // and size in place.
                                        if (e.Error == null && e.Result is SyncPlan plan)
                                        {
                                                // Only copies and overwrites count as changes on the
                                                // card; deletes go to the statistics but not into
                                                // the count. Example: 10 new, 2 updated and 5
                                                // deleted files show as 12.
                                                long count = plan.CountCopy + plan.CountOverwrite;
                                                _changedFilesCount = count;
                                                _changedFilesLength = plan.BytesToCopy;
                                                try // never let a persistence failure take down the refresh itself
                                                {
                                                        // The statistics are updated after the fields, so
                                                        // the card shows the new numbers even when storing
                                                        // them fails.
                                                        AppConfig.Settings.Statistics?.AddScanResult(SyncPair, plan.CountCopy, plan.CountOverwrite, plan.CountDelete, plan.BytesToCopy, DateTime.Now);
                                                }
                                                catch
                                                {
                                                }
                                                RaisePropertyChanged(nameof(ChangedFilesCount));
                                                RaisePropertyChanged(nameof(ChangedFilesLength));
                                                RaisePropertyChanged(nameof(ChangedFilesText));
                                                RaisePropertyChanged(nameof(ChangedSinceText));
                                                RaisePropertyChanged(nameof(IsScanMissing));
                                        }
                                };
                        // DoWork runs on a thread-pool thread, and this call returns at once.
                        _scanWorker.RunWorkerAsync();
                }

                /// <summary>Lets go of the scan worker and marks the scan as no longer running.</summary>
                public void CancelScan()
                {
                        // Dropping the reference and the flag lets the next ScanForChanges call
                        // start a new worker.
                        _scanWorker = null;
                        IsScanRunning = false;
                }

                #endregion

                #region Clone for editing

                /// <summary>Copies this ViewModel around a cloned SyncPair, so an edit that is cancelled never touches the live pair; the copy has no scan worker and no running scan.</summary>
                public object Clone()
                {
                        // MemberwiseClone copies every field, including the cached issue, next
                        // run, target and volume verdicts and the scan numbers. The clone
                        // therefore shows the same status until it is refreshed.
                        SyncPairViewModel clone = (SyncPairViewModel)MemberwiseClone();
                        // The clone gets its own SyncPair, so setters on the clone write only to
                        // the copy.
                        clone.SyncPair = (SyncPair)SyncPair.Clone();
                        // The clone starts without a scan, so its ScanForChanges is not blocked by
                        // the original's running scan.
                        clone._scanWorker = null;
                        clone._isScanRunning = false;
                        return clone;
                }

                #endregion

                #region Smart status — the one verdict behind the color bar, the status text and the dashboard

                /// <summary>The pair's health, derived from its issue: drives the color bar.</summary>
                public UI.Controls.PairHealth Health
                {
                        get
                        {
                                // Health is a coarser grouping of the cached Issue, so the colour
                                // bar always agrees with the status text.
                                switch (Issue)
                                {
                                        case PairIssueKind.Disabled:
                                                return UI.Controls.PairHealth.Disabled;
                                        case PairIssueKind.Running:
                                                return UI.Controls.PairHealth.Running;
                                        case PairIssueKind.SourceMissing:
                                                // A multi-source pair with some sources still
                                                // present is amber, and one with none of its sources
                                                // is red. A single-source pair with a missing source
                                                // has no source left, so it is red.
                                                return AnySourceIsThere ? UI.Controls.PairHealth.Overdue : UI.Controls.PairHealth.Error;
                                        case PairIssueKind.LastRunFailed:
                                        case PairIssueKind.DestinationFull:
                                                return UI.Controls.PairHealth.Error;
                                        case PairIssueKind.WaitingForDrive:
                                        case PairIssueKind.PausedOnBattery:
                                        case PairIssueKind.WaitingForIdle:
                                                return UI.Controls.PairHealth.Waiting;
                                        case PairIssueKind.None:
                                                return UI.Controls.PairHealth.Healthy;
                                        // Issues not listed, such as WrongDrive,
                                        // DestinationUnreachable, LastRunHadErrors, Cancelled,
                                        // NeverRun or Overdue, get the Overdue health.
                                        default:
                                                return UI.Controls.PairHealth.Overdue;
                                }
                        }
                }

                /// <summary>The pair's one status verdict, computed once and cached until the state is refreshed. In order of precedence:
                ///  • Disabled — the user turned it off.
                ///  • Running — this pair's own job is in flight.
                ///  • SourceMissing — a source folder or file is gone.
                ///  • LastRunFailed — the last run hit a fatal error.
                ///  • WaitingForDrive / WrongDrive / DestinationUnreachable — the destination cannot be reached: its drive is not connected, a different volume answers, or the folder is gone.
                ///  • DestinationFull — the last run found the destination out of room.
                ///  • LastRunHadErrors — the last run finished with errors that are not transient.
                ///  • SourceSkipped, Cancelled, FilesSkipped — the last run's other outcomes.
                ///  • PausedOnBattery / WaitingForIdle — a scheduled run is held by the power pause or the idle guard.
                ///  • NeverRun — the pair has never completed a run.
                ///  • Overdue — the schedule says it should have run already.
                ///  • None — healthy.</summary>
                public PairIssueKind Issue
                {
                        get
                        {
                                // The flag marks the cache. IsEnabled, RefreshRunState and
                                // RefreshStatus clear it, and the next read runs ComputeIssue
                                // again.
                                if (!_issueComputed)
                                {
                                        _issue = ComputeIssue();
                                        _issueComputed = true;
                                }
                                return _issue;
                        }
                }

                /// <summary>
                /// _issue is meaningful only while _issueComputed is true.
                /// </summary>
                private bool _issueComputed;
                private PairIssueKind _issue;

                private PairIssueKind ComputeIssue()
                {
                        // The checks return at the first match, so their order is the precedence
                        // listed above; moving one changes which issue wins when several hold.
                        if (!IsEnabled)
                                return PairIssueKind.Disabled;
                        if (IsSyncRunning)
                                return PairIssueKind.Running;
                        // FindMissingSource also stores the path in _missingSourcePath, which
                        // IssueTitle and IssueDetail read. Both read Issue first, so for a
                        // SourceMissing verdict the path comes from the same computation.
                        _missingSourcePath = FindMissingSource();
                        if (!String.IsNullOrEmpty(_missingSourcePath))
                                return PairIssueKind.SourceMissing;
                        if (SyncPair.LastRunOutcome == SyncPair.LastRunOutcomeEnum.Failed)
                                return PairIssueKind.LastRunFailed;
                        // A local destination that cannot be reached: the volume guard tells an absent drive from a different volume in its place.
                        if (!IsTargetAvailable)
                        {
                                // Missing sources have already returned above, so an unavailable
                                // target here points at the destination.
                                if (HasDestinationVolumeInfo)
                                {
                                        switch (VolumeState.State)
                                        {
                                                case DestinationVolumeState.NotConnected:
                                                        return PairIssueKind.WaitingForDrive;
                                                case DestinationVolumeState.WrongVolume:
                                                        return PairIssueKind.WrongDrive;
                                        }
                                }
                                // Remote and network destinations end here, and so do local ones
                                // whose volume is neither absent nor different.
                                return PairIssueKind.DestinationUnreachable;
                        }
                        // A destination shortfall counts only when the run ended with errors or
                        // was cancelled; a shortfall recorded with any other outcome is passed
                        // over.
                        if (SyncPair.LastRunDestinationShortfall > 0 && (SyncPair.LastRunOutcome == SyncPair.LastRunOutcomeEnum.CompletedWithErrors || SyncPair.LastRunOutcome == SyncPair.LastRunOutcomeEnum.Cancelled))
                                return PairIssueKind.DestinationFull;
                        // Transient errors skip this issue and fall through to the checks below.
                        if (SyncPair.LastRunOutcome == SyncPair.LastRunOutcomeEnum.CompletedWithErrors && !LastRunErrorsAreTransient)
                                return PairIssueKind.LastRunHadErrors;
                        if (SyncPair.LastRunOutcome == SyncPair.LastRunOutcomeEnum.CompletedWithWarnings)
                                return PairIssueKind.SourceSkipped;
                        // By this point, Failed, CompletedWithErrors with lasting errors, and
                        // CompletedWithWarnings have all been handled.
                        if (WasCancelled)
                                return PairIssueKind.Cancelled;
                        if (HasSkippedFiles)
                                return PairIssueKind.FilesSkipped;
                        // A scheduled pair whose run is held by the power pause.
                        if (Logic.PowerPause.Instance.IsPaused && SyncPair.Schedule != null && SyncPair.Schedule.Enabled)
                                return PairIssueKind.PausedOnBattery;
                        // A due pair whose run is held by the idle guard.
                        if (Logic.IdleWait.Instance.IsWaiting && SyncPair.Schedule != null && SyncPair.Schedule.Enabled && Logic.BackupAgent.IsPairDue(SyncPair, DateTime.Now))
                                return PairIssueKind.WaitingForIdle;
                        // The power and idle holds come before NeverRun, so a never-run scheduled
                        // pair that is being held reports the hold instead.
                        if (!WasSynced)
                                return PairIssueKind.NeverRun;
                        // IsOverdue counts only pairs with a completed run, which matches NeverRun
                        // having returned just above.
                        if (IsOverdue())
                                return PairIssueKind.Overdue;
                        return PairIssueKind.None;
                }

                /// <summary>
                /// Empty until a computation finds a missing source. It is kept between
                /// computations but read only for a SourceMissing verdict.
                /// </summary>
                private string _missingSourcePath = string.Empty;

                /// <summary>The first missing source, named in the issue detail so the user knows which folder.</summary>
                private string FindMissingSource()
                {
                        try
                        {
                                // For multi-source pairs, Left is not consulted. The first listed
                                // source that is set but absent is returned, and blank entries are
                                // passed over.
                                if (SyncPair.IsMultiSource)
                                {
                                        foreach (PairSource source in SyncPair.SourceFolders)
                                        {
                                                if (source != null && !String.IsNullOrWhiteSpace(source.Path) && !SourceIsThere(source.Path))
                                                {
                                                        return source.Path;
                                                }
                                        }
                                        return string.Empty;
                                }
                                // A single-source pair with an empty Left is not reported missing.
                                if (!String.IsNullOrEmpty(SyncPair.Left) && !SourceIsThere(SyncPair.Left))
                                {
                                        return SyncPair.Left;
                                }
                        }
                        catch
                        {
                        }
                        // A failure during the checks, or finding no missing source, gives the
                        // empty string, which ComputeIssue reads as no missing source.
                        return string.Empty;
                }

                /// <summary>Whether the configured source still exists, as a folder or as a file.</summary>
                private static bool SourceIsThere(string path)
                {
                        // A path counts when it is an existing folder or an existing file, so file
                        // sources are found too.
                        return FileOps.DirectoryExists(path) || FileOps.Exists(path);
                }

                /// <summary>True when at least one configured source still exists.</summary>
                private bool AnySourceIsThere
                {
                        get
                        {
                                try
                                {
                                        if (SyncPair.IsMultiSource)
                                        {
                                                // Null and blank entries never count as present.
                                                return SyncPair.SourceFolders.Exists(s => s != null && !String.IsNullOrWhiteSpace(s.Path) && SourceIsThere(s.Path));
                                        }
                                        return !String.IsNullOrEmpty(SyncPair.Left) && SourceIsThere(SyncPair.Left);
                                }
                                catch
                                {
                                        // A failure counts as no source present, which turns a
                                        // SourceMissing verdict red.
                                        return false;
                                }
                        }
                }

                /// <summary>The destination's drive root as a short display label ("D:" from "D:\Backup\…").</summary>
                private string DestinationRootLabel
                {
                        get
                        {
                                string right = SyncPair.Right ?? string.Empty;
                                if (String.IsNullOrEmpty(right))
                                        return string.Empty;
                                try
                                {
                                        string root = Path.GetPathRoot(right);
                                        // Example: D:\Backup\Photos gives root D:\ and label D:. A
                                        // relative path such as Backup has no root, so the whole
                                        // text is returned.
                                        return string.IsNullOrEmpty(root) ? right : root.TrimEnd('\\');
                                }
                                catch
                                {
                                        return right;
                                }
                        }
                }

                /// <summary>The issue's title — the headline of the status card and the problems list.</summary>
                public string IssueTitle
                {
                        get
                        {
                                switch (Issue)
                                {
                                        case PairIssueKind.Disabled:
                                                return Properties.Resources.SyncStatus_Short_Disabled;
                                        case PairIssueKind.Running:
                                                return Properties.Resources.SyncStatus_Running;
                                        case PairIssueKind.SourceMissing:
                                                // SyncPair.SourceIsFile on the stored path decides
                                                // between the missing-file and missing-folder
                                                // titles.
                                                return SyncPair.SourceIsFile(_missingSourcePath) ? Properties.Resources.Issue_SourceFileMissing_Title : Properties.Resources.Issue_SourceMissing_Title;
                                        case PairIssueKind.LastRunFailed:
                                                return Properties.Resources.SyncStatus_Short_Failed;
                                        case PairIssueKind.WrongDrive:
                                                return Properties.Resources.Issue_WrongDrive_Title;
                                        case PairIssueKind.DestinationFull:
                                                return Properties.Resources.Issue_DestinationFull_Title;
                                        case PairIssueKind.LastRunHadErrors:
                                                return Properties.Resources.Issue_HadErrors_Title;
                                        case PairIssueKind.SourceSkipped:
                                                return Properties.Resources.Issue_SourceSkipped_Title;
                                        case PairIssueKind.FilesSkipped:
                                                // The skipped count uses group separators; for
                                                // example, 1500 reads as 1,500 in an English
                                                // culture.
                                                return String.Format(CultureInfo.CurrentCulture, Properties.Resources.SyncStatus_Short_FilesSkipped, SyncPair.LastRunSkippedCount.ToString("N0", CultureInfo.CurrentCulture));
                                        case PairIssueKind.Cancelled:
                                                return Properties.Resources.SyncStatus_Short_Cancelled;
                                        case PairIssueKind.DestinationUnreachable:
                                                return Properties.Resources.Issue_DestinationUnreachable_Title;
                                        case PairIssueKind.WaitingForDrive:
                                                return Properties.Resources.Issue_WaitingForDrive_Title;
                                        case PairIssueKind.PausedOnBattery:
                                                return Properties.Resources.Issue_PausedOnBattery_Title;
                                        case PairIssueKind.WaitingForIdle:
                                                return Properties.Resources.Issue_WaitingForIdle_Title;
                                        case PairIssueKind.NeverRun:
                                                return Properties.Resources.SyncStatus_NeverSynced;
                                        case PairIssueKind.Overdue:
                                                return Properties.Resources.SyncStatus_Short_Overdue;
                                        default:
                                                // None, and any kind not listed above, lands here,
                                                // worded differently for backup and sync pairs.
                                                return IsBackupMode ? Properties.Resources.SyncStatus_Short_Protected : Properties.Resources.SyncStatus_Short_InSync;
                                }
                        }
                }

                /// <summary>The detail line for the status card; empty when the issue has nothing more to say.</summary>
                public string IssueDetail
                {
                        get
                        {
                                switch (Issue)
                                {
                                        case PairIssueKind.SourceMissing:
                                                return string.Format(CultureInfo.CurrentCulture, Properties.Resources.Issue_SourceMissing_Detail, _missingSourcePath);
                                        case PairIssueKind.LastRunFailed:
                                                // The stored error text is shown when it has
                                                // non-blank content; otherwise the generic failed
                                                // wording is used.
                                                if (!String.IsNullOrWhiteSpace(SyncPair.LastRunError))
                                                        return SyncPair.LastRunError;
                                                return Properties.Resources.SyncStatus_Failed;
                                        case PairIssueKind.WrongDrive:
                                                // Each name falls back when the guard has none: the
                                                // found volume to empty, and the expected one to the
                                                // destination path.
                                                return string.Format(CultureInfo.CurrentCulture, Properties.Resources.Issue_WrongDrive_Detail, VolumeState.Found?.DisplayName ?? string.Empty, VolumeState.Expected?.DisplayName ?? SyncPair.Right ?? string.Empty);
                                        case PairIssueKind.WaitingForDrive:
                                                // Without an expected volume name, the drive root
                                                // label such as D: is named instead.
                                                return string.Format(CultureInfo.CurrentCulture, Properties.Resources.Issue_WaitingForDrive_Detail, VolumeState.Expected?.DisplayName ?? DestinationRootLabel);
                                        case PairIssueKind.DestinationUnreachable:
                                                return string.Format(CultureInfo.CurrentCulture, Properties.Resources.Issue_DestinationUnreachable_Detail, SyncPair.Right ?? string.Empty);
                                        case PairIssueKind.PausedOnBattery:
                                                // The battery-saver reason has its own wording, and
                                                // any other pause reason uses the on-battery
                                                // wording.
                                                return Logic.PowerPause.Instance.Reason == Logic.PowerPauseReason.BatterySaver
                                                                ? Properties.Resources.Issue_PausedBatterySaver_Detail
                                                                : Properties.Resources.Issue_PausedOnBattery_Detail;
                                        case PairIssueKind.WaitingForIdle:
                                                // The required idle time comes from the app-wide
                                                // IdleWait, formatted as a whole number of minutes.
                                                return string.Format(CultureInfo.CurrentCulture, Properties.Resources.Issue_WaitingForIdle_Detail, Logic.IdleWait.Instance.RequiredMinutes.ToString("N0", CultureInfo.CurrentCulture));
                                        case PairIssueKind.DestinationFull:
                                                // The shortfall is positive here because
                                                // ComputeIssue returns DestinationFull only when it
                                                // is above zero, so the cast to ulong keeps its
                                                // value.
                                                return String.Format(CultureInfo.CurrentCulture, Properties.Resources.Issue_DestinationFull_Detail, DestinationRootLabel, Shared.Lib.UI.Converter.Converter.ConvertBytes((ulong)SyncPair.LastRunDestinationShortfall, 2, true) ?? String.Empty);
                                        case PairIssueKind.LastRunHadErrors:
                                                // A run with a report file gets no detail line, so
                                                // IssueDetailVisibility collapses it. Without a
                                                // report, the count, time and example are spelled
                                                // out.
                                                return HasReport ? String.Empty : LastRunErrorDetail;
                                        case PairIssueKind.FilesSkipped:
                                                return string.Format(CultureInfo.CurrentCulture, Properties.Resources.SyncStatus_FilesSkipped, SyncPair.LastRunSkippedCount.ToString("N0", CultureInfo.CurrentCulture));
                                        case PairIssueKind.SourceSkipped:
                                                return Properties.Resources.Issue_SourceSkipped_Detail;
                                        default:
                                                return string.Empty;
                                }
                        }
                }

                /// <summary>True when the detail has something to say — the card and list show the second text line only then.</summary>
                public Visibility IssueDetailVisibility => String.IsNullOrEmpty(IssueDetail) ? Visibility.Collapsed : Visibility.Visible;

                /// <summary>What the one "what should I do" button can do for this issue: edit the sources when one is missing, choose another destination when it cannot be reached or is full, nothing otherwise.</summary>
                public PairIssueAction IssueAction
                {
                        get
                        {
                                // Only source and destination problems offer a button; run
                                // outcomes and waits do not.
                                switch (Issue)
                                {
                                        case PairIssueKind.SourceMissing:
                                                return PairIssueAction.EditSources;
                                        case PairIssueKind.LastRunFailed:
                                        case PairIssueKind.LastRunHadErrors:
                                        case PairIssueKind.FilesSkipped:
                                                return PairIssueAction.None;
                                        case PairIssueKind.WrongDrive:
                                        case PairIssueKind.DestinationUnreachable:
                                                return PairIssueAction.ChooseDestination;
                                        case PairIssueKind.DestinationFull:
                                                return PairIssueAction.ChooseDestination;
                                        default:
                                                return PairIssueAction.None;
                                }
                        }
                }

                /// <summary>
                /// HasIssueAction and IssueActionVisibility both follow IssueAction, which follows
                /// the cached Issue.
                /// </summary>
                public bool HasIssueAction => IssueAction != PairIssueAction.None;

                public Visibility IssueActionVisibility => HasIssueAction ? Visibility.Visible : Visibility.Collapsed;

                /// <summary>The action button's label, fixed per action.</summary>
                public string IssueActionText
                {
                        get
                        {
                                // An action of None gives empty text, and IssueActionVisibility
                                // hides the button in that case.
                                switch (IssueAction)
                                {
                                        case PairIssueAction.ChooseDestination:
                                                return Properties.Resources.Issue_Action_ChooseDestination;
                                        case PairIssueAction.EditSources:
                                                return Properties.Resources.Issue_Action_EditSources;
                                        default:
                                                return String.Empty;
                                }
                        }
                }

                #region Footer + Common Tool

                /// <summary>True when a scheduled pair that has run before has gone more than twice its period without a run.
                /// Period per pattern:
                ///  • Continuous: the scheduler's continuous safety net.
                ///  • Monthly: 31 days.
                ///  • Weekly: 7 days.
                ///  • Hourly: the chosen interval in minutes (60 when none is set).
                ///  • Daily: 24 hours.</summary>
                private bool IsOverdue()
                {
                        Scheduling schedule = SyncPair.Schedule;
                        // Without an enabled schedule, nothing is ever overdue.
                        if (schedule == null || !schedule.Enabled)
                                return false;
                        if (!WasSynced)
                                return false; // a pair that has never run is reported as NeverRun, not Overdue
                        TimeSpan cutoff;
                        switch (schedule.Recurrence)
                        {
                                case Scheduling.RecurrencePattern.Continuous:
                                        cutoff = ScheduleCalculator.ContinuousSafetyNet;
                                        break;
                                case Scheduling.RecurrencePattern.Monthly:
                                        cutoff = TimeSpan.FromDays(31);
                                        break;
                                case Scheduling.RecurrencePattern.Weekly:
                                        cutoff = TimeSpan.FromDays(7);
                                        break;
                                case Scheduling.RecurrencePattern.Hourly:
                                        // A zero or negative interval falls back to
                                        // ScheduleCalculator.DefaultIntervalMinutes.
                                        cutoff = TimeSpan.FromMinutes(schedule.IntervalMinutes > 0 ? schedule.IntervalMinutes : ScheduleCalculator.DefaultIntervalMinutes);
                                        break;
                                default:
                                        cutoff = TimeSpan.FromDays(1);
                                        break;
                        }
                        // The gap since the last completed run must exceed twice the period.
                        // Example: a daily pair last run 49 hours ago is overdue (more than 48
                        // hours), but at 47 hours it is not. An hourly pair with a 15-minute
                        // interval turns overdue after 30 minutes.
                        return (DateTime.Now - SyncPair.DateLastRun) > TimeSpan.FromTicks(cutoff.Ticks * 2);
                }

                /// <summary>The color bar's brush, by health: grey when disabled, blue while running, muted while waiting, red on an error, amber when overdue, green when healthy.</summary>
                public Brush StatusBrush
                {
                        get
                        {
                                // The brush follows Health, so it changes only when Issue is
                                // recomputed.
                                switch (Health)
                                {
                                        case UI.Controls.PairHealth.Disabled:
                                                return BrushFromKey("AutoBackup_DarkGrey_Brush");

                                        case UI.Controls.PairHealth.Running:
                                                return BrushFromKey("AutoBackup_Blue_Brush");

                                        case UI.Controls.PairHealth.Waiting:
                                                return BrushFromKey("TextMutedBrush");

                                        case UI.Controls.PairHealth.Error:
                                                return BrushFromKey("CheckedRedBrush");

                                        case UI.Controls.PairHealth.Overdue:
                                                return BrushFromKey("StatusWarningBrush");

                                        default:
                                                return BrushFromKey("AutoBackup_Green_Brush");
                                }
                        }
                }

                private static Brush BrushFromKey(string key)
                {
                        // Falls back to gray when there is no current Application or the key is
                        // missing or not a Brush.
                        return (Application.Current?.TryFindResource(key) as Brush) ?? Brushes.Gray;
                }

                #endregion

                #region Destination-drive presence

                /// <summary>Whether the destination can be reached, cached so repeated refreshes pay the filesystem probe once — cleared by RefreshStatus.</summary>
                private bool _targetAvailableComputed;
                private bool _targetAvailable;

                /// <summary>True when a source exists and the destination can be reached.</summary>
                private bool ComputeTargetAvailable()
                {
                        try
                        {
                                // No destination path means unavailable, which ComputeIssue
                                // reports as DestinationUnreachable.
                                if (String.IsNullOrEmpty(SyncPair.Right))
                                        return false;
                                // A multi-source pair has no single left path: reachable when at least one source exists and the destination answers.
                                if (SyncPair.IsMultiSource)
                                {
                                        bool anySource = false;
                                        // The loop stops at the first present source, and blank
                                        // entries are skipped.
                                        foreach (PairSource source in SyncPair.SourceFolders)
                                        {
                                                if (source != null && !String.IsNullOrWhiteSpace(source.Path) && SourceIsThere(source.Path))
                                                {
                                                        anySource = true;
                                                        break;
                                                }
                                        }
                                        // Multi-source pairs use TargetReachable, which also
                                        // accepts a remote destination or a not-yet-created folder
                                        // on a present drive.
                                        return anySource && TargetReachable(SyncPair.Right);
                                }
                                // Single-source pairs need the source to exist and the destination
                                // to be an existing folder according to FileOps.DirectoryExists.
                                return !String.IsNullOrEmpty(SyncPair.Left) && SourceIsThere(SyncPair.Left) && FileOps.DirectoryExists(SyncPair.Right);
                        }
                        catch
                        {
                                // Any failure counts as unavailable.
                                return false;
                        }
                }

                /// <summary>Reachable when the destination is remote, when the folder exists, or otherwise when its drive root exists.</summary>
                private static bool TargetReachable(string path)
                {
                        try
                        {
                                // Remote destinations count as reachable without any probe.
                                if (DestinationStorage.IsRemote(path))
                                        return true;
                                if (FileOps.DirectoryExists(path))
                                        return true;
                                string root = Path.GetPathRoot(path);
                                // Example: E:\Backup\New does not exist yet but E:\ does, so it
                                // counts as reachable; with no drive E: it does not.
                                return !String.IsNullOrEmpty(root) && FileOps.DirectoryExists(root);
                        }
                        catch
                        {
                                return false;
                        }
                }

                #endregion

                #endregion
        }


}
