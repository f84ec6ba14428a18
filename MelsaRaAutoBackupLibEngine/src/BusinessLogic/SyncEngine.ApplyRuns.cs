using MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto;
using MelsaRa.AutoBackup.LibEngine.Sync;
using MelsaRa.Shared.Lib.Base;
using MelsaRa.Shared.Lib.Base.Logging;
using MelsaRa.Shared.Lib.Base.Storage;
using MelsaRa.Shared.Lib.Base.FileEx;
using MelsaRa.Sync.ChangeTracking;
using System.Collections.Generic;
using System.Diagnostics;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using static MelsaRa.Shared.Lib.Base.Logging.Internals;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic
{
    /// <summary>
    /// Backup engine built on a <see cref="SyncPlan"/>: compares source and target once
    /// against the baseline database and then works only off the plan.
    /// </summary>
    public partial class SyncEngine : Engine
    {
        /// <summary>
        /// Removes the undecided-file actions a pair is set to skip anyway: whatever an
        /// older run still has on its list would otherwise lead to a copy, half-done
        /// source files included.
        /// </summary>
        private void DropSuppressedActions(SyncPlan plan)
        {
            if (_suppressedOnlineOnly.Count == 0 || plan == null) return;

            int removed = plan.Actions.RemoveAll(a =>
                a.Direction == SyncSide.LeftToRight &&
                (a.Op == SyncOp.Copy || a.Op == SyncOp.Overwrite
                    || a.Op == SyncOp.VersionCopy || a.Op == SyncOp.Conflict)
                && _suppressedOnlineOnly.Contains(NormKey(a.RelativePath)));

            if (removed > 0)
            {
                Internals.Log?.Info("{0} online-only file(s) are not backed up: the pair is set to skip them", removed);
            }
        }

        /// <summary>
        /// Marks the copies of this run whose source files are online-only placeholders
        /// (their content has to be fetched from the cloud first) and puts them after the
        /// copies that work locally.
        /// </summary>
        private void MarkCloudDownloads(SyncPlan plan)
        {
            // Tells the plan which source files are only placeholders right now, so the
            // locally available files are copied first.
            int marked = plan?.MarkCloudDownloads(_onlineOnlySources) ?? 0;
            if (marked == 0) return;

            Internals.Log?.Info(
                "{0} of {1} planned file(s) have to be fetched from the cloud first " +
                "({2} bytes); they run last so the locally available files are backed up right away",
                marked, plan.Actions.Count, plan.CloudBytesToDownload);
        }

        /// <summary>
        /// Carries out one run that had its folders read already (or, for a catch-up
        /// run, plans without reading them).
        /// </summary>
        private void ApplyRun(PreparedRun run)
        {
            SyncPair pair = run.Pair;
            // The counters and unfinished sets belong to one run and are reset here, so nothing
            // carries over from an earlier pair handled by the same engine.
            _filesCopied = _filesDeleted = _filesMoved = 0;
            _bytesProcessed = 0;
            _unfinishedLeft.Clear();
            _unfinishedRight.Clear();
            _mappingIssues.Clear();
            // Actions dropped while preparing the run count as unfinished, so the state commit
            // holds those paths back and a later run still sees them as to do.
            foreach (SyncAction dropped in run.Dropped)
            {
                NoteUnfinished(dropped);
            }

            if (run.IsTargeted)
            {
                // A catch-up run leaves out the folder mirroring, the second scan and the state
                // commit; it records only its finished actions.
                ApplyTargetedRun(run);
                return;
            }

            try
            {
                ApplyFullRun(run);
            }
            catch (UserCanceledException)
            {
                // A cancelled run still writes down the work it leaves open.
                WriteRemainingWorkOnCancel(run);
                // Cancellation is rethrown so the caller still sees the run as cancelled after the
                // remaining work has been written down.
                throw;
            }
            catch (Exception ex)
            {
                // A run that dies in the middle (a backup drive pulled out) must not
                // cost the files that were already brought over: the baseline does not
                // know them, and the next run would report every one of them as still
                // to do.
                try
                {
                    // Only the first _actionsDone actions of the plan are recorded, the ones the
                    // run got through before it failed; a later action is left for the next run
                    // even if it had partly started.
                    int recorded = RecordFinishedActions(run, run.Plan.Actions.Take(_actionsDone));
                    if (recorded > 0)
                    {
                        Internals.Log?.Info("Sync pair '{0}': the run failed after {1} file(s); these are " +
                                  "written down and will not be copied again", pair.Name, recorded);
                    }
                }
                catch (Exception recordEx)
                {
                    Internals.Log?.Warning("After the failure '{0}', what was done could not be written " +
                                 "down: {1}", ex.Message, recordEx.Message);
                }
                // The original exception is rethrown after the record attempt, so a failure while
                // recording only adds a warning and never replaces the cause of the failed run.
                throw;
            }
        }

        private void ApplyFullRun(PreparedRun run)
        {
            SyncPair pair = run.Pair;
            if (run.ResetForeignBaseline)
            {
                using (var tracker = new ChangeTracker(run.BaselineDb, OptionsFor(pair)))
                {
                    ResetBaseline(tracker, run.BaselineDb, run.Left, run.Right);
                }
            }
            Apply(run.Plan);
            // A one-way run mirrors the source's folder structure to the destination;
            // an obfuscated archive keeps no folder structure.
            if (!pair.IsTwoWay && !TargetIsObfuscated)
            {
                FolderSnapshot knownTarget = null;
                // The recorded destination state only saves creates for folders it already knows;
                // with null, every source folder gets a create.
                if (UseRecordedDestinationState(pair))
                {
                    using (ChangeTracker tracker = new ChangeTracker(run.BaselineDb, OptionsFor(pair)))
                    {
                        knownTarget = tracker.TryGetCommittedState(ReplicaRight, run.Right);
                    }
                }

                MirrorDirectoryStructure(run.Left, run.Right, pair, run.IncludeSubfolders, pair.Right,
                    BuildKnownTargetDirectories(knownTarget));
            }

            // Renames may have emptied folders on the destination; the scan below
            // reads the destination folder by folder, so those folders are removed
            // first (deepest first, only empty ones).
            CleanupEmptyDirectories(run);

            using (ChangeTracker tracker = new ChangeTracker(run.BaselineDb, OptionsFor(pair)))
            {
                // Once both folders are read: what the two sides hold now is what the
                // run is committed to and goes back into the baseline.
                FolderSnapshot leftActual = ScanSide(run.Left, pair, run.IncludeSubfolders, out IReadOnlyCollection<string> leftUnreadable, out PathZone leftKept, pair.Right, destinationSide: false, onlyFile: run.OnlyFile, exemptRootDefaults: run.ExemptRootDefaults);
                Stopwatch destinationRead = Stopwatch.StartNew();
                // The program folder that the recovery deployment puts into the destination is
                // left out of the destination scan as an excluded subtree.
                FolderSnapshot rightActual = ScanSide(run.Right, pair, run.IncludeSubfolders, out IReadOnlyCollection<string> rightUnreadable, out PathZone rightKept, RecoveryDeployment.ProgramFolderIn(run.Right), destinationSide: true, onlyFile: run.OnlyFile, exemptRootDefaults: run.ExemptRootDefaults);
                destinationRead.Stop();
                Internals.Log?.Info("Reading the destination '{0}' for the recorded state took {1} ms ({2} entries)",
                    run.Right, destinationRead.ElapsedMilliseconds, rightActual.Files.Count);
                // Paths that the scans left out, could not read, or that were excluded
                // since the plan keep their recorded state.
                PathZone excludedSincePlan = ExcludedSinceThePlan(run, PathZone.Union(leftKept, rightKept));
                // The paths unreadable at planning time and those unreadable now are both kept, so
                // a folder that failed to read in either scan keeps its recorded state rather than
                // being committed as empty.
                PathZone[] leftKeep = { PathZone.OfFolders(run.LeftUnreadable), PathZone.OfFolders(leftUnreadable), run.Excluded, excludedSincePlan };
                PathZone[] rightKeep = { PathZone.OfFolders(run.RightUnreadable), PathZone.OfFolders(rightUnreadable), run.Excluded, excludedSincePlan };
                leftActual = KeepRecordedState(tracker, ReplicaLeft, run.Left, leftActual, leftKeep);
                rightActual = KeepRecordedState(tracker, ReplicaRight, run.Right, rightActual, rightKeep);
                // Called after the kept zones have been merged back, so it is given the full left
                // state.
                RememberSourceLookalikes(pair, run.Right, leftActual);
                // Skipped online-only files are held back from the committed state, so a
                // later run can still back them up.
                foreach (string skipped in _suppressedOnlineOnly) _unfinishedLeft.Add(skipped);
                // This runs before HoldBackUnfinished because it adds to _unfinishedLeft, and the
                // later hold-back has to see those paths.
                leftActual = HoldBackChangedDuringRun(pair, run, leftActual, leftKeep);
                tracker.CommitState(ReplicaLeft,
                    HoldBackUnfinished(tracker, ReplicaLeft, run.Left,
                        HoldBackChangedDuringTwoWayRun(pair, run, run.Left, leftActual, run.LeftScan, SyncSide.RightToLeft, leftKeep),
                        _unfinishedLeft));
                tracker.CommitState(ReplicaRight,
                    HoldBackUnfinished(tracker, ReplicaRight, run.Right,
                        HoldBackChangedDuringTwoWayRun(pair, run, run.Right, rightActual, run.RightScan, SyncSide.LeftToRight, rightKeep),
                        _unfinishedRight));
                // What now sits in the destination is added to the pair's totals (an
                // encrypted destination counts the size of its files on disk).
                _pairTotalsKnown = true;
                // The totals are added to and never reset in this method, so the same engine run
                // over several destination folders sums them up.
                _pairArchiveFiles += rightActual.Files.Count;
                foreach (TrackedFile file in rightActual.Files)
                {
                    // For an encrypted destination the snapshot holds plain lengths, so the size
                    // on disk is worked out again from the plain length and the vault chunk size.
                    _pairArchiveBytes += TargetIsEncrypted && !file.IsFolder
                        ? VaultFormat.CipherLength(file.Length, _vault.ChunkSize)
                        : file.Length;
                    // One of this engine's versions only if the pattern accepts the whole
                    // name.
                    if (PairArchiveReader.TryParseArtifact(
                        Path.GetFileName(file.RelativePath), out _, out DateTime artifactStamp))
                    {
                        _pairArchiveStamps.Add(artifactStamp);
                    }
                }
            }

            // The pending-work register is written only after the state commit has succeeded; a
            // run that throws before this point leaves the old register in place.
            WritePendingWork(run);

            // Local time is stored here, while the file stamps in the snapshots are UTC.
            pair.DateLastRun = DateTime.Now;
        }

        /// <summary>
        /// Two-way runs committed the actual state of both sides, so a change in a
        /// folder while the run was still at work could only come back on the next run
        /// if it is not recorded. Whatever was written through the run itself keeps the
        /// committed copy, and so does anything a kept zone covers; the rest goes back
        /// to what the folder held when it was scanned.
        /// </summary>
        private FolderSnapshot HoldBackChangedDuringTwoWayRun(SyncPair pair, PreparedRun run, string root,
            FolderSnapshot committed, FolderSnapshot planned, SyncSide writtenBy, PathZone[] kept)
        {
            // A one-way pair, or a run without a planning scan, commits the actual state
            // unchanged.
            if (planned == null || !pair.IsTwoWay) return committed;

            var written = new HashSet<string>(StringComparer.Ordinal);
            foreach (SyncAction action in run.Plan.Actions)
            {
                if (action.Direction != writtenBy) continue;
                // Both ends of a move count as written by the run, because the move both removes
                // the old path and creates the new one.
                if (!string.IsNullOrEmpty(action.RelativePath)) written.Add(NormKey(action.RelativePath));
                if (action.Op == SyncOp.Move && !string.IsNullOrEmpty(action.FromRelativePath))
                    written.Add(NormKey(action.FromRelativePath));
            }

            var files = new List<TrackedFile>(committed.Files.Count);
            int changed = 0;
            string example = null;
            bool OwnOrKept(TrackedFile file)
            {
                // Folders and the root entry are always kept as committed; only file contents are
                // compared against the planning scan.
                if (file.IsFolder || string.IsNullOrEmpty(file.RelativePath)) return true;
                if (written.Contains(NormKey(file.RelativePath))) return true;
                if (IsVersionOfThisRun(file.RelativePath, written)) return true;
                foreach (PathZone zone in kept) if (zone.Covers(file.RelativePath)) return true;
                return false;
            }
            void Note(string relativePath) { changed++; example ??= relativePath; }

            foreach (TrackedFile file in committed.Files)
            {
                if (file == null) continue;
                if (OwnOrKept(file))
                {
                    files.Add(file);
                    continue;
                }

                // A file changed outside the run goes back to its planned state, so the next run
                // sees the difference and passes the change on.
                if (planned.TryGet(file.RelativePath, out TrackedFile planNow) && planNow != null)
                {
                    files.Add(planNow);
                    // When the planned entry matches length and write time, nothing counts as
                    // changed, and the committed state is returned as it was if every file
                    // matches.
                    if (planNow.Length != file.Length || planNow.LastWriteTimeUtc != file.LastWriteTimeUtc) Note(file.RelativePath);
                }
                else
                {
                    Note(file.RelativePath); // created since the scan: left out, so the next run passes it on
                }
            }

            // Files in the planning scan that are missing from the committed state have been
            // deleted since the scan; keeping the planned entry lets the next run see them as
            // removed.
            foreach (TrackedFile file in planned.Files)
            {
                if (file == null || OwnOrKept(file) || committed.Contains(file.RelativePath)) continue;
                files.Add(file);
                Note(file.RelativePath); // gone since the scan: the next run passes the deletion on
            }

            // No difference means the committed snapshot is returned as the same object, not
            // copied.
            if (changed == 0) return committed;

            Internals.Log?.Info("Sync pair '{0}': {1} file(s) in '{2}' were created, changed or deleted while the run was going (for example '{3}'); the next run passes them on",
                pair.Name, changed, root, example);
            return new FolderSnapshot(committed.Root, files);
        }

        /// <summary>
        /// Holds files of the source folder back out of a full run when they changed (or
        /// were deleted) after its scan: the plan was based on a folder tree that no longer
        /// exists, and the next run picks them up as what changed afterwards.
        /// </summary>
        private FolderSnapshot HoldBackChangedDuringRun(SyncPair pair, PreparedRun run,
            FolderSnapshot leftState, PathZone[] kept)
        {
            // Only pairs whose left side is source-only hold back here; two-way pairs go through
            // HoldBackChangedDuringTwoWayRun.
            if (run.LeftScan == null || !LeftIsSourceOnly(pair.SyncMode)) return leftState;

            int heldBack = 0; string example = null;
            foreach (TrackedFile file in leftState.Files)
            {
                if (file == null || file.IsFolder || string.IsNullOrEmpty(file.RelativePath)) continue;
                // A file counts as changed when its length or write time differs from the planning
                // scan, or when the planning scan never saw it.
                if (!run.LeftScan.TryGet(file.RelativePath, out TrackedFile scannedNow)
                    || scannedNow == null
                    || scannedNow.Length != file.Length
                    || scannedNow.LastWriteTimeUtc != file.LastWriteTimeUtc)
                {
                    // The count goes up only for paths newly added, so a path already unfinished
                    // is not counted twice in the log.
                    if (_unfinishedLeft.Add(NormKey(file.RelativePath)))
                    {
                        heldBack++; example ??= file.RelativePath;
                    }
                }
            }
            if (heldBack > 0)
                Internals.Log?.Info("Sync pair '{0}': {1} file(s) in '{2}' changed while the run was going (for example '{3}'); " +
                          "the next run backs them up", pair.Name, heldBack, run.Left, example);

            // And the other way round: a file that the first scan saw but the second
            // one no longer finds was deleted or renamed during the run. The committed
            // copy keeps it, so the next run sees it missing and passes that on. Files
            // in a kept zone are not this case and stay out.
            List<TrackedFile> created = null;
            foreach (TrackedFile before in run.LeftScan.Files)
            {
                if (before == null || before.IsFolder || string.IsNullOrEmpty(before.RelativePath)) continue;
                if (leftState.Contains(before.RelativePath)) continue;
                // A file in a kept zone keeps its recorded state through KeepRecordedState, so it
                // must not be added a second time here.
                if (kept.Any(zone => zone.Covers(before.RelativePath))) continue;
                (created ??= new List<TrackedFile>()).Add(before);
            }
            if (created == null) return leftState;

            Internals.Log?.Info("Sync pair '{0}': {1} file(s) in '{2}' were deleted or renamed while the run was going (for example '{3}'); " +
                      "the next run passes that on", pair.Name, created.Count, run.Left, created[0].RelativePath);
            // The planning-scan entries of files that have vanished go back into the state, so the
            // next scan finds them missing and passes the delete on.
            return new FolderSnapshot(leftState.Root, leftState.Files.Concat(created));
        }

        /// <summary>
        /// True when the path is a version this run wrote for one of the files it wrote.
        /// </summary>
        private bool IsVersionOfThisRun(string relativePath, HashSet<string> written)
        {
            if (!PairArchiveReader.TryParseArtifact(Path.GetFileName(relativePath), out string originalName, out DateTime stamp)
                || string.IsNullOrEmpty(originalName)) return false;

            // The stamps are compared as text to the second, so sub-second parts of the run stamp
            // do not keep a version from matching. For example, 2024-03-01 10:15:07.400 matches
            // the version stamp 20240301_101507.
            if (!string.Equals(stamp.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture),
                    _runStamp.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture), StringComparison.Ordinal))
                return false;

            string folder = Path.GetDirectoryName(relativePath) ?? string.Empty;
            // A version counts as this run's only if the file it was made for sits in the same
            // folder and was written by this run.
            return written.Contains(NormKey(Combine(folder, originalName)));
        }

        /// <summary>
        /// A run that had nothing left to read and went through the already known plan:
        /// its actions equal what an older run scanned out, so rebuilding the snapshot
        /// by scanning would change nothing; the next full run still reads both folders.
        /// </summary>
        private void ApplyTargetedRun(PreparedRun run)
        {
            Internals.Log?.Info("Sync pair '{0}': catching up on {1} file(s) of '{2}' without reading the folders again",
                run.Pair.Name, run.Plan.Actions.Count, run.Left);
            Apply(run.Plan);
            // Such a run is brought over file by file, so every action that went
            // through is recorded the way a run that read the tree would have —
            // otherwise the already done files would be reported as still to do until
            // the next full run.
            int recorded = RecordFinishedActions(run, run.Plan.Actions);
            WritePendingWork(run);
            Internals.Log?.Info("Sync pair '{0}': {1} of {2} file(s) were caught up",
                run.Pair.Name, recorded, run.Plan.Actions.Count);
        }

        /// <summary>
        /// Records the finished catch-up actions of a run in the baseline of both sides
        /// and returns how many were recorded.
        /// </summary>
        private int RecordFinishedActions(PreparedRun run, IEnumerable<SyncAction> actions)
        {
            // An encrypted or obfuscated destination is not recorded this way.
            if (TargetIsEncrypted || TargetIsObfuscated) return 0;

            // Paths with mapping issues or marked unfinished are left out, so a failed file is
            // never recorded as done.
            var skip = new HashSet<string>(StringComparer.Ordinal);
            foreach (RunIssue issue in _mappingIssues) skip.Add(NormKey(issue.RelativePath));
            skip.UnionWith(_unfinishedLeft);
            skip.UnionWith(_unfinishedRight);

            List<TrackedFile> finished = new List<TrackedFile>();
            foreach (SyncAction action in actions)
            {
                if (!IsCatchUpAble(action) || skip.Contains(NormKey(action.RelativePath))) continue;
                // The size and write time come from the planning scan, not the disk now; a file
                // changed since then is recorded with its old values and shows up again as
                // changed.
                if (run.LeftScan == null || !run.LeftScan.TryGet(action.RelativePath, out TrackedFile onDisk) || onDisk == null || onDisk.IsFolder)
                    continue;

                try
                {
                    // Any failure reading one file skips only that file; the remaining finished
                    // actions are still recorded.
                    if (!File.Exists(action.SourceFullPath)) continue;
                    TrackedFile trackedFile = new TrackedFile(action.RelativePath, false, onDisk.Length, onDisk.LastWriteTimeUtc);
                    if (run.Pair.DetectRenames)
                    {
                        trackedFile.Identity = onDisk.Identity ?? FileIdentityProbe.TryCapture(action.SourceFullPath);
                    }
                    finished.Add(trackedFile);
                }
                catch
                {
                }
            }
            if (finished.Count == 0) return 0;

            using (ChangeTracker tracker = new ChangeTracker(run.BaselineDb, OptionsFor(run.Pair)))
            {
                // Both replicas get the same entries, because a finished copy means the two sides
                // now hold the same file.
                tracker.UpdateEntries(ReplicaLeft, finished);
                tracker.UpdateEntries(ReplicaRight, finished);
                return finished.Count;
            }
        }

        /// <summary>
        /// Updates the persistent register of pending work of the pair with this run's
        /// issues and undecided files.
        /// </summary>
        private void WritePendingWork(PreparedRun run)
        {
            string path = PendingWorkStore.PathFor(run.BaselineDb);
            // An empty path means there is no place to keep the register, so nothing is saved.
            if (path.Length == 0) return;

            List<PendingItem> current = new List<PendingItem>();
            foreach (RunIssue issue in _mappingIssues)
            {
                current.Add(new PendingItem
                {
                    RelativePath = issue.RelativePath,
                    SourceRoot = run.Left,
                    TargetRoot = run.Right,
                    Bytes = issue.Bytes,
                    Reason = issue.Reason,
                    WasAttempted = true
                });
            }

            // Undecided files are added after the issues, so attempted-but-failed items come first
            // when the register is rebuilt and capped.
            current.AddRange(run.Undecided);

            // The rebuild merges the previously saved register with this run's items.
            PendingWork rebuilt = PendingWorkStore.Rebuild(PendingWorkStore.Load(path), current, DateTime.Now, 0, 0);

            // More issues than the register can hold: the register is marked as cut
            // off. The ones that could not be copied went in first, so they are never
            // the ones left out.
            MarkIfIssuesCapped(rebuilt);

            // Unfinished work that a catch-up run cannot redo needs the next run to read
            // both folders again.
            if (FailedWorkNeedsFullRun(run.Plan.Actions)) rebuilt.RequiresFullRun = true;

            PendingWorkStore.Save(path, rebuilt);
        }

        /// <summary>
        /// True when an attempted action that a catch-up run cannot redo was left
        /// unfinished: the retry has to read both folders again.
        /// </summary>
        private bool FailedWorkNeedsFullRun(IEnumerable<SyncAction> attempted)
        {
            foreach (SyncAction action in attempted)
            {
                if (action == null || IsCatchUpAble(action)) continue;

                // Which set to look in depends on the direction, because RightToLeft actions write
                // to the left side's counterpart in _unfinishedRight.
                var notDone = action.Direction == SyncSide.RightToLeft ? _unfinishedRight : _unfinishedLeft;
                if (notDone.Contains(NormKey(action.RelativePath))) return true;
                // A move carries the old path along: the file may be held back under
                // that name.
                if (action.Op == SyncOp.Move && notDone.Contains(NormKey(action.FromRelativePath))) return true;
            }
            return false;
        }

        private void MarkIfIssuesCapped(PendingWork rebuilt)
        {
            // Counted before the cap: the rebuilt register keeps at most MaxItems issues,
            // so comparing the rebuilt count with the cap could never catch what the
            // rebuilding just cut off.
            if (_mappingIssues.Count >= PendingWorkStore.MaxItems) rebuilt.IsTruncated = true;
        }

        private static HashSet<string> BuildKnownTargetDirectories(FolderSnapshot recorded)
        {
            if (recorded == null) return null;

            var known = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (TrackedFile file in recorded.Files)
            {
                if (file?.RelativePath == null) continue;
                // Each file adds its parent folders walking upward; the loop stops at the first
                // folder already known, because its ancestors were added with it. For example,
                // a\b\c.txt adds a\b and then a.
                for (string directory = file.IsFolder ? file.RelativePath : ParentPath(file.RelativePath);
                     directory.Length > 0 && known.Add(directory);
                     directory = ParentPath(directory))
                {
                }
            }
            return known;
        }

        private static string ParentPath(string relativePath)
        {
            int idx = relativePath.LastIndexOf('\\');
            // An index of 0 (a leading backslash) or no separator gives the root, as an empty
            // string, which ends the walk upward.
            return idx > 0 ? relativePath.Substring(0, idx) : "";
        }

        private void MirrorDirectoryStructure(string sourceRoot, string targetRoot, SyncPair pair, bool includeSubfolders, string excludeSubtree, HashSet<string> knownTargetDirectories)
        {
            Stopwatch mirrorWatch = Stopwatch.StartNew();
            int checkedDirectories = 0;
            int skippedDirectories = 0;
            try
            {
                if (string.IsNullOrEmpty(sourceRoot) || !Directory.Exists(sourceRoot)) return;
                // A remote store without real folders needs no structure, so it gets no folder
                // creates at all.
                if (TargetIsRemote && !_targetStore.HasRealDirectories) return;

                // The target root is created even for a run without subfolders.
                EnsureTargetDirectory(targetRoot);

                if (!includeSubfolders) return;

                // Cloud-synced locations are judged the same way as in the file scan.
                bool cloudSynced = CloudFiles.IsInCloudSyncedLocation(sourceRoot);
                Stack<DirectoryInfo> stack = new Stack<DirectoryInfo>();
                stack.Push(new DirectoryInfo(sourceRoot));
                while (stack.Count > 0)
                {
                    if (CancelRequested) throw new UserCanceledException();
                    DirectoryInfo dir = stack.Pop();
                    DirectoryInfo[] subDirs;
                    try { subDirs = dir.GetDirectories(); }
                    catch { continue; }

                    foreach (DirectoryInfo subDir in subDirs)
                    {
                        // Reparse points are not entered, which keeps the walk from following
                        // links into loops or outside the source.
                        if ((subDir.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint) continue;
                        if (pair.SkipHidden && (subDir.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden) continue;
                        if (pair.SkipSystem && (subDir.Attributes & FileAttributes.System) == FileAttributes.System) continue;
                        if (IsGloballyExcluded(subDir.FullName, cloudSynced || pair.IncludeCloudFolders, false)) continue;
                        // The destination may lie inside the source; its subtree is not
                        // mirrored into itself.
                        if (excludeSubtree != null && IsUnderOrEqual(subDir.FullName, excludeSubtree)) continue;

                        string rel = GetRelativePath(sourceRoot, subDir.FullName);
                        // A folder the destination is recorded to hold already does not
                        // need a create.
                        if (knownTargetDirectories == null || !knownTargetDirectories.Contains(rel))
                        {
                            EnsureTargetDirectory(Path.Combine(targetRoot, rel));
                            checkedDirectories++;
                        }
                        else skippedDirectories++;
                        // Known folders are still walked, because their subfolders may not be
                        // known.
                        stack.Push(subDir);
                    }
                }
            }
            catch (UserCanceledException)
            {
                // Cancellation passes through, while any other error is only logged, so a failed
                // mirroring does not stop the scan and commit that follow.
                throw;
            }
            catch (Exception ex)
            {
                Internals.Log?.Error("MirrorDirectoryStructure", ex);
            }
            finally
            {
                mirrorWatch.Stop();
                Internals.Log?.Info("Mirroring folders of '{0}' took {1} ms ({2} checked at the destination, {3} skipped as recorded)",
                    sourceRoot, mirrorWatch.ElapsedMilliseconds, checkedDirectories, skippedDirectories);
            }
        }

        /// <summary>
        /// Creates one directory — on disk for a local destination, or only where the
        /// storage actually holds directories.
        /// </summary>
        private void EnsureTargetDirectory(string fullTargetPath)
        {
            if (string.IsNullOrEmpty(fullTargetPath)) return;

            if (TargetIsRemote)
            {
                if (!_targetStore.HasRealDirectories) return;
                string rel = TargetRelative(fullTargetPath);
                // An empty relative path is the store root itself and needs no create.
                if (rel.Length > 0) _targetStore.CreateDirectory(rel);
                return;
            }

            if (!FileOps.DirectoryExists(fullTargetPath)) FileOps.CreateDirectory(fullTargetPath);
        }

        /// <summary>
        /// Enumerates one side of a pair into a snapshot — on the filesystem for a local
        /// end, through the store for a remote one, and through the archive for an
        /// obfuscated destination. Also reports the folders that could not be read and
        /// what the scan left out.
        /// </summary>
        private FolderSnapshot ScanSide(string root, SyncPair pair, bool includeSubfolders, out IReadOnlyCollection<string> unreadable, out PathZone excluded, string excludeSubtree = null, bool destinationSide = false, string onlyFile = null, bool exemptRootDefaults = false)
        {
            // The scan lists are shared fields, so the two sides must be scanned one after the
            // other, never at the same time.
            _scanUnreadable.Clear();
            _scanExcludedFolders.Clear();
            _scanExcludedFiles.Clear();
            FolderSnapshot result = ScanSideCore(root, pair, includeSubfolders, excludeSubtree, destinationSide, onlyFile, exemptRootDefaults);
            // The unreadable list is copied out because the shared list is cleared on the next
            // scan.
            unreadable = _scanUnreadable.Count == 0 ? Array.Empty<string>() : _scanUnreadable.ToArray();
            excluded = PathZone.Of(_scanExcludedFolders, _scanExcludedFiles);
            return result;
        }

        private FolderSnapshot ScanSideCore(string root, SyncPair pair, bool includeSubfolders, string excludeSubtree, bool destinationSide, string onlyFile, bool exemptRootDefaults)
        {
            List<TrackedFile> tracked = new List<TrackedFile>();

            if (destinationSide && TargetIsObfuscated && IsUnderVaultRoot(root))
            {
                // An obfuscated archive supplies its own snapshot.
                return _obfuscated.BuildDestinationSnapshot(root);
            }

            bool encryptedSide = TargetIsEncrypted && IsUnderVaultRoot(root);

            if (TargetIsRemote && IsUnderTargetStore(root))
            {
                return MapDestinationSnapshot(ScanRemoteSide(root, includeSubfolders), encryptedSide, destinationSide, pair.Right);
            }

            // A source scan decides afresh which online-only files are skipped.
            if (!destinationSide) _suppressedOnlineOnly.Clear();

            if (!string.IsNullOrEmpty(root) && Directory.Exists(root))
            {
                HashSet<string> allowedExt = BuildAllowedExtensions(pair);
                DirectoryInfo startDir = new DirectoryInfo(root);
                bool cloudSynced = CloudFiles.IsInCloudSyncedLocation(root);
                ScanFolderRecursive(startDir, startDir.FullName, pair, allowedExt, tracked, includeSubfolders, excludeSubtree, cloudSynced, encryptedSide, destinationSide, onlyFile, exemptRootDefaults);
            }

            return MapDestinationSnapshot(new FolderSnapshot(root ?? "", tracked), encryptedSide, destinationSide, pair.Right);
        }

        /// <summary>
        /// Prepares a snapshot for comparison: a destination drops the vault's metadata
        /// files and the program folder, and an encrypted side gives each encrypted file
        /// its plain name and plain length.
        /// </summary>
        private FolderSnapshot MapDestinationSnapshot(FolderSnapshot snapshot, bool encryptedSide, bool destinationSide, string destinationRoot)
        {
            if (!destinationSide && !encryptedSide) return snapshot;

            var mapped = new List<TrackedFile>(snapshot.Files.Count);
            string folderName = PathBelow(snapshot.Root, destinationRoot);

            foreach (TrackedFile file in snapshot.Files)
            {
                // Vault metadata is matched on its path below the destination root, so a nested
                // folder has its folder name put in front.
                if (destinationSide && !file.IsFolder && VaultStore.IsVaultMetadataPath(Combine(folderName, file.RelativePath)))
                    continue;

                if (destinationSide && StartsWithProgramFolder(file.RelativePath))
                    continue;

                if (!encryptedSide || _vault == null || file.IsFolder || !VaultFormat.HasSuffix(file.RelativePath))
                {
                    mapped.Add(file);
                    continue;
                }

                // If the plain length cannot be worked out, the encrypted length is kept rather
                // than dropping the file.
                TrackedFile plain = new TrackedFile(VaultFormat.StripSuffix(file.RelativePath), false,
                    VaultFormat.TryPlainLength(file.Length, _vault.ChunkSize, out long plainLength) ? plainLength : file.Length,
                    file.LastWriteTimeUtc)
                { Identity = file.Identity, ContentHash = file.ContentHash };

                mapped.Add(plain);
            }

            return new FolderSnapshot(snapshot.Root, mapped);
        }

        private static string PathBelow(string path, string root)
        {
            string normPath = (path ?? string.Empty).Replace('/', '\\').TrimEnd('\\');
            string normRoot = (root ?? string.Empty).Replace('/', '\\').TrimEnd('\\');
            // A path that equals the root, or is shorter, gives an empty result. For example,
            // C:\D\x\y with the root C:\D gives x\y.
            if (normRoot.Length == 0 || normPath.Length <= normRoot.Length + 1) return string.Empty;
            // Checking for the separator at the root's length keeps C:\Data2 from counting as
            // being below C:\Data.
            if (normPath[normRoot.Length] != '\\' || !normPath.StartsWith(normRoot, StringComparison.OrdinalIgnoreCase)) return string.Empty;
            return normPath.Substring(normRoot.Length + 1).Trim('\\');
        }

        /// <summary>
        /// True when the path's first segment is the program folder that the recovery
        /// deployment puts into the destination.
        /// </summary>
        private static bool StartsWithProgramFolder(string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath)) return false;

            string path = relativePath.TrimStart('\\', '/');
            int slash = path.IndexOfAny(new[] { '\\', '/' });
            return RecoveryDeployment.IsProgramFolder(slash < 0 ? path : path.Substring(0, slash));
        }

        private bool IsUnderTargetStore(string path)
        {
            if (_targetStoreRoot.Length == 0 || string.IsNullOrEmpty(path)) return false;
            // This is a plain prefix test with no separator check, so a sibling whose name starts
            // with the store root also counts as being under it.
            return path.StartsWith(_targetStoreRoot, StringComparison.OrdinalIgnoreCase);
        }
    }
}
