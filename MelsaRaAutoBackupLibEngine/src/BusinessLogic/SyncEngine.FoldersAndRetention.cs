using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.Shared.Lib.Base.FileEx;
using MelsaRa.AutoBackup.LibEngine.Sync;
using MelsaRa.Shared.Lib.Base.Logging;
using MelsaRa.Shared.Lib.Base.Storage;
using MelsaRa.Sync.ChangeTracking;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic
{
    public partial class SyncEngine : Engine
    {
        /// <summary>Everything a run needs, laid out as its own object and computed exactly once.</summary>
        private sealed class PreparedRun
        {
            public SyncPair Pair { get; set; }
            public string Left { get; set; } = string.Empty;
            public string Right { get; set; } = string.Empty;
            public string BaselineDb { get; set; } = string.Empty;

            public bool ExemptRootDefaults { get; set; }

            /// <summary>The single source file a file-targeted run copies; empty for ordinary runs.</summary>
            public string OnlyFile { get; set; }

            /// <summary>True for a file-targeted run.</summary>
            public bool IsTargeted { get; set; }

            public FolderSnapshot LeftScan { get; set; }
            public FolderSnapshot RightScan { get; set; }

            public IReadOnlyCollection<string> LeftUnreadable { get; set; } = Array.Empty<string>();
            public IReadOnlyCollection<string> RightUnreadable { get; set; } = Array.Empty<string>();

            public IReadOnlyList<SyncAction> Dropped { get; set; } = Array.Empty<SyncAction>();
            public List<PendingItem> Undecided { get; set; } = new List<PendingItem>();
            public PathZone Excluded { get; set; } = PathZone.Empty;
            public bool IncludeSubfolders { get; set; }
            public SyncPlan Plan { get; set; }

            /// <summary>True when a preview planned over a foreign baseline: applying the run resets it first.</summary>
            public bool ResetForeignBaseline { get; set; }
        }

        // everything / folder / file plus record-level exceptions
        private sealed partial class PathZone
        {
            private readonly bool _everything;
            private readonly HashSet<string> _folders = new HashSet<string>(StringComparer.Ordinal);
            private readonly HashSet<string> _files = new HashSet<string>(StringComparer.Ordinal);
            private readonly HashSet<string> _except;

            private PathZone(IEnumerable<string> folders, IEnumerable<string> files, HashSet<string> except)
            {
                foreach (string folder in folders)
                {
                    string key = NormKey(folder);
                    // An empty folder key stands for the root itself, so it marks the whole tree
                    // rather than being stored as a folder entry.
                    if (key.Length == 0) { _everything = true; continue; }
                    _folders.Add(key);
                }
                foreach (string file in files)
                {
                    string key = NormKey(file);
                    if (key.Length > 0) _files.Add(key);
                }
                _except = except;
            }

            public static PathZone Of(IEnumerable<string> folders, IEnumerable<string> files)
            {
                var z = new PathZone(folders, files, null);
                // Zones that come out empty collapse to the shared Empty instance, so callers can
                // rely on IsEmpty instead of comparing contents.
                return z.IsEmpty ? Empty : z;
            }

            /// <summary>An empty collection matches nothing.</summary>
            public static PathZone OfFolders(IReadOnlyCollection<string> folders) =>
                folders.Count == 0 ? Empty : Of(folders, Array.Empty<string>());

            /// <summary>Merges several zones: empty ones drop out, a single zone passes through, and zones
            /// with exceptions cannot be merged.</summary>
            public static PathZone Union(params PathZone[] zones)
            {
                // Empty zones drop out first, so a union of one real zone and any number of empty
                // ones returns that zone itself, exceptions included; only two or more non-empty
                // zones reach the exception check below.
                List<PathZone> nonEmpty = zones.Where(z => !z.IsEmpty).ToList();
                if (nonEmpty.Count == 0) return Empty;
                if (nonEmpty.Count == 1) return nonEmpty[0];

                if (nonEmpty.Any(z => z._except != null))
                    throw new ArgumentException("Zones with exceptions cannot be merged", nameof(zones));

                var merged = new PathZone(Array.Empty<string>(), Array.Empty<string>(), null);
                foreach (PathZone zone in nonEmpty)
                {
                    merged._folders.UnionWith(zone._folders);
                    merged._files.UnionWith(zone._files);
                }
                // An "everything" zone swallows the rest: the result is rebuilt from a single
                // empty folder key, which sets _everything, and the merged folder and file sets
                // are discarded.
                return nonEmpty.Any(z => z._everything) ? new PathZone(new[] { "" }, Array.Empty<string>(), null)
                                                        : merged;
            }
        }

        private readonly List<SyncPair> _pairs = new List<SyncPair>();
        // rehead-14: the pair's run-report outcome.
        private string _pairRecycleFallbackExample = string.Empty;
        private readonly Dictionary<RunIssueReason, int> _pairErrorReasons = new Dictionary<RunIssueReason, int>();
        private readonly Dictionary<RunIssueReason, string> _pairErrorExamples = new Dictionary<RunIssueReason, string>();
        private readonly HashSet<DateTime> _pairArchiveStamps = new();
        private readonly HashSet<string> _onlineOnly = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> _onlineOnlySources = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> _unfinishedLeft = new HashSet<string>(StringComparer.Ordinal);
        private readonly HashSet<string> _unfinishedRight = new HashSet<string>(StringComparer.Ordinal);
        private readonly HashSet<string> _suppressedOnlineOnly = new HashSet<string>(StringComparer.Ordinal);
        private string _targetStoreRoot = string.Empty;
        // rehead-68: the vault root of the target when it holds an obfuscated (encrypted) mirror
        private string _vaultRoot = string.Empty;
        private VolumeSpaceMonitor _space = new VolumeSpaceMonitor(null, 256L << 20);

        // rehead-34: a target folder the disk-space watch has whole-folder skipped this run.
        private readonly Dictionary<string, long> _awaitingRelease = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);

        // rehead-76: source-entry faults found while the pair's plan was built, carried out with the run's other issues
        private readonly List<RunIssue> _mappingIssues = new List<RunIssue>();

        // rehead-13: the run's collected per-path issues, live-readable through Progress while it runs.
        public RunIssueLog Issues { get; } = new RunIssueLog();

        private readonly HashSet<Guid> _sideUnavailablePairs = new HashSet<Guid>();
        private readonly HashSet<Guid> _hardSideUnavailablePairs = new HashSet<Guid>();

        // Per-launch vault key cache.
        private VaultKeyCache _vaultCache = new VaultKeyCache(AppConfig.VaultKeyCacheDirectory);
        // DefaultVaultKeySource when set, otherwise a source over the cached vault keys.
        private IVaultKeySource _vaultKeySource = DefaultVaultKeySource ?? new CachedVaultKeySource(new VaultKeyCache(AppConfig.VaultKeyCacheDirectory));

        public SyncEngine()
        {
        }

        private readonly HashSet<string> _scanUnreadable = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> _scanExcludedFolders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> _scanExcludedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // How often the scan pushes its running counts to the UI. Far below the number of entries visited: a
        // drive holds on the order of ten thousand of them and two sides are walked, so reporting every one
        // cost more than the enumeration itself.
        private static readonly TimeSpan ScanReportInterval = TimeSpan.FromMilliseconds(250);
        private readonly Stopwatch _scanReportClock = Stopwatch.StartNew();
        private TimeSpan _lastScanReport = TimeSpan.MinValue;

        /// <summary>
        /// The used and free bytes of the filesystem an archive lives on, or null when the store cannot
        /// report a capacity.
        /// </summary>
        public static Func<ArchiveSource, (long Used, long Free)?> RetentionCapacity { get; set; } =
            archive => archive.GetCapacity() is (long total, long free) ? (total - free, free) : null;

        /// <summary>
        /// Test override for <see cref="RetentionCapacity"/>; intercepts the capacity query of every
        /// archive so a pair can be reproduced against a target whose filesystem report never changes.
        /// Null falls through to <see cref="RetentionCapacity"/>.
        /// </summary>
        public Func<ArchiveSource, (long Used, long Free)?> RetentionCapacityOverride { get; set; }

        private void SyncEmptyDirectories(PreparedRun run)
        {
            SyncPair pair = run.Pair;

            // The record enables the delete detection: a folder that was in both mirrors on the last run
            // but is gone from one now was removed on that side; one that is simply new comes over.
            // The first run of a pair has no record and stays purely additive.
            string recordPath = FolderRecord.PathFor(run.BaselineDb);
            // Load returns null when there is no usable record for this left/right pair; that case
            // falls back to the change tracker's history below.
            FolderRecord before = FolderRecord.Load(recordPath, run.Left, run.Right);
            bool firstSync = false;
            if (before == null)
            {
                try
                {
                    using (var tracker = new ChangeTracker(run.BaselineDb, OptionsFor(pair)))
                    {
                        // Only a pair whose tracker holds history for neither replica counts as a
                        // first sync; if the tracker cannot be opened, firstSync stays false and
                        // no folder is treated as new.
                        firstSync = !tracker.HasHistory(ReplicaLeft) && !tracker.HasHistory(ReplicaRight);
                    }
                }
                catch (Exception ex)
                {
                    MelsaRa.Shared.Lib.Base.Logging.Internals.Log?.Debug("Could not tell whether '{0}' was synchronized before: {1}", run.Left, ex.Message);
                }
            }
            // A deletion is only trusted for a folder the record lists on both sides; without a
            // record nothing qualifies, so no empty folder is removed.
            Func<string, bool> wasInBoth = rel => before != null && before.Left.Contains(rel) && before.Right.Contains(rel);

            // A folder that is new anywhere may never be deleted.
            var leftDirs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var rightDirs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Removal runs before creation on purpose: each pass fills the set of folders still
            // present on its mirror side, and CreateNewEmptyDirs then reads those sets to see what
            // is missing. Reversing the order would leave the sets empty.
            RemoveOrphanEmptyDirs(run.Left, run.Right, pair, wasInBoth, rightDirs);
            RemoveOrphanEmptyDirs(run.Right, run.Left, pair, wasInBoth, leftDirs);
            if (CancelRequested) return;

            // With a record, a folder is new when the record did not list it on this side; without
            // one, every folder counts as new only on a first sync, so a run with history but no
            // record creates nothing.
            CreateNewEmptyDirs(run.Left, run.Right, leftDirs, rightDirs,
                rel => before != null ? !before.Left.Contains(rel) : firstSync);
            CreateNewEmptyDirs(run.Right, run.Left, rightDirs, leftDirs,
                rel => before != null ? !before.Right.Contains(rel) : firstSync);

            // A folder that both sides had last time stays recorded for both while only one side still holds it.
            if (before != null)
            {
                foreach (string rel in before.Left)
                {
                    // If a folder the record had on both sides now exists on only one, it is
                    // written back as present on both. The removal that could not happen this
                    // time, for example because the folder is no longer empty, then stays
                    // detectable on a later run.
                    if (before.Right.Contains(rel) && leftDirs.Contains(rel) != rightDirs.Contains(rel))
                    {
                        leftDirs.Add(rel);
                        rightDirs.Add(rel);
                    }
                }
            }

            // The record is written even after a partial pass, but a cancel during removal returns
            // before this line and keeps the old record.
            new FolderRecord(run.Left, run.Right, leftDirs, rightDirs).Save(recordPath);
        }

        /// <summary>
        /// Creates source folders that are new relative to the record (and so far missing in the mirror).
        /// </summary>
        private void CreateNewEmptyDirs(
            string sourceRoot,
            string mirrorRoot,
            HashSet<string> sourceDirs,
            HashSet<string> mirrorDirs,
            Func<string, bool> isNew)
        {
            // Takes a snapshot with ToList because the loop adds to mirrorDirs. sourceDirs is left
            // untouched here, but the snapshot guards against the same set being passed for both.
            foreach (string rel in sourceDirs.ToList())
            {
                if (CancelRequested) return;
                if (mirrorDirs.Contains(rel) || !isNew(rel)) continue;

                string sourceDir = Path.Combine(sourceRoot, rel);
                string mirrorDir = Path.Combine(mirrorRoot, rel);
                try
                {
                    // Only a source folder that is truly empty is created here. Folders with
                    // content reach the mirror through the file copy.
                    if (Directory.EnumerateFileSystemEntries(sourceDir).Any()) continue;
                    if (FileOps.DirectoryExists(mirrorDir)) continue;
                    FileOps.CreateDirectory(mirrorDir);
                }
                catch (Exception ex)
                {
                    MelsaRa.Shared.Lib.Base.Logging.Internals.Log?.Warning("Could not create the new empty folder '{0}': {1}", mirrorDir, ex.Message);
                    // A failed create is left out of mirrorDirs, so the record does not claim the
                    // mirror holds it.
                    continue;
                }
                // Records the folder and every ancestor as present in the mirror. For "a\b\c" that
                // adds "a\b\c", "a\b" and "a", so the record does not later read those parents as
                // missing.
                for (string d = rel; !string.IsNullOrEmpty(d); d = Path.GetDirectoryName(d))
                    mirrorDirs.Add(d);
            }
        }

        // Removes the target's empty directories that are not in the source mirror. mayRemove is the safety
        // switch of empty-folder syncing: null removes every such folder, otherwise only the folders it accepts.
        private void RemoveOrphanEmptyDirs(string sourceRoot, string mirrorRoot, SyncPair pair, Func<string, bool> mayRemove, HashSet<string> kept)
        {
            if (!FileOps.DirectoryExists(mirrorRoot)) return;
            RemoveOrphanEmptyDirsBelow(new DirectoryInfo(mirrorRoot), sourceRoot, mirrorRoot, pair, RecoveryDeployment.ProgramFolderIn(mirrorRoot), mayRemove, kept);
        }

        private void RemoveOrphanEmptyDirsBelow(DirectoryInfo folder, string sourceRoot, string mirrorRoot, SyncPair pair, string programFolder, Func<string, bool> mayRemove, HashSet<string> kept)
        {
            DirectoryInfo[] subs;
            try { subs = folder.GetDirectories(); }
            catch (Exception ex) { MelsaRa.Shared.Lib.Base.Logging.Internals.Log?.Debug("Empty folder cleanup skips '{0}': {1}", folder.FullName, ex.Message); return; }
            foreach (DirectoryInfo sub in subs)
            {
                if (CancelRequested) return;
                // Links are skipped before the recursion, so a pass never walks or deletes outside
                // the mirror tree.
                if (ReparsePoints.ShouldSkipDir(sub)) continue; // never recurse into a link target (fbs-epzh)
                if (IsGloballyExcluded(sub.FullName, pair.IncludeCloudFolders, false)) continue;
                if (IsUnderOrEqual(sub.FullName, programFolder)) continue;
                // Mirror content owned by the source repository must never look orphan (fbs-r1o2).
                if (IsUnderOrEqual(sub.FullName, sourceRoot)) continue;
                // The walk goes depth-first, children before the parent, so a chain of nested
                // empty folders can be removed bottom-up in one pass.
                RemoveOrphanEmptyDirsBelow(sub, sourceRoot, mirrorRoot, pair, programFolder, mayRemove, kept);

                string rel = GetRelativePath(mirrorRoot, sub.FullName);
                bool removed = false;
                try
                {
                    // The folder must be missing from the source, accepted by mayRemove and empty
                    // at the moment of removal. Any entry left inside, including a child that was
                    // kept, blocks the delete.
                    if (!FileOps.DirectoryExists(Path.Combine(sourceRoot, rel)) // only gone, not wholly excluded there
                        && (mayRemove == null || mayRemove(rel)) // the deletion is known to originate on that side
                        && !Directory.EnumerateFileSystemEntries(sub.FullName).Any())
                    {
                        DisposeEmptyDirectory(sub, pair.DeletionDisposal);
                        removed = true;
                    }
                }
                catch (Exception ex) { MelsaRa.Shared.Lib.Base.Logging.Internals.Log?.Warning("Could not remove the folder '{0}', which no longer exists in the source: {1}", sub.FullName, ex.Message); }
                // Every folder that survives is recorded as still present on this side, whatever
                // the reason. A null kept set only skips that bookkeeping.
                if (!removed) kept?.Add(rel);
            }
        }

        // Disposes of a folder that no longer exists in the source and is empty: per DeletionDisposal.
        // Directories inside the encrypted vault of an obfuscated target are never removed.
        private void DisposeEmptyDirectory(DirectoryInfo directory, SyncPair.DeletionDisposalEnum disposal)
        {
            string path = directory.FullName;
            if (TargetIsObfuscated && IsUnderVaultRoot(path))
            {
                return; // defensive: never prune inside the encrypted store
            }
            // If the recycle bin cannot take the folder, the code falls through to a permanent
            // delete rather than keeping it.
            if (disposal == SyncPair.DeletionDisposalEnum.RecycleBin && RecycleBin.TryRecycle(path, out _))
            {
                return;
            }
            if ((directory.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                // The read-only flag is cleared first because DirectoryInfo.Delete can be refused
                // on a read-only directory.
                directory.Attributes = directory.Attributes & ~FileAttributes.ReadOnly;
            }
            // A non-recursive delete throws if anything appeared in the folder since the emptiness
            // check, so no content is ever removed here.
            directory.Delete(recursive: false);
        }

        /// <summary>
        /// One counting callback of a directory walk: called once per directory with how many entries it holds.
        /// The progress display is refreshed at most once per <see cref="ScanReportInterval"/>.
        /// </summary>
        private void ReportScanProgress(string folder, int entriesInFolder)
        {
            // The +1 counts the directory itself along with its entries. A folder with 5 files
            // adds 6.
            ProgressStatusAllFolders.ScannedEntries += entriesInFolder + 1;
            ProgressStatusAllFolders.ScanningFolder = folder ?? "";
            TimeSpan now = _scanReportClock.Elapsed;
            // The first call always reports, because of the MinValue sentinel; after that, calls
            // within 250 ms of the last report only update the counters.
            if (_lastScanReport != TimeSpan.MinValue && now - _lastScanReport < ScanReportInterval) return;
            _lastScanReport = now;
            ReportProgress();
        }

        private void ReportActionStart(SyncAction action)
        {
            ProgressStatusAllFolders.SourcePath = action.SourceFullPath ?? action.TargetFullPath ?? "";
            ProgressStatusAllFolders.SourceFileName = Path.GetFileName(action.TargetFullPath ?? action.RelativePath ?? "");
            ProgressStatusAllFolders.SourceFileLength = action.Bytes;
            ProgressStatusAllFolders.TargetPath = action.TargetFullPath ?? "";
            ProgressStatusAllFolders.BytesCopiedOfCurrentFile = 0;
            ReportProgress();
        }

        private void ReportActionFinish(SyncAction action)
        {
            ProgressStatusAllFolders.Files[FileObject.CopyResult.Success].Count++;
            // Only operations that move file data add to the copied byte total. Deletes and other
            // operations still count toward the file tally.
            if (action.Op == SyncOp.Copy || action.Op == SyncOp.Overwrite || action.Op == SyncOp.VersionCopy || action.Op == SyncOp.Conflict)
            {
                ProgressStatusAllFolders.Files[FileObject.CopyResult.Success].Length += action.Bytes;
            }
            ProgressStatusAllFolders.BytesCopiedOfCurrentFile = 0;
            ReportProgress();
        }

        private static string GetRelativePath(string root, string fullPath)
            => Path.GetRelativePath(root, fullPath).Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar);

        // rehead-63: Per-file retention runs after the mirror update of each pair of the run.
        private void PruneManagedRetention()
        {
            if (_prepared == null) return;
            // Pairs with name obfuscation are pruned by PruneAfterRun while their vault is open.
            foreach (SyncPair pair in _prepared.Select(r => r.Pair).Where(p => p != null).Distinct())
            {
                if (CancelRequested) return;
                if (pair.IsNameObfuscationActive) continue;
                Prune(pair, obfuscated: null);
            }
            // Clearing this set after the pass means evidence of stray versions applies to one run
            // only.
            _pairsWithStrayVersions.Clear();
        }

        /// <summary>
        /// rehead-68: per-file retention for one pair with name obfuscation, run right after its mirror update
        /// while that pair's vault is open. No-op for other pairs and for cancelled runs.
        /// </summary>
        private void PruneAfterRun(SyncPair pair)
        {
            if (pair == null || !pair.IsNameObfuscationActive || _obfuscated == null) return;
            if (CancelRequested) return;
            // Cleanup switches the progress display to its own operation; the run's operation is restored afterwards.
            ProgressStatus.OperationType operation = ProgressStatusAllFolders.Operation;
            try { Prune(pair, _obfuscated); }
            finally
            {
                ProgressStatusAllFolders.Operation = operation;
                ReportProgress();
            }
        }

        /// <summary>
        /// The age and count limits of a pair's version cleanup, and whether the cleanup applies at all.
        /// Backup pairs and versioned archives keep the user's limits and are cleaned only under
        /// ManagedRetention; every other pair is capped at <see cref="FallbackVersionMaxAgeDays"/> days and
        /// 3 versions per file. 0 means no limit of that kind.
        /// </summary>
        public static bool RetentionLimitsFor(SyncPair pair, out int maxAgeDays, out int maxVersions)
        {
            maxAgeDays = pair.MaxVersionAgeDays;
            maxVersions = pair.MaxVersionsPerFile;

            if (pair.IsBackupMode || pair.DeletionDisposal == SyncPair.DeletionDisposalEnum.VersionedArchive)
            {
                // The user's own limits pass through untouched here, and cleanup runs only when
                // ManagedRetention is on.
                return pair.ManagedRetention;
            }

            // Worked example: a user limit of 0 becomes the fallback; a limit of 10 becomes
            // min(10, fallback). The version count works the same way with 3 as the cap, so 5
            // becomes 3 and 0 becomes 3.
            maxAgeDays = maxAgeDays > 0 ? Math.Min(maxAgeDays, FallbackVersionMaxAgeDays) : FallbackVersionMaxAgeDays;
            maxVersions = maxVersions > 0 ? Math.Min(maxVersions, FallbackVersionsPerFile) : FallbackVersionsPerFile;
            return true;
        }

        // Remembers a pair whose run left versions on its target (a recycle fallback or an archived copy),
        // so that its cleanup runs.
        private void NoteStrayVersionEvidence(SyncPair pair)
        {
            if (pair == null) return;
            // Evidence is any recycle fallback or any archive stamp seen in this pair's run. A
            // pair with neither is skipped by Prune.
            if (_pairRecycleFallbacks > 0 || _pairArchiveStamps.Count > 0)
            {
                _pairsWithStrayVersions.Add(pair.ID);
            }
        }
        private readonly HashSet<Guid> _pairsWithStrayVersions = new();

        // Per pair, the destination paths of source files whose names look like archived versions.
        private readonly Dictionary<Guid, HashSet<string>> _sourceLookalikesByPair = new();
        private readonly Dictionary<Guid, string> _reportPathByPair = new();

        // rehead-17: records the destination paths of source files whose names look like archived versions:
        // they are live files under their own name, so they are never retention candidates.
        private void RememberSourceLookalikes(SyncPair pair, string destinationRoot, FolderSnapshot source)
        {
            foreach (TrackedFile entry in source.Files)
            {
                if (entry.IsFolder) continue;
                if (!PairArchiveReader.TryParseArtifact(Path.GetFileName(entry.RelativePath), out _, out _)) continue;
                if (!_sourceLookalikesByPair.TryGetValue(pair.ID, out HashSet<string> keys))
                {
                    _sourceLookalikesByPair[pair.ID] = keys = new HashSet<string>(StringComparer.Ordinal);
                }
                // Keys are upper-cased, with any max-path prefix removed, so lookups ignore case
                // and prefix form.
                keys.Add(LookalikeKey(Path.Combine(destinationRoot, entry.RelativePath)));
            }
        }

        private static string LookalikeKey(string fullPath)
            => (FileOps.RemoveMaxPathPrefix(fullPath) ?? fullPath).ToUpperInvariant();

        private TimeSpan _lastCleanupReport = TimeSpan.MinValue;

        private Func<string, bool> LiveFileTestFor(SyncPair pair)
        {
            // Null means "no live files to protect", and VersionPruner receives it as such.
            if (!_sourceLookalikesByPair.TryGetValue(pair.ID, out HashSet<string> lookalikes) || lookalikes.Count == 0) return null;
            // The vault suffix is stripped so that an encrypted destination name maps back to the
            // same key as the plain path.
            return path => lookalikes.Contains(LookalikeKey(VaultFormat.StripSuffix(path)));
        }

        private ArchiveSource ArchiveForRetention(string root)
            => TargetIsRemote && string.Equals(_targetStoreRoot, root, StringComparison.OrdinalIgnoreCase)
                ? ArchiveSource.Borrowed(root, _targetStore)
                : ArchiveSource.For(root);

        private static long ReserveFor((long Used, long Free)? capacity)
        {
            // No capacity, or a report of zero used bytes, means no reserve; only the age and
            // count limits then apply.
            if (capacity == null || capacity.Value.Used <= 0) return 0;
            // The reserve is about 3% of used space, clamped between ReserveMinBytes and
            // ReserveMaxBytes. For example, 33 GB used gives about 1 GB before the clamp.
            long scaled = capacity.Value.Used / 33;
            return Math.Max(ReserveMinBytes, Math.Min(ReserveMaxBytes, scaled));
        }

        private Func<long> FreeSpaceProvider(ArchiveSource archive, bool hasCapacity)
        {
            if (!hasCapacity) return null;
            // If a later query loses the capacity, free space reads as unlimited, so no
            // space-driven deletion is triggered.
            return () => CapacityOf(archive)?.Free ?? long.MaxValue;
        }

        private (long Used, long Free)? CapacityOf(ArchiveSource archive)
        {
            // A set override replaces the static provider for this engine only.
            return (RetentionCapacityOverride ?? RetentionCapacity)(archive);
        }

        private void Prune(SyncPair pair, ObfuscatedArchive obfuscated)
        {
            if (!RetentionLimitsFor(pair, out int maxAgeDays, out int maxVersions)) return;

            // A plain mirror is cleaned only when a run left versions on it.
            if (!pair.IsBackupMode && pair.DeletionDisposal != SyncPair.DeletionDisposalEnum.VersionedArchive
                && !_pairsWithStrayVersions.Contains(pair.ID)) return;

            string root = pair.Right;
            if (string.IsNullOrEmpty(root)) return;

            BeginCleanupProgress();
            MelsaRa.Shared.Lib.Base.Logging.Internals.Log?.Info("Retention '{0}': checking old versions in '{1}'", pair.Name, root);
            Stopwatch sw = Stopwatch.StartNew();
            try
            {
                // The mirror target is already open through the borrowed _targetStore instance; reuse it for
                // remote targets, and keep For() for local directories (rehead-65).
                using ArchiveSource retention = ArchiveForRetention(root).WithIndex(obfuscated);
                // rehead-66: keep enough free space on the destination that a later copy still fits; without a
                // reported capacity only the count and age limits apply.
                var capacity = CapacityOf(retention);
                long reserve = ReserveFor(capacity);
                VersionPruner.PruneResult result = VersionPruner.Prune(
                    root,
                    DateTime.Now,
                    reserve,
                    FreeSpaceProvider(retention, capacity.HasValue),
                    () => CancelRequested,
                    maxAgeDays,
                    maxVersions,
                    retention,
                    LiveFileTestFor(pair),
                    ReportCleanupProgress);
                if (result.ReclaimNeeded)
                {
                    ReportSpaceReclaim(pair, root, reserve, result);
                }
                if (obfuscated != null)
                {
                    SaveObfuscatedIndex();
                }
                MelsaRa.Shared.Lib.Base.Logging.Internals.Log?.Info("Retention '{0}': pruned {1} old version(s), reclaimed {2} bytes ({3} entries checked, {4} old version(s) found, took {5} ms{6}).",
                    pair.Name, result.Deleted, result.ReclaimedBytes, result.CheckedEntries, result.FoundVersions, sw.ElapsedMilliseconds,
                    CancelRequested ? ", cancelled" : "");
                // rehead-78: a pair that removed old versions is recorded in the activity history.
                if (result.Deleted > 0)
                {
                    AppConfig.Settings.AddActivity("Cleanup", pair.Name, DateTime.Now);
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, so one pair's cleanup cannot abort the
                // others or the run.
                MelsaRa.Shared.Lib.Base.Logging.Internals.Log?.Error(nameof(PruneManagedRetention), ex);
            }
        }

        /// <summary>
        /// Rehead-66: the cleanup found the destination short of the space reserve and removed old
        /// archive versions (or could not free enough). Leaves a note on the pair - live strip and the
        /// run report - so the user learns the storage is filling up.
        /// </summary>
        private void ReportSpaceReclaim(SyncPair pair, string root, long reserve, VersionPruner.PruneResult result)
        {
            var notice = new SpaceReclaimNotice
            {
                PairName = pair.Name,
                DeficitBytes = result.ReclaimDeficitBytes,
                AvailableBytes = result.ReclaimAvailableBytes,
                Deleted = result.ReclaimDeleted,
                FreedBytes = result.ReclaimFreedBytes,
                Protected = result.ReclaimProtected,
                Skipped = result.ReclaimSkipped,
            };
            if (notice.Skipped)
            {
                MelsaRa.Shared.Lib.Base.Logging.Internals.Log?.Warning(
                    "Retention '{0}': '{1}' is low on space ({2} bytes short of the reserve of {3} bytes), but the old versions that may "
                    + "be removed would free only {4} bytes ({5} recent or newest version(s) are protected) - nothing was removed for "
                    + "space; the destination is mostly filled by other data",
                    pair.Name, root, notice.DeficitBytes, reserve, notice.AvailableBytes, notice.Protected);
            }
            else
            {
                MelsaRa.Shared.Lib.Base.Logging.Internals.Log?.Warning(
                    "Retention '{0}': '{1}' is low on space ({2} bytes short of the reserve of {3} bytes) - removed {4} old version(s), freed {5} bytes; "
                    + "{6} recent or newest version(s) are protected",
                    pair.Name, root, notice.DeficitBytes, reserve, notice.Deleted, notice.FreedBytes, notice.Protected);
            }
            ProgressStatusAllFolders.SpaceReclaims.Add(notice);
            // The note goes into the run report only if that pair has a report path; a failed
            // update is logged, but the live note stays.
            if (_reportPathByPair.TryGetValue(pair.ID, out string reportPath)
                && !RunReportStore.Update(reportPath, report => { report.SpaceReclaim = notice; }))
            {
                MelsaRa.Shared.Lib.Base.Logging.Internals.Log?.Warning(
                    "Retention '{0}': the low-space note could not be added to the run report '{1}'", pair.Name, reportPath);
            }
        }

        /// <summary>
        /// Opens the cleanup phase of the progress display and resets its counters.
        /// </summary>
        private void BeginCleanupProgress()
        {
            ProgressStatusAllFolders.Operation = ProgressStatus.OperationType.RunCleanup;
            ProgressStatusAllFolders.CleanupStage = VersionPruner.PruneStage.Searching;
            ProgressStatusAllFolders.CleanupDone = 0L;
            ProgressStatusAllFolders.CleanupTotal = 0L;
            ProgressStatusAllFolders.CleanupFolder = "";
            // The throttle clock is started now, so the first progress callback within 250 ms is
            // held back unless its stage changed.
            _lastCleanupReport = _scanReportClock.Elapsed;
            ReportProgress();
        }

        private void ReportCleanupProgress(VersionPruner.PruneProgress progress)
        {
            bool stageChanged = ProgressStatusAllFolders.CleanupStage != progress.Stage;
            ProgressStatusAllFolders.CleanupStage = progress.Stage;
            ProgressStatusAllFolders.CleanupDone = progress.Done;
            ProgressStatusAllFolders.CleanupTotal = progress.Total;
            ProgressStatusAllFolders.CleanupFolder = progress.Folder ?? "";
            TimeSpan now = _scanReportClock.Elapsed;
            // A stage change always reports immediately; otherwise reports are throttled to the
            // same interval the scan uses.
            if (!stageChanged && now - _lastCleanupReport < ScanReportInterval)
            {
                return;
            }
            _lastCleanupReport = now;
            ReportProgress();
        }
    }
}
