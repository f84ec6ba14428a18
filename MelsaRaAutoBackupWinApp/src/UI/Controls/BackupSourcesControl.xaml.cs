/*
 * Builds the list of backup-source rows shown by the embedded Picker and measures how many files
 * and bytes each row covers. Refresh rebuilds the rows from known profile folders, app-data
 * folders, OneDrive accounts and configured backup jobs, and drops repeats by trimmed,
 * case-insensitive path before calling RefreshCounts. RefreshCounts fills each row's figures from
 * job results or the in-memory size cache, updates scan indicators and starts background walks for
 * paths whose measure is missing, stale or forced. Each walk's continuation runs on the captured
 * synchronization context, where it stores the result in memory and in FolderMeasureCache and
 * reapplies the counts. Picker events are raised again as this control's own events, and Selected
 * changes on rows are merged into one SelectionChanged per dispatcher pass.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.Windows;
using MelsaRa.AutoBackup.WinApp.Logic;
using MelsaRa.AutoBackup.WinApp.ViewModels;
using MelsaRa.Shared.Lib.DiskControls;
using MelsaRa.Shared.Lib.DiskControls.FileBackup;
using MelsaRa.Shared.Lib.Base.FileEx;
using WpfControls = System.Windows.Controls;
using ResX = MelsaRa.AutoBackup.WinApp.Properties.Resources;
using ResCore = MelsaRa.Shared.Lib.DiskControls.Properties.Resources;

namespace MelsaRa.AutoBackup.WinApp.UI.Controls
{
    public partial class BackupSourcesControl : WpfControls.UserControl
    {
        /// <summary>
        /// Rows bound as Picker.ItemsSource. Every item enters through Add, so it carries the
        /// PropertyChanged handler that Refresh detaches again before clearing.
        /// </summary>
        private readonly ObservableCollection<BackupSourceItem> _items = new();

        /// <summary>
        /// When false, Refresh adds no suggested folders or accounts and lists only configured
        /// backup jobs.
        /// </summary>
        public bool ShowSuggestions { get; private set; } = true;

        /// <summary>
        /// Each of these is raised again from the matching Picker event, with this control as
        /// sender; the constructor does the wiring.
        /// </summary>
        public event EventHandler? AddFolderRequested;
        public event EventHandler? AddFilesRequested;
        public event EventHandler<BackupSourceItem>? RemoveRequested;
        /// <summary>
        /// Raised at most once per dispatcher pass, at Background priority, however many rows
        /// change Selected in that pass.
        /// </summary>
        public event EventHandler? SelectionChanged;
        public event EventHandler? RefreshRequested;
        public event EventHandler? CancelRequested;
        /// <summary>
        /// Raised after a background size walk finishes without fault and its result has been
        /// applied to the rows.
        /// </summary>
        public event EventHandler? MeasuredSizesChanged;

        /// <summary>
        /// True while a SelectionChanged is already queued on the dispatcher, so further selection
        /// changes before it runs queue nothing more.
        /// </summary>
        private bool _selectionNotificationQueued;

        // Paths currently being scanned by the job engine.
        private readonly HashSet<string> _jobScanningPaths = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Counts only the size walks started by StartSizeScan; paths marked through
        /// SetScanningPaths do not affect it.
        /// </summary>
        public bool IsMeasuring => _sizeScanning.Count > 0;

        /// <summary>
        /// Passes straight through to the Picker's own scanning flag.
        /// </summary>
        public bool IsScanning
        {
            get => Picker.IsScanning;
            set => Picker.IsScanning = value;
        }

        /// <summary>
        /// Hides the view switch and turns suggestions off, so the next Refresh lists backup jobs
        /// only. The rows themselves change only when Refresh is called afterwards.
        /// </summary>
        public void ConfigureAsPlainFolderList(string emptyTitle, string emptyText)
        {
            ShowSuggestions = false;
            Picker.ViewMode = BackupSourceViewMode.List;
            Picker.ShowViewSwitch = false;
            Picker.EmptyStateTitle = emptyTitle;
            Picker.EmptyStateText = emptyText;
            Picker.SelectionHint = ResX.Sync_Source_SelectionHint;
        }

        /// <summary>Shows grouped suggestions with a view switch.</summary>
        public void ConfigureAsSuggestionCatalog()
        {
            ShowSuggestions = true;
            Picker.ViewMode = BackupSourceViewMode.Grouped;
            Picker.ShowViewSwitch = true;
            // ClearValue brings back the Picker's default empty-state texts rather than keeping
            // those set by ConfigureAsPlainFolderList.
            Picker.ClearValue(BackupSourcePicker.EmptyStateTitleProperty);
            Picker.ClearValue(BackupSourcePicker.EmptyStateTextProperty);
            Picker.SelectionHint = ResCore.BackupSource_SelectionHint;
        }

        public BackupSourcesControl()
        {
            InitializeComponent();
            // Bound once here, so later Add and Clear calls on the collection reach the Picker
            // without rebinding.
            Picker.ItemsSource = _items;
            Picker.AddFolderRequested += (_, _) => AddFolderRequested?.Invoke(this, EventArgs.Empty);
            Picker.AddFilesRequested += (_, _) => AddFilesRequested?.Invoke(this, EventArgs.Empty);
            Picker.RemoveRequested += (_, e) =>
            {
                // Remove requests whose source is not a BackupSourceItem are dropped.
                if (e?.Source is BackupSourceItem item)
                {
                    RemoveRequested?.Invoke(this, item);
                }
            };
            Picker.RefreshRequested += (_, _) => RefreshRequested?.Invoke(this, EventArgs.Empty);
            Picker.CancelRequested += (_, _) => CancelRequested?.Invoke(this, EventArgs.Empty);
            Picker.RemoveSelectedRequested += (_, _) =>
            {
                // The selection is copied with ToList before any event is raised, because handlers
                // can remove rows while the loop runs; rows with CanRemove false are skipped.
                foreach (var item in Picker.SelectedSources.OfType<BackupSourceItem>().Where(i => i.CanRemove).ToList())
                {
                    RemoveRequested?.Invoke(this, item);
                }
            };
            Picker.OneDriveExclusiveHint = ResX.Picker_OneDrive_ExclusiveHint;
            // Sets the initial stats for the still-empty list.
            Picker.UpdateStats();
        }

        /// <summary>
        /// Rebuilds every row from scratch. Handlers are detached first, so the discarded items no
        /// longer report selection changes to this control.
        /// </summary>
        public void Refresh()
        {
            foreach (var item in _items)
            {
                item.PropertyChanged -= OnItemPropertyChanged;
            }

            _items.Clear();
            // Paths already listed, trimmed of trailing separators and compared ignoring case. The
            // first source to claim a path wins, so a suggestion takes precedence over a backup
            // job with the same path.
            var normalized = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (ShowSuggestions)
            {
                // Known folders marked as cloud-moved candidates that exist under a OneDrive
                // account. They are gathered into one group row further down instead of being
                // listed singly.
                var fileMovedCandidates = new List<PairSource>();
                foreach (var folder in DefaultBackupFolders.GetMyFilesKnownFolders())
                {
                    if (folder.IsCloudMovedCandidate
                        && !string.IsNullOrWhiteSpace(folder.Path)
                        && folder.Path.DirectoryExists()
                        && CloudFolderCollection.IsUnderOneDriveAccount(folder.Path))
                    {
                        fileMovedCandidates.Add(new PairSource(folder.Path, folder.IncludeSubfolders, false));
                    }
                }

                BackupSourceItem? profileRoot = null;
                // Second pass over the same known folders. Folders under a OneDrive account are
                // skipped here, as are blank, missing and already listed paths.
                foreach (var folder in DefaultBackupFolders.GetMyFilesKnownFolders())
                {
                    if (string.IsNullOrWhiteSpace(folder.Path)
                        || !folder.Path.DirectoryExists()
                        || CloudFolderCollection.IsUnderOneDriveAccount(folder.Path)
                        || !normalized.Add(Normalize(folder.Path)))
                    {
                        continue;
                    }

                    // The profile root is held back and added only after the app-data group, so it
                    // comes later in the list than the library rows.
                    if (IsUserProfileRoot(folder.Path))
                    {
                        profileRoot = new BackupSourceItem(
                            ResX.Picker_ProfileFiles_Title,
                            folder.Path,
                            BackupSourceItem.SourceGroup.Common,
                            folder.IncludeSubfolders);
                        profileRoot.Category = BackupSourceItem.SortCategory.ProfileFiles;
                        continue;
                    }

                    var library = new BackupSourceItem(
                        KnownFolderDisplayName(folder.Path),
                        folder.Path,
                        BackupSourceItem.SourceGroup.Common,
                        folder.IncludeSubfolders);
                    // Known folders that are not libraries share the ProfileFiles category with
                    // the profile root.
                    library.Category = folder.IsLibrary
                        ? BackupSourceItem.SortCategory.Library
                        : BackupSourceItem.SortCategory.ProfileFiles;
                    Add(library);
                }

                // Existing app-data sources are merged into a single group row; missing or blank
                // ones are left out.
                var appDataSources = UserFilesSourceBuilder.GetAppDataSources();
                var appDataExisting = new List<PairSource>();
                foreach (var src in appDataSources)
                {
                    if (!string.IsNullOrWhiteSpace(src.Path) && src.Path.DirectoryExists())
                    {
                        appDataExisting.Add(src);
                    }
                }

                if (appDataExisting.Count > 0)
                {
                    foreach (var src in appDataExisting)
                    {
                        // Marking each app-data path as taken keeps a backup job on the same
                        // folder from adding a second row.
                        normalized.Add(Normalize(src.Path));
                    }

                    var appDataRoot = string.Empty;
                    // If resolving the parent throws, the root stays empty and the group row is
                    // still created.
                    try
                    {
                        appDataRoot = Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData))?.FullName
                            ?? string.Empty;
                    }
                    catch
                    {
                        // ignore
                    }

                    var appDataItem = new BackupSourceItem(
                        ResX.Picker_AppData_Title,
                        appDataExisting,
                        BackupSourceItem.SourceGroup.Common,
                        AppDataIcon,
                        appDataRoot);
                    appDataItem.Category = BackupSourceItem.SortCategory.AppData;
                    Add(appDataItem);
                }

                if (profileRoot != null)
                {
                    Add(profileRoot);
                }

                // The first account, in the order returned, that contains at least one moved
                // candidate becomes the host. Its path drives exclusivity and ordering below.
                var accounts = CloudFolderCollection.GetOneDriveAccounts();
                OneDriveAccount? kfmWinner = null;
                string? kfmHostAccountPath = null;
                if (fileMovedCandidates.Count > 0)
                {
                    foreach (var acc in accounts)
                    {
                        if (string.IsNullOrWhiteSpace(acc?.Path))
                        {
                            continue;
                        }

                        if (fileMovedCandidates.Exists(c => IsUnder(c.Path, acc.Path!)))
                        {
                            kfmWinner = acc;
                            kfmHostAccountPath = acc.Path;
                            break;
                        }
                    }
                }

                // The host account's label is given to the moved group as its SortKeyOverride.
                var kfmLabel = kfmWinner != null ? OneDriveAccountLabel(kfmWinner) : null;

                if (fileMovedCandidates.Count > 0)
                {
                    // When a host exists, both this group and the host account row are exclusive,
                    // so OnItemPropertyChanged lets only one of the two be selected. Without a
                    // host the group is not exclusive and its root path is null.
                    var movedItem = new BackupSourceItem(
                        ResX.Picker_MovedFolders_Title,
                        fileMovedCandidates,
                        BackupSourceItem.SourceGroup.OneDrive,
                        null,
                        kfmHostAccountPath)
                    {
                        IsExclusiveChoice = kfmHostAccountPath != null,
                        SortKeyOverride = kfmLabel,
                    };

                    Add(movedItem);
                }

                var ordered = accounts;
                if (kfmHostAccountPath != null)
                {
                    // OrderByDescending on a bool puts the host first, and because LINQ ordering
                    // is stable the rest keep their order: accounts A, B (host), C become B, A, C.
                    ordered = accounts
                        .OrderByDescending(a => a != null
                            && !string.IsNullOrWhiteSpace(a.Path)
                            && string.Equals(Normalize(a.Path!), Normalize(kfmHostAccountPath), StringComparison.OrdinalIgnoreCase))
                        .ToList();
                }

                foreach (var acc in ordered)
                {
                    if (acc is null || string.IsNullOrWhiteSpace(acc.Path))
                    {
                        continue;
                    }

                    // Missing folders and already listed paths are skipped. Adding the account
                    // root to normalized also stops a backup job on that root from repeating it.
                    if (!acc.Path.DirectoryExists() || !normalized.Add(Normalize(acc.Path)))
                    {
                        continue;
                    }

                    var item = new BackupSourceItem(
                        OneDriveAccountLabel(acc),
                        acc.Path,
                        BackupSourceItem.SourceGroup.OneDrive,
                        includeSubfolders: true);
                    // Only the host account row is exclusive; other account rows can be selected
                    // together with anything.
                    item.IsExclusiveChoice = kfmHostAccountPath != null
                        && string.Equals(Normalize(acc.Path!), Normalize(kfmHostAccountPath), StringComparison.OrdinalIgnoreCase);

                    Add(item);
                }
            }

            // Backup jobs are listed in both modes. A job whose source is already shown is
            // skipped, and so is a second job on the same source.
            foreach (var job in AppConfig.Settings.BackupJobs)
            {
                if (job is null
                    || string.IsNullOrWhiteSpace(job.Source)
                    || !normalized.Add(Normalize(job.Source)))
                {
                    continue;
                }

                Add(new BackupSourceItem(job.DisplayPath, job));
            }

            // The Picker is refreshed before the counts. RefreshCounts then also starts size walks
            // for any new paths.
            Picker.Refresh();
            RefreshCounts();
        }

        /// <summary>
        /// Looked up on every access. The type is nullable, so the app-data row can end up with no
        /// icon.
        /// </summary>
        private static ImageSource? AppDataIcon => SyncModeInfo.FindIcon("Icon.Source.AppData");

        private static string OneDriveAccountLabel(OneDriveAccount acc)
        {
            var leaf = Path.GetFileName(acc.Path!.TrimEnd('\\', '/'));
            if (!string.IsNullOrWhiteSpace(leaf))
            {
                return leaf;
            }

            if (!string.IsNullOrWhiteSpace(acc.DisplayName))
            {
                return acc.DisplayName!;
            }

            return "OneDrive";
        }

        /// <summary>
        /// Outside the user profile the library display name is used. Inside it, RemoveParent on
        /// the trimmed path supplies the label, and the display name is the fallback when that
        /// result is blank.
        /// </summary>
        private static string KnownFolderDisplayName(string path)
        {
            if (!DefaultBackupFolders.IsPathInUserProfile(path))
            {
                return DefaultBackupFolders.GetDisplayName(path);
            }

            var relative = Normalize(path).RemoveParent();
            return string.IsNullOrWhiteSpace(relative)
                ? DefaultBackupFolders.GetDisplayName(path)
                : relative;
        }

        /// <summary>
        /// Every row has to pass through here so its selection changes reach OnItemPropertyChanged;
        /// Refresh relies on this when it detaches the handlers.
        /// </summary>
        private void Add(BackupSourceItem item)
        {
            item.PropertyChanged += OnItemPropertyChanged;
            _items.Add(item);
        }

        /// <summary>
        /// Only changes to Selected matter here; all other row property changes are ignored.
        /// </summary>
        private void OnItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(BackupSourceItem.Selected))
            {
                return;
            }

            // Exclusive entries: only one can be selected at a time. Selecting one
            // deselects the others; the batched notification below covers both.
            if (sender is BackupSourceItem changedItem
                && changedItem.IsExclusiveChoice
                && changedItem.Selected == true)
            {
                // A snapshot is iterated because setting other.Selected can raise this handler
                // again while the loop is still running.
                foreach (var other in new List<BackupSourceItem>(_items))
                {
                    if (!ReferenceEquals(other, changedItem)
                        && other.IsExclusiveChoice
                        && other.Selected == true)
                    {
                        other.Selected = false;
                    }
                }
            }

            // Merges notifications. For example, selecting an exclusive row that clears another
            // produces two Selected changes but only one queued SelectionChanged.
            if (_selectionNotificationQueued)
            {
                return;
            }

            _selectionNotificationQueued = true;
            // Background priority runs after input and render work, so the event fires once the
            // current burst of selection changes has settled.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _selectionNotificationQueued = false;
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// The order matters. Counts are applied before stats and indicators because
        /// UpdateScanIndicators shows the working state only for rows without a FilesCount.
        /// StartSizeScan applies counts again once persisted measures have been loaded.
        /// </summary>
        public void RefreshCounts()
        {
            ApplyCounts();
            Picker.UpdateStats();
            UpdateScanIndicators();
            StartSizeScan();
        }

        /// <summary>
        /// Sets FilesCount, FilesLength and the online-only figures for every row. An enabled job
        /// with a ChangedFilesCount takes precedence over the in-memory size cache, and its figures
        /// are also persisted.
        /// </summary>
        private void ApplyCounts()
        {
            foreach (var item in _items)
            {
                if (item.IsGroup)
                {
                    // The totals stay null until some member path has a measure, so an unmeasured
                    // group shows no count rather than zero.
                    long? totalCount = null;
                    long? totalLength = null;
                    long groupOnlineCount = 0;
                    long groupOnlineLength = 0;
                    var anyMeasured = false;

                    foreach (var pair in item.GroupPaths)
                    {
                        if (string.IsNullOrWhiteSpace(pair.Path))
                        {
                            continue;
                        }

                        var job = AppConfig.Settings.BackupJobs.FindExistingFolder(pair.Path);
                        if (job != null && job.Enabled && job.ChangedFilesCount != null)
                        {
                            anyMeasured = true;
                            // Online-only files are added to the changed files. For example, 40
                            // changed files of 1,000 bytes plus 5 online-only files of 200 bytes
                            // give 45 files and 1,200 bytes.
                            var jobCount = job.ChangedFilesCount.GetValueOrDefault() + job.OnlineOnlyFilesCount;
                            var jobLength = job.ChangedFilesLength.GetValueOrDefault() + job.OnlineOnlyFilesLength;
                            totalCount = (totalCount ?? 0) + jobCount;
                            totalLength = (totalLength ?? 0) + jobLength;
                            groupOnlineCount += job.OnlineOnlyFilesCount;
                            groupOnlineLength += job.OnlineOnlyFilesLength;
                            // Writing the job's figures to the persisted cache lets a later
                            // StartSizeScan load them when memory holds no entry.
                            PersistMeasure(pair.Path, pair.IncludeSubfolders, jobCount, jobLength, job.OnlineOnlyFilesCount, job.OnlineOnlyFilesLength);
                            continue;
                        }

                        if (_sizeCache.TryGetValue(Normalize(pair.Path), out var measured))
                        {
                            anyMeasured = true;
                            totalCount = (totalCount ?? 0) + measured.Count;
                            totalLength = (totalLength ?? 0) + measured.Bytes;
                            groupOnlineCount += measured.OnlineCount;
                            groupOnlineLength += measured.OnlineBytes;
                        }
                    }

                    var newCount = anyMeasured ? totalCount : null;
                    // An existing group count is kept when nothing is measured now. The row is
                    // updated only when a new count exists or the row has no count yet, and in the
                    // second case its online figures are reset to the accumulated zeros.
                    if (newCount != null || item.FilesCount == null)
                    {
                        item.FilesCount = newCount;
                        item.FilesLength = anyMeasured ? totalLength : null;
                        item.OnlineOnlyCount = groupOnlineCount;
                        item.OnlineOnlyLength = groupOnlineLength;
                    }

                    continue;
                }

                // Single rows use the same priority: an enabled and measured job first, then the
                // size cache, otherwise no value.
                var jobSingle = AppConfig.Settings.BackupJobs.FindExistingFolder(item.SourcePath);
                long? count;
                long? length;
                long onlineCount = 0;
                long onlineLength = 0;
                if (jobSingle != null && jobSingle.Enabled && jobSingle.ChangedFilesCount != null)
                {
                    onlineCount = jobSingle.OnlineOnlyFilesCount;
                    onlineLength = jobSingle.OnlineOnlyFilesLength;
                    count = jobSingle.ChangedFilesCount.GetValueOrDefault() + onlineCount;
                    length = jobSingle.ChangedFilesLength.GetValueOrDefault() + onlineLength;
                    PersistMeasure(item.SourcePath, item.IncludeSubfolders, count ?? 0, length ?? 0, onlineCount, onlineLength);
                }
                else if (_sizeCache.TryGetValue((Normalize(item.SourcePath)), out var measured))
                {
                    count = measured.Count;
                    length = measured.Bytes;
                    onlineCount = measured.OnlineCount;
                    onlineLength = measured.OnlineBytes;
                }
                else
                {
                    count = null;
                    length = null;
                }

                // Keep the last good value while measuring.
                if (count == null && item.FilesCount != null)
                {
                    continue;
                }

                // Reached when a new count exists or the row had none. An unmeasured row therefore
                // ends up with null counts and zero online figures.
                item.FilesCount = count;
                item.FilesLength = length;
                item.OnlineOnlyCount = onlineCount;
                item.OnlineOnlyLength = onlineLength;
            }
        }

        /// <summary>Sets the paths the job engine is currently scanning.</summary>
        public void SetScanningPaths(IEnumerable<string> paths)
        {
            // Replaces the set rather than merging into it, so a null or empty sequence clears
            // every job-engine scan mark.
            _jobScanningPaths.Clear();
            if (paths != null)
            {
                foreach (var p in paths)
                {
                    if (!string.IsNullOrEmpty(p))
                    {
                        // Stored trimmed, so lookups match the keys that UpdateScanIndicators
                        // builds from row paths.
                        _jobScanningPaths.Add(Normalize(p));
                    }
                }
            }
            UpdateScanIndicators();
        }

        /// <summary>
        /// A row shows IsScanRunning only while its path is being scanned by the job engine or by a
        /// size walk and it has no FilesCount yet.
        /// </summary>
        private void UpdateScanIndicators()
        {
            foreach (var item in _items)
            {
                if (item.IsGroup)
                {
                    // Group is "scanning" if any constituent path is being worked on —
                    // either by the job engine or by the passive folder measure.
                    var groupActive = false;
                    foreach (var pair in item.GroupPaths)
                    {
                        var key = Normalize(pair.Path);
                        if (_jobScanningPaths.Contains(key) || _sizeScanning.Contains(key))
                        {
                            groupActive = true;
                            break;
                        }
                    }

                    // The live work indicator only shows for rows without a
                    // measured count yet — same rule as single paths.
                    item.IsScanRunning = groupActive && !item.FilesCount.HasValue;
                    continue;
                }

                // Compared after trimming trailing separators and ignoring case, so C:\Data\
                // matches C:\data.
                var normalized = Normalize(item.SourcePath);
                var active = _jobScanningPaths.Contains(normalized) || _sizeScanning.Contains(normalized);
                item.IsScanRunning = active && !item.FilesCount.HasValue;
            }
        }

        /// <summary>
        /// Measured results for this session, keyed by trimmed path and filled from persisted cache
        /// hits and finished walks.
        /// </summary>
        private readonly Dictionary<string, FolderSize> _sizeCache = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Keys of size walks in progress. A key in this set is neither requested nor started again
        /// until its walk ends.
        /// </summary>
        private readonly HashSet<string> _sizeScanning = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Set by InvalidateSizes and consumed by the next StartSizeScan, which then walks every
        /// path regardless of cache age.
        /// </summary>
        private bool _forceSizeRemeasure;

        /// <summary>Drops cached folder sizes and forces a fresh measure.</summary>
        public void InvalidateSizes()
        {
            // Clearing the row figures to null lets ApplyCounts fill them afresh and lets
            // UpdateScanIndicators mark them as working.
            _sizeCache.Clear();
            _forceSizeRemeasure = true;
            foreach (var item in _items)
            {
                item.FilesCount = null;
                item.FilesLength = null;
                item.OnlineOnlyCount = 0;
                item.OnlineOnlyLength = 0;
            }

            RefreshCounts();
        }

        /// <summary>
        /// Decides which paths need a background walk and starts those walks. Paths come from every
        /// row, including group members, and from every enabled backup job.
        /// </summary>
        private void StartSizeScan()
        {
            // Read and reset together, so only a single scan pass is forced.
            var force = _forceSizeRemeasure;
            _forceSizeRemeasure = false;

            var toScan = new List<(string path, bool inc, bool isFile)>();
            void Request(string? path, bool inc, bool isFile)
            {
                if (string.IsNullOrWhiteSpace(path))
                {
                    return;
                }

                var key = Normalize(path);
                if (string.IsNullOrEmpty(key))
                {
                    return;
                }

                // Paths that are already being walked are left alone, even in a forced pass.
                if (_sizeScanning.Contains(key))
                {
                    return;
                }

                var alreadyInMemory = _sizeCache.ContainsKey(key);
                DateTime? lastAt = null;

                // Persisted measures are loaded into memory only when the pass is not forced and
                // memory holds nothing yet. The stored timestamp then decides whether the path is
                // stale.
                if (!force && !alreadyInMemory
                    && FolderMeasureCache.TryGet(path, inc, out var persisted, out var persistedAt))
                {
                    _sizeCache[key] = new FolderSize
                    {
                        Count = persisted.Count,
                        Bytes = persisted.Bytes,
                        OnlineCount = persisted.OnlineCount,
                        OnlineBytes = persisted.OnlineBytes
                    };
                    lastAt = persistedAt;
                }

                // A forced pass queues every path that is not already walking, whatever the caches
                // hold.
                if (force)
                {
                    toScan.Add((path, inc, isFile));
                    return;
                }

                // Already measured in this session.
                if (alreadyInMemory)
                {
                    return;
                }

                // No persisted entry was found, so the path has to be walked.
                if (lastAt == null)
                {
                    toScan.Add((path, inc, isFile));
                    return;
                }

                // A fresh persisted measure skips the walk. If FreshWindow were ten minutes, a
                // measure stored five minutes ago would be reused, while one from twenty minutes
                // ago would be shown and also walked again.
                if (DateTime.UtcNow - lastAt.Value < FolderMeasureCache.FreshWindow)
                {
                    return;
                }

                toScan.Add((path, inc, isFile));
            }
            foreach (var item in _items)
            {
                if (item.IsGroup)
                {
                    foreach (var pair in item.GroupPaths)
                    {
                        Request(pair.Path, pair.IncludeSubfolders, isFile: false);
                    }
                }
                else
                {
                    Request(item.SourcePath, item.IncludeSubfolders, item.IsFile);
                }
            }
            // A job path shared with a row can be queued twice here; the _sizeScanning check below
            // starts it only once.
            foreach (var job in AppConfig.Settings.BackupJobs.FindAll(p => p.Enabled))
            {
                if (job is not null)
                {
                    Request(job.SourcePath, job.IncludeSubfolders, job.IsFile);
                }
            }

            // Apply any cache hits to the rows first; the walk below only
            // refreshes paths that need it.
            ApplyCounts();

            foreach (var (path, inc, isFile) in toScan)
            {
                var key = Normalize(path);
                // Add returns false for a path that is already walking, which also drops
                // duplicates queued above.
                if (!_sizeScanning.Add(key))
                {
                    continue;
                }

                // Copies for the lambda. The key is captured as well, so the continuation removes
                // the right entry.
                var capturedPath = path;
                var capturedInc = inc;
                var capturedIsFile = isFile;
                // The walk runs on the thread pool. FromCurrentSynchronizationContext requires a
                // current context, as on the UI thread, and the continuation uses it to touch rows
                // and raise events.
                _ = Task.Run(() => WalkSize(capturedPath, capturedInc, capturedIsFile))
                       .ContinueWith(t =>
                       {
                           // Removed first, so IsMeasuring and the indicators treat the walk as
                           // finished whether it succeeded or faulted.
                           _sizeScanning.Remove(key);
                           if (t.IsFaulted)
                           {
                               // Failure: leave the cached value in place, just
                               // refresh the UI badge (the "working" indicator
                               // may need to clear).
                               UpdateScanIndicators();
                               return;
                           }

                           // On success the result is kept in memory and persisted. Counts,
                           // indicators and stats are then refreshed before MeasuredSizesChanged
                           // is raised.
                           _sizeCache[key] = t.Result;
                           FolderMeasureCache.Set(capturedPath, capturedInc,
                               new FolderMeasure.Result
                               {
                                   Count = t.Result.Count,
                                   Bytes = t.Result.Bytes,
                                   OnlineCount = t.Result.OnlineCount,
                                   OnlineBytes = t.Result.OnlineBytes,
                               });
                           ApplyCounts();
                           UpdateScanIndicators();
                           Picker.UpdateStats();
                           MeasuredSizesChanged?.Invoke(this, EventArgs.Empty);
                       }, TaskScheduler.FromCurrentSynchronizationContext());
            }

            // Marks rows whose walks have just started as working.
            UpdateScanIndicators();
        }


        /// <summary>
        /// Copies the job's figures into the persisted cache under the path and its subfolder flag.
        /// </summary>
        private static void PersistMeasure(string path, bool includeSubfolders, long count, long length,
            long onlineCount, long onlineLength)
        {
            FolderMeasureCache.Set(path, includeSubfolders, new FolderMeasure.Result
            {
                Count = count,
                Bytes = length,
                OnlineCount = onlineCount,
                OnlineBytes = onlineLength,
            });
        }

        /// <summary>
        /// Runs on a worker thread and uses only static helpers, with no control state. The
        /// subfolder and file flags are passed straight to FolderMeasure.
        /// </summary>
        private static FolderSize WalkSize(string path, bool includeSubfolders, bool isFile)
        {
            // Volatile files are skipped, except under OneDrive accounts.
            var underOneDrive = CloudFolderCollection.IsUnderOneDriveAccount(path);
            var m = FolderMeasure.Measure(path, includeSubfolders, isFile, applyDefaultExclusions: !underOneDrive);
            return new FolderSize
            {
                Count = m.Count,
                Bytes = m.Bytes,
                OnlineCount = m.OnlineCount,
                OnlineBytes = m.OnlineBytes,
            };
        }

        /// <summary>
        /// Value type held in _sizeCache. ApplyCounts copies its OnlineCount and OnlineBytes into
        /// the rows' online-only fields.
        /// </summary>
        private struct FolderSize
        {
            public long Count;
            public long Bytes;
            public long OnlineCount;
            public long OnlineBytes;
        }

        /// <summary>
        /// Trims only trailing backslashes and slashes; case is left to the comparers. For example,
        /// C:\Data\\ becomes C:\Data.
        /// </summary>
        private static string Normalize(string path) => path.TrimEnd('\\', '/');

        private static bool IsUserProfileRoot(string path)
        {
            // When USERPROFILE is unset, the text stays unexpanded and starts with %, so no path
            // counts as the profile root.
            var profile = Environment.ExpandEnvironmentVariables("%USERPROFILE%");
            return !string.IsNullOrWhiteSpace(profile)
                && !profile.StartsWith('%')
                && string.Equals(Normalize(path), Normalize(profile), StringComparison.OrdinalIgnoreCase);
        }

        // True when `child` is the same path as `parent` or sits inside it.
        // Used to find which OneDrive account actually owns the Moved folders.
        private static bool IsUnder(string child, string parent)
        {
            if (string.IsNullOrEmpty(child) || string.IsNullOrEmpty(parent))
            {
                return false;
            }

            var c = Normalize(child);
            var p = Normalize(parent);
            return string.Equals(c, p, StringComparison.OrdinalIgnoreCase)
                || c.StartsWith(p + "\\", StringComparison.OrdinalIgnoreCase);
        }
    }
}
