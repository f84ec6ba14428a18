using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using MelsaRa.AutoBackup.LibEngine.DataStructures;
using MelsaRa.AutoBackup.LibEngine.Properties;
using MelsaRa.AutoBackup.LibEngine.Sync;
using MelsaRa.Shared.Lib.Base.FileEx;
using MelsaRa.Shared.Lib.Base.Logging;
using MelsaRa.Shared.Lib.Base.Support;
using MelsaRa.Sync.ChangeTracking;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic
{
    /// <summary>
    /// Two-way sync pair runner.
    /// </summary>
    public partial class SyncEngine : Engine
    {
        /// <summary>
        /// Compares both sides against the stored snapshot and decides the per-entry sync action.
        /// </summary>
        private void DecideFile(
            SyncPlan plan, SyncPair pair, string left, string right, string rel,
            FolderSnapshot leftSnap, FolderSnapshot rightSnap, SideState ls, SideState rs)
        {
            // A side counts as present unless its state is Deleted or another state not listed
            // here. Created, Modified and Unchanged all mean the file exists now.
            bool leftPresent = ls == SideState.Unchanged || ls == SideState.Created || ls == SideState.Modified;
            bool rightPresent = rs == SideState.Unchanged || rs == SideState.Created || rs == SideState.Modified;

            if (leftPresent && rightPresent)
            {
                // Both sides have the file: compare the content, do not rely on the side states alone.
                TrackedFile l;
                TrackedFile r;
                // An entry whose state says present but which is missing from its snapshot gets no
                // action at all, instead of an action without length or path data.
                if (!leftSnap.TryGet(rel, out l) || !rightSnap.TryGet(rel, out r))
                {
                    return;
                }
                // Remote right side without timestamps: a match that rests on the time alone (a content hash is missing
                // on at least one side) is not trusted when the left side was modified.
                bool rightCantHashButTimeless =
                    TargetIsRemote && !_targetStore.PreservesTimestamps && (string.IsNullOrEmpty(l.ContentHash) || string.IsNullOrEmpty(r.ContentHash));
                if (SameContent(l, r) &&
                    !(rightCantHashButTimeless && ls == SideState.Modified))
                {
                    return; // same content: not a change at all.
                }

                bool leftDirty = ls == SideState.Created || ls == SideState.Modified;
                bool rightDirty = rs == SideState.Created || rs == SideState.Modified;

                switch (pair.SyncMode)
                {
                    case SyncPair.SyncModeEnum.Backup:
                        // Backup only ever writes left to right, and only when the left side
                        // changed. A change made only on the right side plans nothing.
                        if (leftDirty)
                        {
                            // Put the current state aside on the right side (VersionCopy).
                            plan.Actions.Add(MakeAction(SyncOp.VersionCopy, SyncSide.LeftToRight, left, right, l, pair));
                        }
                        break; // Right-side changes are not propagated.
                    case SyncPair.SyncModeEnum.Contribute:
                        if (leftDirty)
                        {
                            plan.Actions.Add(MakeAction(SyncOp.Overwrite, SyncSide.LeftToRight, left, right, l, pair));
                        }
                        break; // Right-side changes are not propagated.
                    case SyncPair.SyncModeEnum.Echo:
                        // Echo makes the right side follow the left even when only the right side
                        // changed. A differing right file is always overwritten.
                        plan.Actions.Add(MakeAction(SyncOp.Overwrite, SyncSide.LeftToRight, left, right, l, pair));
                        break;
                    case SyncPair.SyncModeEnum.Synchronize:
                    case SyncPair.SyncModeEnum.Merge:
                        // A conflict needs both sides changed since the snapshot. If only one side
                        // changed, that side simply wins.
                        if (leftDirty && rightDirty)
                        {
                            ResolveConflict(plan, pair, left, right, l, r, leftSnap, rightSnap);
                        }
                        else if (leftDirty)
                        {
                            plan.Actions.Add(MakeAction(SyncOp.Overwrite, SyncSide.LeftToRight, left, right, l, pair));
                        }
                        else if (rightDirty)
                        {
                            plan.Actions.Add(MakeAction(SyncOp.Overwrite, SyncSide.RightToLeft, right, left, r, pair));
                        }
                        break;
                }
                return;
            }

            if (leftPresent && !rightPresent)
            {
                TrackedFile l;
                if (!leftSnap.TryGet(rel, out l))
                {
                    return;
                }
                // Only Synchronize spreads a right-side deletion back to the left. Every other
                // mode copies the left file to the right again.
                if (pair.SyncMode == SyncPair.SyncModeEnum.Synchronize && rs == SideState.Deleted)
                {
                    plan.Actions.Add(MakeDelete(SyncSide.RightToLeft, left, l, pair));
                    return;
                }
                plan.Actions.Add(MakeAction(SyncOp.Copy, SyncSide.LeftToRight, left, right, l, pair));
                return;
            }

            if (!leftPresent && rightPresent)
            {
                TrackedFile r;
                if (!rightSnap.TryGet(rel, out r))
                {
                    return;
                }
                string conflictBaseName;
                DateTime conflictCopyStamp;
                // A right-only file whose name parses as a conflict copy is not copied back or
                // deleted. This applies to every mode except the enum's default value.
                if (!r.IsFolder && pair.SyncMode != default(SyncPair.SyncModeEnum)
                    && PairArchiveReader.TryParseArtifact(Path.GetFileName(rel), out conflictBaseName, out conflictCopyStamp))
                {
                    return; // A conflict copy that only exists on the right side is left alone.
                }

                switch (pair.SyncMode)
                {
                    case SyncPair.SyncModeEnum.Backup:
                    case SyncPair.SyncModeEnum.Contribute:
                        break; // Right-only files are neither copied nor deleted.
                    case SyncPair.SyncModeEnum.Echo:
                        plan.Actions.Add(MakeDelete(SyncSide.LeftToRight, right, r, pair));
                        break;
                    case SyncPair.SyncModeEnum.Synchronize:
                        // Synchronize deletes on the right only when the left file was deleted
                        // since the snapshot. A file that is new on the right is copied to the
                        // left.
                        if (ls == SideState.Deleted)
                        {
                            plan.Actions.Add(MakeDelete(SyncSide.LeftToRight, right, r, pair));
                        }
                        else
                        {
                            plan.Actions.Add(MakeAction(SyncOp.Copy, SyncSide.RightToLeft, right, left, r, pair));
                        }
                        break;
                    case SyncPair.SyncModeEnum.Merge:
                        plan.Actions.Add(MakeAction(SyncOp.Copy, SyncSide.RightToLeft, right, left, r, pair));
                        break;
                }
            }
        }

        /// <summary>
        /// Resolves a both-sides conflict file according to the pair conflict policy. Policies without their own case
        /// fall back to NewestWins.
        /// </summary>
        private void ResolveConflict(SyncPlan plan, SyncPair pair, string left, string right, TrackedFile l, TrackedFile r,
            FolderSnapshot leftSnap, FolderSnapshot rightSnap)
        {
            switch (pair.ConflictPolicy)
            {
                case SyncPair.ConflictPolicyEnum.LeftWins:
                    plan.Actions.Add(MakeConflict(SyncSide.LeftToRight, left, right, l, pair));
                    break;
                case SyncPair.ConflictPolicyEnum.RightWins:
                    plan.Actions.Add(MakeConflict(SyncSide.RightToLeft, right, left, r, pair));
                    break;
                case SyncPair.ConflictPolicyEnum.KeepBoth:
                    PlanKeepBoth(plan, pair, left, right, l, r, leftSnap, rightSnap);
                    break;
                case SyncPair.ConflictPolicyEnum.NewestWins:
                default:
                    // On equal times the left side wins. Times are compared as stored, without the
                    // 2 second tolerance used by SameContent.
                    if (l.LastWriteTimeUtc >= r.LastWriteTimeUtc)
                    {
                        plan.Actions.Add(MakeConflict(SyncSide.LeftToRight, left, right, l, pair));
                    }
                    else
                    {
                        plan.Actions.Add(MakeConflict(SyncSide.RightToLeft, right, left, r, pair));
                    }
                    break;
                // Skip plans no action, so both versions stay as they are.
                case SyncPair.ConflictPolicyEnum.Skip:
                    break; // both sides are left as they are.
            }
        }

        /// <summary>
        /// Plans the keep-both variant of a conflict: the right-hand version is kept under a conflict copy name
        /// (see <see cref="ConflictCopyCandidates"/>) on both sides, the left-hand version takes over the original name.
        /// A candidate name is used when it is free on a side or already holds the same content there.
        /// </summary>
        private void PlanKeepBoth(SyncPlan plan, SyncPair pair, string left, string right, TrackedFile l, TrackedFile r,
            FolderSnapshot leftSnap, FolderSnapshot rightSnap)
        {
            string keptPath = null;
            TrackedFile onLeft = null;
            TrackedFile onRight = null;
            // Candidates are tried in order. The first name that is usable on both sides is taken,
            // and the loop keeps the snapshot entries of that name in onLeft and onRight.
            foreach (string candidate in ConflictCopyCandidates(r))
            {
                leftSnap.TryGet(candidate, out onLeft);
                rightSnap.TryGet(candidate, out onRight);
                // A name known to the snapshot is usable only if it already holds the right-hand
                // content. A name unknown to the snapshot is usable only if no file exists there
                // on disk.
                bool keptOnLeft = onLeft != null ? SameContent(onLeft, r) : !MelsaRa.Shared.Lib.Base.FileEx.FileOps.Exists(Path.Combine(left, candidate));
                bool keptOnRight = onRight != null ? SameContent(onRight, r) : !MelsaRa.Shared.Lib.Base.FileEx.FileOps.Exists(Path.Combine(right, candidate));
                if (keptOnLeft && keptOnRight)
                {
                    keptPath = candidate; // free or already holding the right-hand version on both sides
                    break;
                }
            }
            // If all 99 candidates are taken, nothing is planned for this file, so neither version
            // is overwritten.
            if (keptPath == null)
            {
                MelsaRa.Shared.Lib.Base.Logging.Internals.Log?.Warning(
                    "Sync pair '{0}': there is no free name for the conflict copy of '{1}'; the conflict is left as it is",
                    pair.Name, r.RelativePath);
                return;
            }

            string note = "Conflict resolved: " + pair.ConflictPolicy;
            string keptFullPath = Path.Combine(left, keptPath);
            string originalRightFullPath = Path.Combine(right, keptPath);
            // The copies are planned only when the name is new on both sides. The right-hand
            // version first goes from the right original to the left copy name, and then from
            // there to the right copy name.
            if (onLeft == null && onRight == null)
            {
                plan.Actions.Add(new SyncAction(SyncOp.Copy, SyncSide.RightToLeft, keptPath, Path.Combine(right, r.RelativePath),
                    keptFullPath, r.Length) { Disposal = pair.DeletionDisposal, Note = note });
                plan.Actions.Add(new SyncAction(SyncOp.Copy, SyncSide.LeftToRight, keptPath, keptFullPath,
                    originalRightFullPath, r.Length) { Disposal = pair.DeletionDisposal, Note = note });
            }

            // The conflict copy recorded here is checked before the right-hand original is replaced.
            SyncAction move = MakeConflict(SyncSide.LeftToRight, left, right, l, pair);
            // The path checked before overwriting is where the kept copy should be. The left copy
            // is checked if it already existed there or was just planned. If only the right side
            // held it, the right copy is checked.
            move.KeepBothCopyFullPath = onLeft != null || onRight == null ? keptFullPath : originalRightFullPath;
            move.KeepBothCopyLength = r.Length;
            plan.Actions.Add(move);
        }
        private static IEnumerable<string> ConflictCopyCandidates(TrackedFile r)
        {
            string rel = r.RelativePath;
            // A file in the pair root gives an empty directory, so the candidate stays a bare file
            // name.
            string dir = Path.GetDirectoryName(rel) ?? string.Empty;
            string fileName = Path.GetFileName(rel);
            string baseName = Path.GetFileNameWithoutExtension(fileName);
            string ext = Path.GetExtension(fileName);
            // A name like ".hidden" has no base name of its own: keep the whole name as base name, without an extension.
            if (baseName.Length == 0)
            {
                baseName = fileName;
                ext = string.Empty;
            }
            // The stamp is the right-hand file's last write time in local time, in the form
            // "yyyy-MM-dd HHmmss" with the invariant culture, so it never contains ':'.
            string stamp = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(r.LastWriteTimeUtc, DateTimeKind.Utc), TimeZoneInfo.Local).ToString("yyyy-MM-dd HHmmss", CultureInfo.InvariantCulture);
            string name = Properties.EngineText.ConflictCopyName(baseName, stamp);
            // The localized text must still contain the base name and be usable as a file name.
            // Otherwise candidates could collide across files or fail to be created.
            if (name.IndexOf(baseName, StringComparison.Ordinal) < 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                name = baseName + " (Conflict " + stamp + ")"; // the text lost the base name or holds invalid file name chars - use the fixed fallback instead
            }
            // For "Report.txt" the fallback gives "Report (Conflict <stamp>).txt", then "Report
            // (Conflict <stamp>) (2).txt", and so on up to "(99)". The extension is always put
            // after the counter.
            for (int n = 1; n <= 99; n++)
            {
                string candidateName = (n == 1 ? name : name + " (" + n.ToString(CultureInfo.InvariantCulture) + ")") + ext;
                yield return dir.Length == 0 ? candidateName : Path.Combine(dir, candidateName);
            }
        }

        /// <summary>
        /// Keep-both check: the planned conflict copy must really exist with the right-hand length before the
        /// right-hand original is touched. If it is missing, the original keeps its place.
        /// </summary>
        private void EnsureKeepBothCopyInPlace(SyncAction action)
        {
            // Only keep-both conflict actions set this path. All other actions pass through.
            if (string.IsNullOrEmpty(action.KeepBothCopyFullPath))
            {
                return;
            }
            try
            {
                // Any error while checking, such as access denied, is treated the same as a
                // missing copy.
                FileInfo copy = new FileInfo(action.KeepBothCopyFullPath);
                // Only the length is compared, not the content.
                if (copy.Exists && copy.Length == action.KeepBothCopyLength)
                {
                    return;
                }
            }
            catch
            {
            }
            // The copy is missing: remember the path as unfinished on the right side.
            string key = NormKey(action.RelativePath);
            // An empty key is not noted as unfinished, but the action still fails.
            if (key.Length > 0)
            {
                _unfinishedRight.Add(key);
            }
            // Throwing here routes the action through RecordFailure in Apply, so the right-hand
            // original stays in place.
            throw new IOException(string.Format(CultureInfo.InvariantCulture,
                "The right-hand version of '{0}' could not be kept as '{1}', so it is not replaced", action.RelativePath, action.KeepBothCopyFullPath),
                -2147024816); // HRESULT of ERROR_FILE_EXISTS
        }

        private static SyncAction MakeAction(SyncOp op, SyncSide dir, string sourceRoot, string targetRoot, TrackedFile entry, SyncPair pair)
        {
            return new SyncAction(op, dir, entry.RelativePath, Path.Combine(sourceRoot, entry.RelativePath), Path.Combine(targetRoot, entry.RelativePath), entry.Length)
            {
                Disposal = pair.DeletionDisposal
            };
        }

        private static SyncAction MakeConflict(SyncSide dir, string sourceRoot, string targetRoot, TrackedFile entry, SyncPair pair)
        {
            SyncAction a = MakeAction(SyncOp.Conflict, dir, sourceRoot, targetRoot, entry, pair);
            a.Note = "Conflict resolved: " + pair.ConflictPolicy;
            return a;
        }

        private static SyncAction MakeDelete(SyncSide dir, string root, TrackedFile entry, SyncPair pair)
        {
            return new SyncAction(SyncOp.Delete, dir, entry.RelativePath, null, Path.Combine(root, entry.RelativePath), entry.Length)
            {
                Disposal = pair.DeletionDisposal
            };
        }

        /// <summary>
        /// Move within the mirrored side; <c>FallbackSourceFullPath</c> names the same file on the origin side.
        /// </summary>
        private static SyncAction MakeMove(SyncSide dir, string fromRel, string toRel, string mirrorRoot, string originRoot, long length, SyncPair pair)
        {
            // A null relative path is combined as an empty string, which gives the root itself
            // instead of an exception from Path.Combine.
            return new SyncAction(SyncOp.Move, dir, toRel, Path.Combine(mirrorRoot, fromRel ?? ""), Path.Combine(mirrorRoot, toRel ?? ""), length)
            {
                FromRelativePath = fromRel ?? "",
                FallbackSourceFullPath = Path.Combine(originRoot, toRel ?? ""),
                Disposal = pair.DeletionDisposal
            };
        }

        /// <summary>
        /// Same length and, where both sides have one, the same content hash. Without hashes the last-write times
        /// decide with 2 seconds granularity safety (network move, FAT time mix).
        /// </summary>
        private bool SameContent(TrackedFile a, TrackedFile b)
        {
            // A length difference always decides first, even when both hashes are present.
            if (a.Length != b.Length)
            {
                return false;
            }
            if (!string.IsNullOrEmpty(a.ContentHash) && !string.IsNullOrEmpty(b.ContentHash))
            {
                // Hashes are compared without regard to letter case.
                return string.Equals(a.ContentHash, b.ContentHash, StringComparison.OrdinalIgnoreCase);
            }
            // Timeless target on a hash-less entry (same size already verified above) is treated as unchanged:
            // otherwise the file would be transferred over and over again for lack of a timestamp.
            if (TargetIsRemote && !_targetStore.PreservesTimestamps)
            {
                return true;
            }
            // With 10:00:00 and 10:00:02 the files count as the same; with 10:00:03 they do not.
            return Math.Abs((a.LastWriteTimeUtc - b.LastWriteTimeUtc).TotalSeconds) <= 2.0;
        }

        private void Apply(SyncPlan plan)
        {
            _actionsDone = 0;
            foreach (SyncAction act in plan.Actions)
            {
                // Any pause set by WaitIfPaused is honoured before the separate pause-limit check.
                // A cancel is checked only after both, so a paused run can still be ended before
                // the next action starts.
                WaitIfPaused();
                if (IsPauseRequested)
                {
                    // A pause lasts at most PauseLimit; after that the run ends itself.
                    ProgressStatusAllFolders.IsPaused = true;
                    ReportProgress();
                    bool continueRun = WaitForResume();
                    ProgressStatusAllFolders.IsPaused = false;
                    ReportProgress();
                    if (!continueRun)
                    {
                        MelsaRa.Shared.Lib.Base.Logging.Internals.Log?.Info(
                            "The job was paused for longer than {0} minutes and is ending itself; what is left over is written down so it can be continued",
                            Engine.PauseLimit.TotalMinutes);
                        // A run that ends because the pause limit ran out takes the same path as a
                        // user cancel, so the unfinished actions are written down for the next
                        // run.
                        throw new UserCanceledException();
                    }
                }
                if (CancelRequested)
                {
                    throw new UserCanceledException();
                }

                ReportActionStart(act);

                // Cloud-only source with too little space on the local volume: skip per file,
                // remaining actions continue.
                bool needsDownload = NeedsDownload(act);
                // Only copy-like actions from an online-only cloud source are checked against the
                // free space. A skipped action still counts as handled, so it is not listed again
                // as interrupted.
                if (needsDownload && SkipForLackOfSpace(act))
                {
                    // Reset the 'Current' bar, otherwise it keeps the bytes of the file before the skipped file.
                    ProgressStatusAllFolders.BytesCopiedOfCurrentFile = 0;
                    ReportProgress();
                    _actionsDone++;
                    continue;
                }

                bool failedHard = false;
                try
                {
                    ExecuteAction(act);
                    if (needsDownload)
                    {
                        // The bytes of a download are booked against the volume only after the
                        // action has succeeded. A failed download books nothing.
                        _space.NoteConsumed(act.SourceFullPath, act.Bytes);
                    }
                }
                catch (UserCanceledException)
                {
                    throw; // Break the sync on user abort.
                }
                catch (MelsaRa.Shared.Lib.Base.Support.UserCanceledException)
                {
                    // Both cancel exception types must leave the loop as the engine's own type.
                    // Without this catch, the general handler below would record a cancel as a
                    // failed file and the loop would carry on.
                    throw new UserCanceledException(); // The shared library's cancel ends the run the same way.
                }
                catch (Exception ex)
                {
                    // Any other exception fails only this entry; the loop goes on with the next
                    // action.
                    RecordFailure(act, ex);
                    failedHard = true;
                }
                if (failedHard)
                {
                    // Reset 'Current' copy bar, it keeps the mid-entry bytes otherwise.
                    ProgressStatusAllFolders.BytesCopiedOfCurrentFile = 0;
                    ReportProgress(); // Update the error counter on the progress bar right now
                }
                else
                {
                    // The file is taken off the quiet list only on success. A file that failed
                    // again stays quiet.
                    ForgiveQuiet(act); // Copied this time: no longer on the quiet list.
                    ReportActionFinish(act);
                }

                _actionsDone++;
            }
        }

        /// <summary>
        /// Writes down what an interrupted run still had to do: the issues noted during the run and every plan action
        /// that never got a result, so the next run can continue without reading the folders again.
        /// </summary>
        private void WriteRemainingWorkOnCancel(PreparedRun run)
        {
            try
            {
                // An empty store path means there is nowhere to write, so nothing is recorded.
                string store = PendingWorkStore.PathFor(run.BaselineDb);
                if (store.Length == 0)
                {
                    return;
                }
                // Actions before _actionsDone were handled; RecordFinishedActions stores them so
                // the next run does not repeat them.
                int alreadyDone = RecordFinishedActions(run, run.Plan.Actions.Take(_actionsDone));
                List<PendingItem> actionItems = new List<PendingItem>();
                // These issues were attempted and did not succeed. The list is already capped by
                // NoteIssue at PendingWorkStore.MaxItems.
                foreach (RunIssue deferred in _mappingIssues) // issues noted during this run
                {
                    actionItems.Add(new PendingItem
                    {
                        RelativePath = deferred.RelativePath,
                        SourceRoot = run.Left,
                        TargetRoot = run.Right,
                        Bytes = deferred.Bytes,
                        Reason = deferred.Reason,
                        WasAttempted = true
                    });
                }
                bool needsFullRun = false;
                for (int i = _actionsDone; i < run.Plan.Actions.Count; i++)
                {
                    SyncAction action = run.Plan.Actions[i];
                    // Deletes, moves and right-to-left actions cannot be replayed as a copy from
                    // the left. One of them is enough to make the next run a full one.
                    if (!IsCatchUpAble(action))
                    {
                        // Actions that cannot be continued as plain copies are left to a full run
                        needsFullRun = true;
                        continue;
                    }
                    actionItems.Add(new PendingItem
                    {
                        RelativePath = action.RelativePath,
                        SourceRoot = run.Left,
                        TargetRoot = run.Right,
                        Bytes = action.Bytes,
                        Reason = RunIssueReason.Interrupted,
                        WasAttempted = false
                    });
                }
                PendingWork carried = PendingWorkStore.Load(store);
                long pairedBytes = 0;
                foreach (PendingItem queued in actionItems)
                {
                    pairedBytes += queued.Bytes;
                }
                // The remaining plan figures exclude what was just listed. For example, 10 actions
                // with 4 listed items pass 6, and the bytes are reduced in the same way.
                PendingWork written = PendingWorkStore.Rebuild(carried, actionItems, DateTime.Now, run.Plan.Actions.Count - actionItems.Count,
                    run.Plan.BytesToCopy - pairedBytes);
                // A failure among the handled actions can also require a full run, not only a
                // skipped unfinished action.
                written.RequiresFullRun = needsFullRun || FailedWorkNeedsFullRun(run.Plan.Actions.Take(_actionsDone));
                MarkIfIssuesCapped(written);
                PendingWorkStore.Save(store, written);
                MelsaRa.Shared.Lib.Base.Logging.Internals.Log?.Info(
                    "Sync pair '{0}': the run was stopped after {1} file(s) with {2} still to do - both are written down, so continuing neither reads the folders again nor copies anything twice",
                    run.Pair.Name, alreadyDone, written.Items.Count);
            }
            catch (Exception ex)
            {
                // Failing to write this file must not hide the cancel itself, so it is only
                // logged.
                MelsaRa.Shared.Lib.Base.Logging.Internals.Log?.Warning("What was left to do could not be written down: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Whether an unfinished action can be taken over by the next run as a plain copy from the left side:
        /// copy/overwrite/version copy/conflict in left-to-right direction with a known source.
        /// </summary>
        private static bool IsCatchUpAble(SyncAction action)
        {
            if (action == null)
            {
                return false;
            }
            if ((action.Op == SyncOp.Copy || action.Op == SyncOp.Overwrite || action.Op == SyncOp.VersionCopy || action.Op == SyncOp.Conflict)
                && action.Direction == SyncSide.LeftToRight)
            {
                // Without a source path there is nothing to copy from on the next run.
                return !string.IsNullOrEmpty(action.SourceFullPath);
            }
            return false;
        }

        /// <summary>
        /// Source is an online-only cloud file (copying it triggers a download). Copy, overwrite, version copy and conflict
        /// actions only; move and delete actions stay local operations.
        /// </summary>
        private static bool NeedsDownload(SyncAction action)
        {
            if (action == null)
            {
                return false;
            }
            if (action.Op != SyncOp.Copy && action.Op != SyncOp.Overwrite && action.Op != SyncOp.VersionCopy && action.Op != SyncOp.Conflict)
            {
                return false;
            }
            return !string.IsNullOrEmpty(action.SourceFullPath) && CloudFiles.IsOnlineOnly(action.SourceFullPath);
        }

        /// <summary>
        /// Skips one cloud-only file when the local volume cannot take it plus a safety margin. The file is recorded as skipped,
        /// not as an error. Returns true when the action was skipped (the loop continues with the next entry).
        /// When space is short, wait first for space already requested to be released (<see cref="WaitForReleasedSpace"/>).
        /// </summary>
        private bool SkipForLackOfSpace(SyncAction action)
        {
            VolumeSpace volume = _space.Get(action.SourceFullPath);
            // FitsOnDisk decides against the size plus a margin that depends on the volume total,
            // not just the file size.
            if (CloudFiles.FitsOnDisk(action.Bytes, volume.FreeBytes, volume.TotalBytes))
            {
                return false;
            }
            // The wait refreshes volume, so the figures logged and recorded below are the latest
            // ones.
            if (WaitForReleasedSpace(action, ref volume))
            {
                return false;
            }
            long required = CloudFiles.RequiredFreeBytes(action.Bytes, volume.TotalBytes);

            NoteIssue(new RunIssue
            {
                PairName = _currentPair?.Name ?? "",
                RelativePath = action.RelativePath,
                FullPath = action.SourceFullPath ?? "",
                Bytes = action.Bytes,
                Reason = RunIssueReason.NoSpaceToDownload,
                RequiredBytes = required,
                FreeBytes = volume.FreeBytes,
            });
            _pairSkipped++;
            _pairSkippedBytes += action.Bytes;
            // The skip is noted as unfinished like a failure, but it is counted under Skipped and
            // not under errors.
            NoteUnfinished(action); // See RecordFailure
            ProgressStatusAllFolders.SkippedFiles.Count++;
            ProgressStatusAllFolders.SkippedFiles.Length += action.Bytes;
            MelsaRa.Shared.Lib.Base.Logging.Internals.Log?.Warning(
                "'{0}' was skipped: downloading it needs {1} bytes on '{2}', but only {3} are free",
                action.SourceFullPath, required, VolumeSpaceMonitor.VolumeKeyOf(action.SourceFullPath), volume.FreeBytes);
            return true;
        }

        /// <summary>
        /// Lets OneDrive catch up before an action is blamed on the space: bytes requested earlier in this run on the same volume
        /// may still be released. Waits up to a bounded 60 seconds, polling the free space; the expected amount is forgotten
        /// after that, so anything still not there is treated as a full volume.
        /// </summary>
        private bool WaitForReleasedSpace(SyncAction action, ref VolumeSpace space)
        {
            string key = VolumeSpaceMonitor.VolumeKeyOf(action.SourceFullPath);
            // A path whose volume cannot be determined has no expected release to wait for.
            if (key.Length == 0)
            {
                return false;
            }
            long expected;
            if (!_awaitingRelease.TryGetValue(key, out expected) || expected <= 0)
            {
                return false;
            }
            // The expected amount is cleared before waiting, so it is waited for only once. Later
            // files on the same volume skip at once unless more bytes are requested again.
            _awaitingRelease[key] = 0;
            MelsaRa.Shared.Lib.Base.Logging.Internals.Log?.Info(
                "Waiting up to {0} s for OneDrive to release the {1} bytes already requested on '{2}', so that '{3}' can still be downloaded",
                ReleaseWaitTotalMs / 1000, expected, key, action.RelativePath);
            for (int waited = 0; waited < ReleaseWaitTotalMs; waited += ReleaseWaitPollMs)
            {
                // A pause during the wait is honoured and a cancel ends it. The wait total counts
                // only the sleeps, not the time spent paused.
                WaitIfPaused();
                if (CancelRequested)
                {
                    throw new UserCanceledException();
                }
                Thread.Sleep(ReleaseWaitPollMs);
                // The cached figures are dropped so that every poll reads the volume anew.
                _space.Invalidate(action.SourceFullPath);
                space = _space.Get(action.SourceFullPath);
                if (CloudFiles.FitsOnDisk(action.Bytes, space.FreeBytes, space.TotalBytes))
                {
                    MelsaRa.Shared.Lib.Base.Logging.Internals.Log?.Info("The space on '{0}' came back after about {1} s", key, (waited + ReleaseWaitPollMs) / 1000);
                    return true;
                }
            }
            MelsaRa.Shared.Lib.Base.Logging.Internals.Log?.Warning(
                "OneDrive did not release enough space on '{0}' within {1} s", key, ReleaseWaitTotalMs / 1000);
            return false;
        }

        // Every issue goes into the run's issue list; the list kept for the pending work is capped at PendingWorkStore.MaxItems.
        private void NoteIssue(RunIssue issue)
        {
            Issues.Add(issue);
            // Issues beyond the cap still reach Issues; they are only left out of the pending
            // work.
            if (_mappingIssues.Count < PendingWorkStore.MaxItems)
            {
                _mappingIssues.Add(issue);
            }
        }

        // Bytes requested from a cloud-only source per volume: WaitForReleasedSpace gives them a chance to be released before
        // a file is skipped for lack of space.
        private void NoteAwaitingRelease(string path, long bytes)
        {
            // Zero or negative amounts are ignored, so they never lower the expected total.
            if (bytes <= 0)
            {
                return;
            }
            string key = VolumeSpaceMonitor.VolumeKeyOf(path);
            if (key.Length == 0)
            {
                return;
            }
            long before;
            _awaitingRelease.TryGetValue(key, out before);
            // Requests add up per volume until WaitForReleasedSpace resets them.
            _awaitingRelease[key] = before + bytes;
        }

        /// <summary>
        /// Records a failed action: counts it (as a quiet failure when the file is on the pair's quiet list), notes the issue
        /// with the space figures where space was the reason, updates the progress counters and logs it.
        /// </summary>
        private void RecordFailure(SyncAction action, Exception ex)
        {
            // The quiet list is keyed by the source full path; ForgiveQuiet removes with the same
            // key.
            bool quiet = _currentPair?.IsQuiet(action.SourceFullPath) ?? false;
            if (quiet)
            {
                _pairQuietFailures++;
            }
            else
            {
                _pairFileErrors++;
            }

            // The file did not get where the plan wanted it: note the action as unfinished.
            NoteUnfinished(action);
            RunIssueReason reason = ReasonFor(action, ex);

            // For a lack of space, record what the file would need on the volume concerned (target for a full
            // destination, source for a download).
            bool needsTargetSpace = reason == RunIssueReason.NoSpaceToDownload || reason == RunIssueReason.DestinationFull;
            // A full destination is measured on the target volume; every other reason reads the
            // source volume.
            string spaceFolder = reason == RunIssueReason.DestinationFull ? action.TargetFullPath : action.SourceFullPath;
            if (needsTargetSpace)
            {
                // Read the current figures, not cached ones.
                _space.Invalidate(spaceFolder);
            }
            VolumeSpace volume = _space.Get(spaceFolder);
            long required = needsTargetSpace ? CloudFiles.RequiredFreeBytes(action.Bytes, volume.TotalBytes) : 0;
            long free = needsTargetSpace ? volume.FreeBytes : 0;
            // If the target figures are unknown, the file size alone is the requirement and free
            // is 0. The shortfall then equals the file size.
            if (reason == RunIssueReason.DestinationFull && !volume.IsKnown)
            {
                required = action.Bytes; // no figures for the target: only the file size itself is required
                free = 0;
            }

            NoteIssue(new RunIssue
            {
                PairName = _currentPair?.Name ?? "",
                RelativePath = action.RelativePath,
                FullPath = action.SourceFullPath ?? "",
                Bytes = action.Bytes,
                Reason = reason,
                RequiredBytes = required,
                FreeBytes = free,
                Message = ex.Message,
                Quiet = quiet,
            });
            if (reason == RunIssueReason.DestinationFull)
            {
                long shortfall = required - free;
                // Only the largest shortfall of the pair is kept, not the sum over files.
                if (shortfall > _pairDestinationShortfall)
                {
                    _pairDestinationShortfall = shortfall; // The largest shortfall of the pair is kept.
                }
            }

            // Non-quiet failures count up their reason and remember the first file as example.
            if (!quiet)
            {
                _pairErrorReasons.TryGetValue(reason, out int count);
                _pairErrorReasons[reason] = count + 1;
                // The first failing file per reason is kept as the example; later files do not
                // replace it.
                if (!_pairErrorExamples.ContainsKey(reason))
                {
                    _pairErrorExamples[reason] = action.RelativePath ?? string.Empty;
                }
                ProgressStatusAllFolders.Errors.Note(reason, action.RelativePath, ex.Message);
            }
            // Vanished and locked files are counted apart from true errors, and every other reason
            // counts as Error.
            MelsaRa.AutoBackup.LibEngine.DataStructures.FileStats f = ProgressStatusAllFolders.Files[
                reason == RunIssueReason.Vanished ? FileObject.CopyResult.FileWasDeleted
                : reason == RunIssueReason.Locked ? FileObject.CopyResult.FileIsLocked
                : FileObject.CopyResult.Error];
            f.Count++;
            f.Length += action.Bytes;
            ReportProgress(); // Update the error counter on the progress bar right now

            // Remove what the failed action may have left behind on the target.
            DiscardPartialTarget(action, ex);

            if (quiet)
            {
                MelsaRa.Shared.Lib.Base.Logging.Internals.Log?.Info(
                    "Sync action skipped ({0}), file is on the quiet list: {1} - {2}", reason, action.RelativePath, ex.Message);
            }
            else if (reason == RunIssueReason.Locked || reason == RunIssueReason.Vanished)
            {
                MelsaRa.Shared.Lib.Base.Logging.Internals.Log?.Warning(
                    "Sync action skipped ({0}): {1} - {2}", reason, action.RelativePath, ex.Message);
            }
            else
            {
                MelsaRa.Shared.Lib.Base.Logging.Internals.Log?.Error("Sync action failed: " + action.RelativePath, ex);
            }
        }

        // Copied again this time: the file is taken off the pair's quiet list.
        private void ForgiveQuiet(SyncAction action)
        {
            if (_currentPair == null || action == null)
            {
                return;
            }
            if (_currentPair.QuietList == null || _currentPair.QuietList.Count == 0)
            {
                return;
            }
            if (_currentPair.RemoveQuiet(action.SourceFullPath)) // the same key IsQuiet checks.
            {
                MelsaRa.Shared.Lib.Base.Logging.Internals.Log?.Info("File copied again and removed from the quiet list: {0}", action.RelativePath);
            }
        }

        /// <summary>
        /// Why an action failed: the target volume is full, out of space on the local side (cloud-only source), or the cloud
        /// provider failed to deliver. Otherwise <see cref="FileFailure.ReasonOf"/> tells a locked, changed or vanished file apart from a true error.
        /// </summary>
        private RunIssueReason ReasonFor(SyncAction action, Exception ex)
        {
            // The order matters. A full destination is checked before the local space and provider
            // failures, and only then does the general classification apply.
            if (FileFailure.IsDestinationFull(ex))
            {
                return RunIssueReason.DestinationFull;
            }
            if (CloudFiles.IsOutOfSpace(ex))
            {
                return OutOfSpaceReason(action);
            }
            if (CloudFiles.IsCloudProviderFailure(ex)) // OneDrive did not deliver the bytes
            {
                return RunIssueReason.DownloadFailed;
            }
            return FileFailure.ReasonOf(ex);
        }
    }
}
