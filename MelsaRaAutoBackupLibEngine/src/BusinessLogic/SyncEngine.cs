using MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.DataStructures;
using MelsaRa.AutoBackup.LibEngine.Engines;
using MelsaRa.AutoBackup.LibEngine.Sync;
using MelsaRa.AutoBackup.LibEngine.Support;
using MelsaRa.AutoBackup.LibEngine.Windows;
using MelsaRa.Shared.Lib.Base.Logging;
using MelsaRa.Shared.Lib.Base.Storage;
using MelsaRa.Sync.ChangeTracking.Providers;
using MelsaRa.Sync.ChangeTracking.Providers.Native;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using static MelsaRa.Shared.Lib.Base.Logging.Internals;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic
{
    /// <summary>
    /// Runs every enabled <see cref="SyncPair"/>: each pair is matched against its own baseline database,
    /// and the differences are either propagated in both directions or mirrored one way, including
    /// deletions and renames, with conflicts auto-resolved by the tiebreaker.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Cancellation (<see cref="Engine.Cancel"/>) is honoured between files: the engine reads
    /// <c>CancellationPending</c> from its host's hook (<see cref="Engine.IsCancelRequested"/>) on every
    /// hot path - per file in the copier and every recursive store, per action in the propagation loop.
    /// One observed cancel is definitive (see <see cref="Engine.ReportCancellationRequested"/>):
    /// everything already applied stays, a consistent partial baseline takes the place of the saved one,
    /// and the next run plans only the difference - the resume capability the older engine never had.
    /// </para>
    /// <para>
    /// The destination may be a remote store (<c>DestinationStorage.IsRemote</c>) instead of a folder: a
    /// cloud account or an SFTP server. Such a destination holds no database of its own (the remote one
    /// would cost a round trip per file per scan), so the baseline of the pair's left folder is reused -
    /// a complete substitute, because a backup only ever propagates left to right. The store's listing
    /// stands in for the left folder's recursive store when the same scan also finds what changed on
    /// the other side, so the remote is listed once instead of twice. Every file is copied with its
    /// modification time and passed through
    /// a temporary name before the final one; a file that fails is recorded as an issue and re-planned
    /// next run. Backing a remote destination up to a remote destination is rejected here - copying one
    /// account's files through this machine to another would work, but copying an account onto itself
    /// gives the rule protection nobody asked for; that belongs to provider-side copies. Two-way
    /// synchronization is rejected as well: no baseline database is kept for a remote destination, which
    /// is what a two-way run depends on, so letting one through would be a one-way backup under another
    /// name.
    /// </para>
    /// <para>
    /// A destination encrypted by <see cref="CopyEncryption"/> writes only ciphertext - data file,
    /// baseline and metadata. The baseline is kept inside the vault, not next to the data: as a file
    /// beside it, every backup would publish exactly which files changed and when. Reading the store's
    /// leftover <see cref="FileHandling.DestinationFileHandling.BaselineName"/> back when the vault
    /// carries a position works like the file store's fallback - upgrades benefit from it, and a
    /// provider that reverted a moved file's timestamp cannot pass off a stale database as current.
    /// All of it runs on one <c>ProtectedSyncFileStore</c>, which opens and closes the destination's
    /// handle once for the whole run instead of paying that round trip per finding. Two-way runs need
    /// a database of the destination itself and are rejected, as for remote destinations. The lock that
    /// keeps two runs from interleaving cannot be taken on such a destination - a handle that is both
    /// plain and writable never happens there - so the run proceeds unless something else already holds
    /// the file.
    /// </para>
    /// <para>
    /// Halfway through, a pair may pull in changes from an online-only cloud store - the other
    /// direction of the same engine: the store's <c>ProtectedSyncFileStore</c> is scanned and copied
    /// through exactly like any other folder. Backup pairs never do, back-ups are strictly outgoing.
    /// </para>
    /// <para>
    /// Online-only means Files On-Demand: the store reports a plain (unpinned) file as zero bytes, and
    /// downloading one fills the placeholder in PLACE instead of replacing it. Such a file is not
    /// fetched - it is remembered (its baseline entry keeps the stored state, which makes a later pin
    /// cost exactly one download), listed in the pair's issue log as merely not downloaded, and the
    /// pair's outcome reads "Completed with issues" like any other gap. While such a file waits here,
    /// Online also counts as free space for the pair's other downloads - recalling it gives it back -
    /// and the source scan leaves the copy folder alone, so a placeholder is never pinned as a side
    /// effect. Pinning the pair's folder marks it for download explicitly, leveling everything.
    /// </para>
    /// </remarks>
    public partial class SyncEngine : Engine
    {
        // The two replicas of a sync pair, by name. A one-way pair calls its two replicas
        // exactly this way; only the names Left and Right are fixed, the paths are not.
        private const string ReplicaLeft = "left";
        private const string ReplicaRight = "right";

        /// <summary>Pairs that are enabled, matched and validated - filled by the preview pass and reused by the run.</summary>
        private List<PreparedRun>? _prepared;

        private int _filesCopied;
        private int _filesDeleted;
        private int _filesMoved;
        private long _bytesProcessed;
        // Per-pair rollup of _issues, reset whenever a pair begins its apply pass. The run's
        // issue count used to repeat them all on every run, which kept loud dialogs flickering
        // around for persistent faults that were already recorded and answered; the cycle gate
        // compares these instead, so an unchanged standing gap runs silent - the count stays on
        // the pair's row regardless.
        private int _pairFileErrors;
        // Superseded/deleted files that could not be moved to the Recycle Bin and were kept
        // in place under a time-stamped name instead. Counted per pair (_pairRecycleFallbacks),
        // the first few get a log line each plus one representative example for the pair's
        // last-run record; any of what the volume reports lands in the export's diagnostics.
        private int _pairRecycleFallbacks;
        private int _pairRecycleFallbackError;
        private const int RecycleFallbackLogLimit = 20;
        // Files whose action was not completed this run, per pair - rebuilt by the apply and cleared
        // once the run completed, so the list survives a cancelled or failed run and leaves again as
        // soon as a later run finishes everything. For two-way pairs these are conflicts and
        // already-left-behind copies, which is exactly what the next run's deferral swap keeps behind.
        private int _pairSkipped;
        private long _pairSkippedBytes;
        // The space shortfall of the pair's unfinished work, in bytes, summed over the pair's
        // not-done actions - the counterpart of a started action's OutstandingBytes. A
        // standing private-copy failure would otherwise say nothing about the dead space its
        // unfinished handoff left behind. A cancelled run's not-started work adds nothing.
        private long _pairDestinationShortfall;
        // The satellite per-pair failures of the two-way engine - backup of a kept private copy, and
        // reading the private destination's portion into the plan merge. They have no place in
        // _pairErrorReasons (which drives the icon), but the run report must say they happened: a run
        // that failed this way once read as a clean 1/3 "differences" pass, the kind that then cools
        // down for the full 24-hour gap.
        private int _pairQuietFailures;
        private long _pairArchiveFiles;
        private long _pairArchiveBytes;
        private bool _pairTotalsKnown;
        private DateTime _runStamp;
        private int _cloudFilesDownloaded;
        private long _cloudBytesDownloaded;
        private IFileStore? _targetStore;
        private Vault? _vault;
        private VaultDescriptor? _vaultDescriptor;
        private ObfuscatedArchive? _obfuscated;
        private SyncPair? _currentPair;
        private int _actionsDone;
        /// <summary>
        /// At most 60000 / 1000 = 60 polls while waiting for a file to be released.
        /// </summary>
        private const int ReleaseWaitTotalMs = 60000;
        private const int ReleaseWaitPollMs = 1000;
        /// <summary>
        /// 8L * 1024 * 1024 = 8,388,608 bytes.
        /// </summary>
        private const long DestinationFullFloorBytes = 8L * 1024L * 1024L;
        private SyncAction? _previousPutBackFor;
        private NoOverwriteCopier? _noOverwrite;
        /// <summary>
        /// Reserve space kept free on any one volume between the plan's cap and the volume's floor,
        /// so the enforced floor never becomes the minimum the rule demands.
        /// </summary>
        private const long ReserveMinBytes = 1L * 1024 * 1024 * 1024;
        private const long ReserveMaxBytes = 15L * 1024 * 1024 * 1024;

        /// <summary>
        /// How long a pair's returned "successful version" folders stay: they sit outside the
        /// rotation timer, and without an age floor every deleted file - cache trees, build
        /// outputs and metrics included - had one kept forever (the case that prompted this: a
        /// cache subtree Visual Studio had rebuilt and re-deleted since).
        /// </summary>
        public const int FallbackVersionMaxAgeDays = 30;

        /// <summary>How many of a file's recorded returned versions survive a prune per run.</summary>
        public const int FallbackVersionsPerFile = 3;

        /// <summary>Hosts without a non-UI entry point obtain keys here (see the <see cref="VaultKeySource"/> property doc).</summary>
        public static IVaultKeySource? DefaultVaultKeySource { get; set; }

        /// <summary>The issue log of this engine's runs.</summary>
        protected override RunIssueLog IssueLog => Issues;

        /// <summary>The destination space watcher - the host's one, bound to the right watching source; a default per-run instance otherwise.</summary>
        public VolumeSpaceMonitor VolumeSpace
        {
            get => _space;
            // Null is rejected, so the getter never returns null.
            set => _space = value ?? throw new System.ArgumentNullException(nameof(value));
        }

        /// <summary>Obtains keys for encrypted destinations - set by the host, null otherwise (encrypted pairs then fail).</summary>
        public IVaultKeySource? VaultKeySource
        {
            get => _vaultKeySource;
            set => _vaultKeySource = value;
        }

        /// <summary>The key cache the vault is opened through - set by the host.</summary>
        public VaultKeyCache VaultCache
        {
            get => _vaultCache;
            set => _vaultCache = value ?? throw new System.ArgumentNullException(nameof(value));
        }

        /// <summary>True while the run is a dry run: compare everything, change nothing, stamp nothing, force no scans.</summary>
        public bool IsPreview { get; set; }

        /// <summary>
        /// Limits a run to the actions the backup's last run carried over (<see cref="PendingWorkStore"/>):
        /// those are exactly the files that run's destination verify found wrong or missing, and redoing
        /// anything else is what a deliberate Run - the only other way to queue a retry pass - does.
        /// Version archive txns are recognised by file name, not by the run that moved them there, so
        /// this retry also finishes an interrupted archive-folder repair (<see cref="PendingWorkKind.Repair"/>):
        /// until the deletion is complete, moved versions do not yet leave desync records and the next
        /// repair would copy the files back. Two-way pairs keep the full run (their deferrals re-park).
        /// A pair that cannot be prepared that way (its baseline recorded a different folder) falls back
        /// to the full comparison rather than failing the whole retry.
        /// </summary>
        public bool RetryPendingOnly { get; set; }

        /// <summary>
        /// What the last preview would do, in the engine's own vocabulary - the checking dialog reads it
        /// to put names on the sides (a two-way pair plans under fixed internal tags that read behind a
        /// "direction" as if they named a backup source and destination) and not to offer a backup pair
        /// deleting destination-only files.
        /// </summary>
        public SyncPlan? LastPlan { get; private set; }

        /// <summary>
        /// The actions of the preview pass on their own - what the schedule matrix uses to tell an
        /// expected deletion (the pair's deletion rule would remove something) and a broken matching
        /// rule (expected deletions nobody carried out) apart in its report and popup.
        /// </summary>
        public SyncPlan? PreviewPlan { get; private set; }

        /// <summary>
        /// Replaces the configured pairs with this single pair - the normal case when the engine is
        /// pointed at one pair from the GUI.
        /// </summary>
        /// <param name="pair">The pair to run; <c>null</c> runs nothing.</param>
        public void SetParameter(SyncPair? pair)
        {
            // The previous pairs are dropped even when null is passed, leaving nothing to run.
            _pairs.Clear();
            if (pair is not null)
                _pairs.Add(pair);
        }

        /// <summary>
        /// Replaces the configured pairs with a collection - any that are null or disabled are skipped
        /// when the engine matches its pairs and runs.
        /// </summary>
        /// <param name="pairs">The pairs to run; <c>null</c> runs nothing.</param>
        public void SetParameter(IEnumerable<SyncPair>? pairs)
        {
            _pairs.Clear();
            if (pairs is not null)
                _pairs.AddRange(pairs);
        }

        /// <summary>BackgroundWorker hook: runs the sync and reports <c>Cancel</c> when the run could not complete (for example on cancellation).</summary>
        /// <param name="sender">The background worker raising the event.</param>
        /// <param name="doWorkEventArgs">Immutable args for the DoWork event; must not be null.</param>
        protected override void _RunAsync_Worker(object? sender, DoWorkEventArgs doWorkEventArgs)
        {
            if (doWorkEventArgs is null)
                throw new System.ArgumentNullException(nameof(doWorkEventArgs));

            // A false return covers cancellation. The worker reports it as Cancel.
            if (!RunEngine())
                doWorkEventArgs.Cancel = true;
        }

        /// <summary>Synchronous entry point: runs the engine directly (also useful from tests / non-UI hosts).</summary>
        /// <returns><c>true</c> when the sync ran to completion.</returns>
        public bool RunSync()
        {
            return RunEngine();
        }

        private bool CancelRequested => IsCancelRequested;

        /// <summary>
        /// Runs every enabled pair and returns true when the run is complete. Cancellation returns false.
        /// Works for both Command-Line and GUI runs through the shared base/rules paths, and keeps the
        /// worker thread's stand-by suppressed for the whole run (<see cref="Windows.KeepSystemAwake"/>).
        /// </summary>
        private bool RunEngine()
        {
            // Clears any cancel left over from an earlier run before anything is checked.
            ResetCancel();

            // Kept for the whole method, so stand-by stays suppressed until the run returns or
            // throws.
            using var keepAwake = new Windows.KeepSystemAwake();

            // A foreground run (GUI Run/Retry, commandline -run) executes the matrix's plan as-is:
            // the saved selections were used once, for the confirmation, and the re-plan has happened
            // inside the unification's pass - asking again here would double the deferral moves of
            // two-way pairs for no new information. Retry runs with their prepared buffers the same
            // way. Only background runs (_prepared null and not a retry) prepare their own selection.
            bool prepared = !IsPreview && _prepared is not null && _prepared.Count > 0;
            ProgressStatusAllFolders = new ProgressStatus { LiveIssues = Issues };
            PreviewPlan = new SyncPlan();
            // The per-run state is cleared only when this run plans its own work. A prepared run
            // keeps the issues and unavailable-side records its preview collected, because the
            // outcome ladder and reports below read them.
            if (!prepared)
            {
                _onlineOnly.Clear();
                _onlineOnlySources.Clear();
                Issues.Clear(); // a new run starts with a clean record - prepare re-creates what is still missing
                _sideUnavailablePairs.Clear(); // prepare re-detects which pairs still face an unavailable folder
                _hardSideUnavailablePairs.Clear();
            }

            _cloudFilesDownloaded = 0;
            _cloudBytesDownloaded = 0L;
            // Space readings from a previous run are dropped, so the first check of this run
            // measures again.
            _space.InvalidateAll(); // the previous run's readings describe a tree that has not held still since
            _awaitingRelease.Clear();

            try
            {
                if (IsPreview)
                {
                    // matching + validation only - no baseline write, no file system action, no config save
                    _prepared = new List<PreparedRun>();
                    foreach (var pair in _pairs)
                    {
                        // A cancelled preview returns false without stamping any outcome, since a
                        // preview changes nothing.
                        if (CancelRequested) return false;
                        if (pair is null || !pair.Enabled) continue;

                        foreach (var item in PrepareRuns(pair))
                        {
                            _prepared.Add(item);
                            PreviewPlan.Actions.AddRange(item.Plan.Actions);
                        }
                    }
                    // The preview returns before the scan state, time log and backup report are
                    // set up. Those belong to real runs only.
                    return true;
                }

                ProgressStatusAllFolders.Operation = ProgressStatus.OperationType.RunScan;
                ReportProgress(); // flip the state machine to "Preparing folders" and show it in the list
                // A run without a prepared selection plans its own: the full comparison, or - for a
                // pair whose "normally once" destination verify left files behind - the pair's own
                // retry handoff (PrepareRetryRuns), so reaching a destination already known to be in
                // working condition does not repeat the whole tree - guarded by an earnest-timer
                // safety net (SourceScopedSafety), full retry after adequate passes, so the handoff
                // can never clear files it did not reach even after several runs.
                if (_prepared is null || _prepared.Count == 0)
                {
                    _prepared = new List<PreparedRun>();
                    foreach (var pair in _pairs)
                    {
                        if (CancelRequested) return false;
                        if (pair is null || !pair.Enabled) continue;

                        try
                        {
                            // The plan's scope is the queue's, so the event scativity must see it too
                            // (the unification's dry run assessed the full tree - otherwise a confirmed
                            // normally-once narrowing would still re-run the timer past the horizon).
                            if (RetryPendingOnly)
                            {
                                var scoped = PrepareRetryRuns(pair, out bool hadQueue);
                                if (scoped.Count > 0)
                                {
                                    _prepared.AddRange(scoped);
                                    continue;
                                }
                                // No queue at all: nothing to redo - the icon cycle defers for a near-
                                // expiry timer (no work would run) and ordinary changes for a short gap.
                                // A queue that planned nothing keeps the watch-event redo (assigned
                                // scators / repair exceptions need it) - full comparison.
                                if (!hadQueue) continue;
                            }
                            _prepared.AddRange(PrepareRuns(pair));
                        }
                        catch (System.Exception ex) when (ex is not UserCanceledException)
                        {
                            // A pair that cannot be prepared is stamped Failed and the config is
                            // saved before the rethrow. The rethrow ends the whole run, so later
                            // pairs are not prepared.
                            StampOutcome(pair, SyncPair.LastRunOutcomeEnum.Failed, ex.Message);
                            Internals.Log?.Error($"Sync pair '{pair.Name}' could not be prepared", ex);
                            AppConfig.Save(true);
                            throw;
                        }
                    }
                }

                // Every action of the run, deferral swaps counted twice, so each carries its share of the progress
                FileStats plan = new();
                int cloudFiles = 0;
                long cloudBytes = 0L;
                // Several pairs can share a baseline database (several pairs backing one destination folder
                // up); a carry-over entry must be counted and reported once, not per pair that shares it.
                HashSet<string> carriedPaths = new(StringComparer.OrdinalIgnoreCase);
                long carriedFiles = 0L, carriedBytes = 0L;
                foreach (var item in _prepared)
                {
                    plan.Count += item.Plan.Actions.Count;
                    plan.Length += item.Plan.BytesToCopy;
                    cloudFiles += item.Plan.CloudFilesToDownload;
                    cloudBytes += item.Plan.CloudBytesToDownload;
                    string pendingDir = PendingWorkStore.PathFor(item.BaselineDb);
                    // Pairs that share a baseline database map to the same pending folder. The set
                    // adds it only once, so its carried files and bytes are not counted again per
                    // pair. An empty path means no pending store and adds nothing.
                    if (pendingDir.Length > 0 && carriedPaths.Add(pendingDir))
                    {
                        PendingWork carried = PendingWorkStore.Load(pendingDir);
                        carriedFiles += carried.CarriedFiles;
                        carriedBytes += carried.CarriedBytes;
                    }
                }
                // Carried work is added to the totals so progress continues from earlier attempts.
                // It is not part of any pair's plan actions.
                plan.Count += carriedFiles;
                plan.Length += carriedBytes;
                ProgressStatusAllFolders.CarriedFiles = carriedFiles;
                ProgressStatusAllFolders.CarriedBytes = carriedBytes;
                if (carriedBytes > 0L)
                    Internals.Log?.Info("Continuing interrupted work: {0} file(s) / {1} byte(s) from earlier attempts count towards the progress", carriedFiles, carriedBytes);

                ProgressStatusAllFolders.CloudFilesTotal = cloudFiles;
                ProgressStatusAllFolders.CloudBytesTotal = cloudBytes;

                // The callbacks read the live progress fields each time they are called, so the
                // estimate follows the run as it goes.
                ProgressStatusAllFolders.TimeLog = new TimeLog
                {
                    GetByteCopiedCallback = () => ProgressStatusAllFolders.ProgressBytes,
                    GetTotalBytesToBeCopiedCallback = () => ProgressStatusAllFolders.TotalFiles.Length,
                    GetBytesReadCallback = () => ProgressStatusAllFolders.BytesRead,
                    GetBytesWrittenCallback = () => ProgressStatusAllFolders.BytesWritten
                };
                ProgressStatusAllFolders.TimeLog.Start();

                ReportBackup(plan);

                // Group the prepared work per pair so the baseline is always updated against the right folder
                foreach (var group in _prepared.GroupBy(r => r.Pair))
                {
                    var pair = group.Key;
                    // Every per-pair counter is reset here because the fields are shared across
                    // groups. Leaving one out would carry the previous pair's totals into this
                    // pair's outcome and report.
                    _pairFileErrors = 0;
                    _pairErrorReasons.Clear();
                    _pairErrorExamples.Clear();
                    _pairSkipped = 0;
                    _pairSkippedBytes = 0L;
                    _pairDestinationShortfall = 0L;
                    _pairQuietFailures = 0;
                    _pairArchiveFiles = 0L;
                    _pairArchiveBytes = 0L;
                    _pairTotalsKnown = false;
                    _pairArchiveStamps.Clear();
                    _pairRecycleFallbacks = 0;
                    _pairRecycleFallbackError = 0;
                    _pairRecycleFallbackExample = string.Empty;
                    _sourceLookalikesByPair.Remove(pair.ID);
                    _reportPathByPair.Remove(pair.ID);
                    // Taken per pair before the store and vault are opened, so a pair that fails
                    // to open them still reports when it started. It becomes the report's Started
                    // time.
                    _runStamp = DateTime.Now;
                    try
                    {
                        // Keep this order. EnsureTargetStore releases the vault whenever it switches
                        // stores, and EnsureVault reads the vault descriptor through the store just
                        // opened.
                        EnsureTargetStore(pair);
                        EnsureVault(pair);
                        DeployRecoveryHelpers(pair);
                        foreach (var item in group)
                        {
                            // Cancellation is checked between prepared items of the pair. An item
                            // already started runs to its own end.
                            if (CancelRequested)
                                throw new UserCanceledException();

                            ApplyRun(item);
                        }
                    }
                    catch (UserCanceledException)
                    {
                        // A cancelled pair still records its shortfall and report before the
                        // cancel rethrows. The outer catch turns the rethrow into a false return.
                        StampOutcome(pair, SyncPair.LastRunOutcomeEnum.Cancelled, null);
                        pair.LastRunDestinationShortfall = _pairDestinationShortfall;
                        if (IsCancelledByUser)
                            ScheduleDeferral.AfterUserCancel(pair, DateTime.Now);
                        // Nearly always the only non-null spot of the trail - the scan of a darkened
                        // folder cancels inside the same pair's enumeration the old throw came from,
                        // and a cancel while the engine waits parks the pair for a day other icon
                        // paths then see (see BackupFolderStatus).
                        WriteRunReport(pair, group, SyncPair.LastRunOutcomeEnum.Cancelled);
                        AppConfig.Save(true);
                        throw;
                    }
                    catch (System.Exception ex)
                    {
                        StampOutcome(pair, SyncPair.LastRunOutcomeEnum.Failed, ex.Message);
                        Internals.Log?.Error($"Sync pair '{pair?.Name ?? "?"}' failed", ex);
                        WriteRunReport(pair, group, SyncPair.LastRunOutcomeEnum.Failed);
                        AppConfig.Save(true);
                        // A failure rethrows past the outer catch, which handles only
                        // cancellation. The remaining pairs do not run, and the finally still
                        // releases the store.
                        throw;
                    }
                    finally
                    {
                        SaveObfuscatedIndex();
                    }
                    var sideGone = _sideUnavailablePairs.Contains(pair.ID);
                    // The order of this ladder decides the outcome. Per-file errors or a
                    // hard-unavailable side give CompletedWithErrors even when a side also went
                    // missing. A soft-unavailable side gives Failed. Skipped work on its own gives
                    // CompletedWithSkipped, and only a pair with none of these reads Success.
                    var pairOutcome = _pairFileErrors > 0 || _hardSideUnavailablePairs.Contains(pair.ID)
                        ? SyncPair.LastRunOutcomeEnum.CompletedWithErrors
                        : sideGone
                            ? SyncPair.LastRunOutcomeEnum.Failed
                            : _pairSkipped > 0
                                ? SyncPair.LastRunOutcomeEnum.CompletedWithSkipped
                                : SyncPair.LastRunOutcomeEnum.Success;
                    StampOutcome(pair, pairOutcome, sideGone ? FirstSideUnavailableMessage(pair) : null);
                    StampErrorSummary(pair);
                    pair.LastRunSkippedCount = _pairSkipped;
                    pair.LastRunSkippedBytes = _pairSkippedBytes;
                    pair.LastRunQuietCount = _pairQuietFailures;
                    WriteRunReport(pair, group, pairOutcome);
                    // The report counts what was counted, not what the destination contains: when the
                    // tally could not be made the label keeps its previous value (and its real age), and
                    // the version-count line gets the archive's own backup stamps - at least one per run
                    // of this pair. The finished tally is filed next to the catalog: a catalog can exist
                    // without a finished tally, and a fresh catalog is what
                    // invalidates the saved tally - so record-replacing runs sweep (RetryCrashedReplacements).
                    if (!_pairTotalsKnown)
                    {
                        // Pruning runs whether or not the totals were counted. Only the archive
                        // labels wait for a finished tally.
                        PruneAfterRun(pair);
                    }
                    else
                    {
                        if (TargetIsObfuscated)
                        {
                            pair.ArchiveFileCount = _obfuscated!.FileCount;
                            pair.ArchiveBytes = _obfuscated.StoredBytes;
                            // The +1 counts the current run on top of the recorded stamps. Two
                            // earlier stamps give a version count of 3.
                            pair.ArchiveVersionCount = _obfuscated.Index.Stamps().Count + 1;
                        }
                        else
                        {
                            pair.ArchiveFileCount = _pairArchiveFiles;
                            pair.ArchiveBytes = _pairArchiveBytes;
                            pair.ArchiveVersionCount = _pairArchiveStamps.Count + 1;
                        }
                        pair.ArchiveTotalsAsOf = DateTime.Now;
                        // Completed run on the right drive: detach and remember the drive, so
                        // the next round cannot re-register the platter under a second letter.
                        DestinationVolumeGuard.Record(pair);
                        // The watched sources of a scheduled pair: re-read (and capped to the
                        // escaped state Windows just reported) after a completed run, so one's
                        // own writes are learned as the new normal - ordinary change events stay
                        // suspended until the timer fires. The incomplete side of a pair that
                        // could not run stays ordinary's via ScheduledOplockDeferral.Step, and
                        // an incomplete run changes nothing.
                        SourceVolumeGuard.RecordAll(pair);
                        PruneAfterRun(pair);
                    }
                }

                // A side that never got a group is the one pair state the loop over _prepared
                // reports nothing for: no run ground on an unreachable folder, so no "cannot
                // find the path specified" ever counts up under the pair's name and the icon
                // wrongly said clean otherwise. Failed pairs already
                // had their outcome stamped inside the group loop.
                if (_sideUnavailablePairs.Count > 0)
                {
                    // Pairs that appear in some prepared group were already stamped in the loop.
                    // Only unavailable pairs with no group get their Failed stamp here.
                    var grouped = new HashSet<System.Guid>();
                    foreach (var item in _prepared)
                    {
                        if (item?.Pair is not null) grouped.Add(item.Pair.ID);
                    }

                    foreach (var p in _pairs)
                    {
                        // Without this stamp, a pair with no prepared work would keep its previous
                        // outcome.
                        if (p is not null && _sideUnavailablePairs.Contains(p.ID) && !grouped.Contains(p.ID))
                            StampOutcome(p, SyncPair.LastRunOutcomeEnum.Failed, FirstSideUnavailableMessage(p));
                    }
                }

                // Feed the run's actual work into the Advanced quiet-hour profiler: only pairs that had
                // work to do count (a clean pass must not train an always-busy window), and only now -
                // after a confirmed foreground run or a background run that scanned and acted.
                LogRunActivity();

                ProgressStatusAllFolders.TimeLog.Stop();

                PruneManagedRetention();  // keep the app's own data folders bounded (logs, profiles, seen-signals)

                AppConfig.Save(true);

                return true;
            }
            catch (UserCanceledException)
            {
                return false;
            }
            finally
            {
                ReleaseTargetStore();
            }
        }

        /// <summary>
        /// Credits the computer's quiet-hour profile for any pair that carried out changes during this run.
        /// Only file copies or deletions count as work; a run whose plan was empty leaves the profile untouched.
        /// </summary>
        private void LogRunActivity()
        {
            if (_prepared is null) return;
            // Any profiling failure is swallowed so the outcome stamps already written stay valid.
            try
            {
                foreach (var group in _prepared.GroupBy(r => r.Pair))
                {
                    if (group.Key is null) continue;
                    int actions = group.Sum(r => r.Plan?.Actions.Count ?? 0);
                    // A pair counts as active when its plans held at least one action. An empty
                    // plan adds no activity.
                    if (actions > 0) AppConfig.Settings.AddActivity("Backup", group.Key.Name, DateTime.Now);
                }
            }
            catch
            {
                // Profiling is informational - a failure here must never disturb the backup's outcome stamps.
            }
        }

        /// <summary>
        /// Records a completed, cancelled or failed run of <paramref name="pair"/> straight onto the pair
        /// (the GUI's source of truth) - called once per pair, right after its prepared work runs.
        /// </summary>
        private static void StampOutcome(SyncPair? pair, SyncPair.LastRunOutcomeEnum outcome, string? error)
        {
            if (pair is null) return;
            pair.LastRunOutcome = outcome;
            // A null error is stored as an empty string, so a successful run clears the previous
            // message.
            pair.LastRunError = error ?? "";
            pair.LastRunEnd = DateTime.Now;
        }

        /// <summary>
        /// Picks the dominant failure reason of the run's per-pair failures and stamps it - count and
        /// one representative message - into the pair's last-run record, for the list icon's cause block.
        /// </summary>
        private void StampErrorSummary(SyncPair? pair)
        {
            if (pair is null) return;

            pair.LastRunErrorCount = _pairFileErrors;
            int lockedCount;
            _pairErrorReasons.TryGetValue(RunIssueReason.Locked, out lockedCount);
            int vanishedCount;
            _pairErrorReasons.TryGetValue(RunIssueReason.Vanished, out vanishedCount);
            pair.LastRunLockedCount = lockedCount;
            pair.LastRunGoneCount = vanishedCount;
            pair.LastRunDestinationShortfall = _pairDestinationShortfall;

            // With no file errors, the reason resets to Failed with an empty example. The error
            // count of 0 is what marks the record clean.
            if (_pairFileErrors <= 0)
            {
                pair.LastRunErrorReason = RunIssueReason.Failed;
                pair.LastRunErrorExample = string.Empty;
                return;
            }

            var dominant = RunIssueReason.Failed;
            int bestCount = -1;
            foreach (var kvp in _pairErrorReasons)
            {
                // A strictly higher count always wins, and a tie goes to the reason with the
                // smaller rank. With Locked 3 and Failed 3, Failed wins (rank 1 beats rank 4).
                // bestCount starts at -1, so the first entry is always taken even with a count of
                // 0.
                if (kvp.Value > bestCount || (kvp.Value == bestCount && RankOf(kvp.Key) < RankOf(dominant)))
                {
                    dominant = kvp.Key;
                    bestCount = kvp.Value;
                }
            }

            pair.LastRunErrorReason = dominant;
            pair.LastRunErrorExample = _pairErrorExamples.TryGetValue(dominant, out var example) ? example ?? string.Empty : string.Empty;
        }

        /// <summary>
        /// Writes the run's detail report for one pair, from the live issue log narrowed to that pair, and
        /// stamps the file name on the pair. No-ops when the pair is unknown; a report that cannot be
        /// written is logged, never fatal to the run.
        /// </summary>
        private void WriteRunReport(SyncPair? pair, IEnumerable<PreparedRun> runs, SyncPair.LastRunOutcomeEnum outcome)
        {
            if (pair is null) return;
            NoteStrayVersionEvidence(pair);
            try
            {
                // IssueCount adds errors, skipped files and quiet failures together. It can exceed
                // the entries the report holds, which is what IsTruncated records.
                var report = new RunReport
                {
                    Kind = pair.IsBackupMode ? RunReportKind.Backup : RunReportKind.Sync,
                    PairId = pair.ID,
                    PairName = pair.Name,
                    Outcome = outcome,
                    Started = _runStamp,
                    Finished = DateTime.Now,
                    Destination = pair.Right ?? string.Empty,
                    IssueCount = _pairFileErrors + _pairSkipped + _pairQuietFailures,
                    RecycleFallbackCount = _pairRecycleFallbacks,
                    RecycleFallbackError = _pairRecycleFallbacks > 0 ? DescribeRecycleError(_pairRecycleFallbackError) : string.Empty,
                    RecycleFallbackExample = _pairRecycleFallbackExample
                };
                if (_pairRecycleFallbacks > 0)
                    Internals.Log?.Warning("'{0}': {1} replaced or deleted file(s) could not be moved to the Recycle Bin ({2}) and stay in the destination under time-stamped names, e.g. '{3}'",
                        pair.Name, _pairRecycleFallbacks, DescribeRecycleError(_pairRecycleFallbackError), _pairRecycleFallbackExample);
                foreach (var item in runs)
                {
                    // Each left folder is listed once in the report, in the order first seen.
                    if (!report.Sources.Contains(item.Left))
                        report.Sources.Add(item.Left);
                    report.PlannedCount += item.Plan?.Actions.Count ?? 0;
                    report.PlannedBytes += item.Plan?.BytesToCopy ?? 0L;
                }
                foreach (var issue in Issues.Items)
                {
                    // Issues are matched to the pair by exact, case-sensitive name.
                    if (string.Equals(issue.PairName, pair.Name, StringComparison.Ordinal))
                        report.AddIssue(issue);
                }
                report.IsTruncated = report.Entries.Count < report.IssueCount;
                report.ResolveLockingApps();
                string? path = RunReportStore.Save(report);
                // A null path means no report was saved. The pair keeps its previous report file
                // name.
                if (path is null) return;
                pair.LastReportFile = Path.GetFileName(path);
                ProgressStatusAllFolders.ReportFiles.Add(path);
                _reportPathByPair[pair.ID] = path;
            }
            catch (System.Exception ex)
            {
                Internals.Log?.Warning("Could not write the run report for '{0}': {1}", pair.Name, ex.Message);
            }
        }

        /// <summary>Smaller rank = more severe (wins a count tie).</summary>
        private static int RankOf(RunIssueReason reason)
        {
            // Any reason not listed ranks last (6) and loses every tie.
            return reason switch
            {
                RunIssueReason.DestinationFull => 0,
                RunIssueReason.Failed => 1,
                RunIssueReason.NoSpaceToDownload => 2,
                RunIssueReason.DownloadFailed => 3,
                RunIssueReason.Locked => 4,
                RunIssueReason.Vanished => 5,
                _ => 6
            };
        }

        /// <summary>True when the run's pairs end at a remote store rather than a local folder.</summary>
        private bool TargetIsRemote => _targetStore is not null;

        /// <summary>
        /// True when the destination volume NAME-BINDING says the right drive - the reading commandline
        /// GUI path reached the destination folders directly, so a drive-letter rotation earlier in the
        /// day (the wrong drive under the same letter, or no drive under a letter whose source side
        /// exists) was all-green crawls whose content the icon cycle then read as complete. A wrong
        /// volume is deferred for a short gap (the intended backup soon); an absent one waits a full
        /// day, and its space guard Vanished verdict already counted the attempt - attempts, not calendar.
        /// The identity- and safety-net branches park folders watched
        /// through a store the Vanished verdicts ignore, so this gate bounds them too.
        /// </summary>
        private bool DestinationVolumeIsRight(SyncPair pair)
        {
            var check = DestinationVolumeGuard.Check(pair, persist: true);
            // A check that is not OK stamps the pair Failed and logs the reason. The wrong-volume
            // and absent-drive cases get different messages.
            if (check.IsOk) return true;

            string message = check.State == DestinationVolumeState.WrongVolume
                ? string.Format(CultureInfo.InvariantCulture, "'{0}': '{1}' is a different volume ({2}) than this pair's backup drive ({3}) - skipped. Windows re-uses drive letters; connect the right drive.",
                                pair.Name, pair.Right, check.Found?.ToString() ?? "?", check.Expected?.ToString() ?? "?")
                : string.Format(CultureInfo.InvariantCulture, "'{0}': the backup drive ({1}) is not connected - skipped.", pair.Name, check.Expected?.DisplayName ?? pair.Right);
            Internals.Log?.Warning(message);
            StampOutcome(pair, SyncPair.LastRunOutcomeEnum.Failed, message);
            return false;
        }

        /// <summary>
        /// Points the target store at the group's pair, opening a remote destination once per run.
        /// A direct session to a network share is connected with the account's own credentials
        /// (<see cref="NetworkShareConnector"/>), so folders the engine could not read during scanning
        /// stay readable when a pair's destination is a share.
        /// </summary>
        private void EnsureTargetStore(SyncPair? pair)
        {
            string root = pair?.Right ?? string.Empty;
            // The same root, compared without case, reuses the open store (a local root has none)
            // and its vault. This way several pairs on one destination open it only once.
            if ((_targetStore is not null || !DestinationStorage.IsRemote(root)) && string.Equals(_targetStoreRoot, root, StringComparison.OrdinalIgnoreCase))
                return;

            // Releasing the store also releases the vault, so a change of destination always drops
            // the previous pair's vault as well.
            ReleaseTargetStore();
            NetworkShareConnector.EnsureConnected(root);
            // The share is connected before the remote test, so local and share destinations get
            // their session too. They return here with no target store, which keeps TargetIsRemote
            // false.
            if (!DestinationStorage.IsRemote(root))
            {
                _targetStoreRoot = root;
                return;
            }

            // Two-way pairs are refused for remote roots, since such a root keeps no baseline
            // database of its own.
            if (pair!.IsTwoWay)
                throw new System.NotSupportedException($"'{pair.Name}': two-way synchronization is not supported for the destination '{root}'. Use a backup (one-way) pair.");

            _targetStore = DestinationStorage.TryOpen(root);
            _targetStoreRoot = root;
            // A null store from TryOpen is tolerated here.
            _targetStore?.EnsureAvailable();
        }

        /// <summary>Closes a remote destination between pairs - each pair holds its own baseline.</summary>
        private void ReleaseTargetStore()
        {
            // Closing errors are only logged. The fields are still reset, so the next pair opens a
            // fresh store.
            try { ((System.IDisposable?)_targetStore)?.Dispose(); }
            catch (System.Exception ex) { Internals.Log?.Debug("Closing the destination store failed: {0}", ex.Message); }
            _targetStore = null;
            _targetStoreRoot = string.Empty;
            ReleaseVault();
        }

        /// <summary>
        /// Opens the pair's destination vault for writing when the destination is encrypted: plaintext
        /// work from here on, ciphertext at the destination. Windows Hello gates the first use of a
        /// profile's key in the session (GUI and command line alike), and under <see cref="ModelRunMode.Scheduled"/>
        /// a missing session degrades to a chooser welcome - see <see cref="VaultKeySource"/>. Reopening
        /// the same root between runs continues its transactions and
        /// file positions; the descriptor is never rewritten, since the verify sweep compares rev_uid -
        /// switching a destination to encryption therefore needs an empty destination.
        /// </summary>
        private void EnsureVault(SyncPair? pair)
        {
            // The current pair is set even when the open vault is reused or the pair is not
            // encrypted.
            _currentPair = pair;
            string root = pair?.Right ?? string.Empty;
            // The same root, compared without case, keeps the open vault and its key.
            if (_vault is not null && string.Equals(_vaultRoot, root, StringComparison.OrdinalIgnoreCase))
                return;

            ReleaseVault();
            if (pair is not null && pair.ObfuscateNames && !pair.IsDestinationEncrypted)
                throw new System.NotSupportedException("'" + pair.Name + "': obfuscating names requires the destination to be encrypted.");
            if (pair is null || !pair.EncryptDestination)
                return;
            if (!pair.IsEncryptionAllowed)
                throw new System.NotSupportedException("'" + pair.Name + "': destination encryption is only available for backup pairs, not for synchronization.");
            if (string.IsNullOrEmpty(root))
                throw new System.InvalidOperationException("'" + pair.Name + "': destination encryption needs a destination.");
            if (_vaultKeySource is null)
                throw new System.InvalidOperationException("'" + pair.Name + "': the destination is encrypted, but no key source is configured.");

            string pairId = pair.ID.ToString();
            VaultDescriptor? onDestination = VaultStore.TryLoad(root, _targetStore);
            if (onDestination is not null)
                VaultStore.EnsureBelongsToPair(onDestination, pairId, root);

            // A cached remote PQC descriptor from the other machine must not announce an empty
            // destination as a second machine's: onboard, and make it survive a local failure before
            // the descriptor settles - so a retry takes the local path instead of a second machine.
            VaultDescriptor? cachedOnly = _vaultCache.TryLoadDescriptor(pairId);
            VaultDescriptor? descriptor = onDestination;
            bool seedCache = false;
            // The cached descriptor wins only when it belongs to this pair and the destination has
            // none or an older revision. For example, destination revision 2 and cache revision 3
            // means the cache is used and written back (seedCache).
            if (cachedOnly is not null && string.Equals(cachedOnly.PairId, pairId, StringComparison.OrdinalIgnoreCase)
                && (onDestination is null || cachedOnly.Revision > onDestination.Revision))
            {
                descriptor = cachedOnly;
                seedCache = true;
                Internals.Log?.Info(onDestination is null
                    ? "Sync pair '{0}': the destination '{1}' is new to this pair - carrying its existing vault over."
                    : "Sync pair '{0}': the vault at '{1}' is out of date (revision {2} < {3}) - bringing it up to date.",
                    pair.Name, root, onDestination?.Revision ?? 0, cachedOnly.Revision);
            }

            // No descriptor plus any existing file is refused before a key is requested.
            // Encryption switched on over plain files would leave part of the archive readable.
            if (descriptor is null && DestinationHoldsFiles(root))
                throw new System.InvalidOperationException(
                    $"'{pair.Name}': the destination '{root}' already holds an unencrypted backup. "
                    + "Encryption can only be switched on for a destination that is still empty - otherwise half the archive would stay readable. Create a new backup with an empty destination instead.");

            var access = _vaultKeySource.Open(pair, root, descriptor);
            // A missing vault or descriptor stops the pair before anything is copied, so no file
            // reaches the destination unencrypted.
            if (access.Vault is null || access.Descriptor is null)
                throw new System.InvalidOperationException($"'{pair.Name}': the vault at '{root}' could not be opened. The run was stopped so that nothing is written unencrypted.");

            // The descriptor is written to the destination only when the key source changed it or
            // the cache carried a newer one. Otherwise the destination copy stays untouched and
            // only the cache is refreshed.
            if (access.Changed || seedCache)
                VaultStore.Save(root, _targetStore, access.Descriptor);
            _vaultCache.StoreDescriptor(pairId, access.Descriptor);
            _vault = access.Vault;
            _vaultDescriptor = access.Descriptor;
            _vaultRoot = root;
            VaultStore.LogOpened(pair.Name, root, access.Changed);
            if (pair.ObfuscateNames)
            {
                if (TargetIsRemote)
                    throw new System.NotSupportedException($"'{pair.Name}': obfuscating names is not available for the destination '{root}' yet - only for folders and network shares.");
                if (!ArchiveIndexStore.Exists(root) && !ArchiveIndexRebuilder.HasStoredFiles(root) && DestinationHoldsBackupContent(root))
                    throw new System.InvalidOperationException(
                        $"'{pair.Name}': the destination '{root}' already holds a backup whose file names are visible. Obfuscating names can only be switched on for a destination that is still empty - otherwise half the archive would keep its readable names. Create a new backup with an empty destination instead.");

                if (pair.RecoveryAppCopy == SyncPair.RecoveryAppCopyEnum.None)
                {
                    pair.RecoveryAppCopy = SyncPair.RecoveryAppCopyEnum.Automatic;
                    Internals.Log?.Info("Sync pair '{0}': names are obfuscated, so a copy of the program is kept with the backup - without it there would be no way back into it.", pair.Name);
                }
                _obfuscated = ObfuscatedArchive.Open(root, _vault, pair.ID.ToString());
            }
        }

        /// <summary>
        /// True when the destination already holds at least one file, meaning switching encryption on
        /// would leave half the archive readable.
        /// </summary>
        private bool DestinationHoldsFiles(string root)
        {
            try
            {
                if (_targetStore is not null)
                {
                    // A remote store counts as non-empty at its first non-directory entry. Empty
                    // folders alone do not count.
                    foreach (var entry in _targetStore.Enumerate(string.Empty, recursive: true))
                        if (!entry.IsDirectory)
                            return true;
                    return false;
                }
                if (!Directory.Exists(root))
                    return false;
                // The enumeration is lazy and stops at the first file found.
                using var files = Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories).GetEnumerator();
                return files.MoveNext();
            }
            catch (System.Exception ex)
            {
                Internals.Log?.Debug("Checking whether '{0}' already holds files failed: {1}", root, ex.Message);
                // A check that throws counts as empty, so a failing listing does not block the
                // switch to encryption.
                return false;
            }
        }

        /// <summary>
        /// True when the destination holds files <b>outside</b> the obfuscated backup's own areas
        /// (root data folder, next to-do' program folder, vault metadata) - that is made
        /// backup content with readable names next to the obfuscated archive, which
        /// <see cref="ObfuscatedArchive.Open"/> cannot index (rebuilding would index readable
        /// names as if they were obfuscated).
        /// The vault's metadata files are tolerated - a destination a failed first attempt
        /// turned into a vault must still be switchable to obfuscation once the folder is
        /// otherwise empty.
        /// </summary>
        private static bool DestinationHoldsBackupContent(string root)
        {
            try
            {
                if (!Directory.Exists(root))
                    return false;
                string dataFolder = ObfuscatedArchive.DataRootIn(root);
                string programFolder = RecoveryDeployment.ProgramFolderIn(root);
                foreach (var path in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories))
                {
                    // The prefixes are compared without case. Files under the data folder, the
                    // program folder or the vault metadata do not count as readable content.
                    if (path.StartsWith(dataFolder, StringComparison.OrdinalIgnoreCase)
                        || path.StartsWith(programFolder, StringComparison.OrdinalIgnoreCase)
                        || VaultStore.IsVaultMetadataPath(Path.GetRelativePath(root, path)))
                        continue;
                    return true;
                }
                return false;
            }
            catch (System.Exception ex)
            {
                Internals.Log?.Debug("Checking whether '{0}' already holds backed-up content failed: {1}", root, ex.Message);
                return false;
            }
        }
    }
}
