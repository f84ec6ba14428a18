using Microsoft.Win32;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.Sync;
using MelsaRa.AutoBackup.LibEngine.Windows;
using MelsaRa.Shared.Lib.Base;
using MelsaRa.Shared.Lib.Base.Logging;
using MelsaRa.Shared.Lib.Base.Storage;
using MelsaRa.Sync.ChangeTracking;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text.Json;
using System.Xml.Serialization;
using CopyFileCallbackAction = MelsaRa.Shared.Lib.Base.NativeMethodsPublic.CopyFileCallbackAction;
#nullable enable
namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic
{
    /// <summary>
    /// A profile run: one engine pass per configured sync pair. The changes of each pair are
    /// detected through the offline change tracker against the baseline of its last run; on the
    /// first run of a pair the two folders are compared to build that baseline.
    /// </summary>
    public partial class SyncEngine : Engine
    {
        /// <summary>
        /// Deploys the recovery helpers next to a backup target, handing over the pair's vault
        /// descriptor and its name-obfuscation setting. Per pair, because each pair's vault lives
        /// under its own target folder. Best-effort: a failure is logged and the backup result
        /// stands. For a local target with a recovery application copy, the progress shows the
        /// application as the file being copied, so a long copy does not look like a hang.
        /// </summary>
        private void DeployRecoveryHelpers(SyncPair? pair)
        {
            if (pair is null || !pair.IsBackupMode)
            {
                return;
            }

            string right = pair.Right;
            if (string.IsNullOrEmpty(right))
            {
                return;
            }

            // Snapshot the progress state so it can be put back once the helpers are placed.
            string sourcePath = ProgressStatusAllFolders.SourcePath;
            string sourceFileName = ProgressStatusAllFolders.SourceFileName;
            long sourceFileLength = ProgressStatusAllFolders.SourceFileLength;

            try
            {
                // The application copy is only shown for a local target. With a target store the
                // placement goes through the store and the progress is left unchanged.
                if (pair.RecoveryAppCopy != SyncPair.RecoveryAppCopyEnum.None && _targetStore is null)
                {
                    ProgressStatusAllFolders.SourcePath = right;
                    ProgressStatusAllFolders.SourceFileName = RecoveryDeployment.ApplicationFileName;
                    ProgressStatusAllFolders.SourceFileLength = RecoveryDeployment.ApplicationFileLength;
                    ReportProgress();
                }

                RecoveryDeployment.Deploy(right, _targetStore, _vaultDescriptor, pair.Name, pair.RecoveryAppCopy,
                    pair.IsNameObfuscationActive);
            }
            catch (Exception recoveryEx)
            {
                Internals.Log?.Error($"Placing the recovery helpers next to '{right}' failed", recoveryEx);
            }
            finally
            {
                // Restored in finally, so even a failed deployment does not leave the recovery
                // application named as the current file.
                ProgressStatusAllFolders.SourcePath = sourcePath;
                ProgressStatusAllFolders.SourceFileName = sourceFileName;
                ProgressStatusAllFolders.SourceFileLength = sourceFileLength;
                ReportProgress();
            }
        }

        /// <summary>
        /// Writes an obfuscated target's name mapping if its copies changed any names - called
        /// once per pair before the recovery helpers are deployed. A failed write is logged: the
        /// manifest is a recovery aid, never the backup.
        /// </summary>
        private void SaveObfuscatedIndex()
        {
            if (_obfuscated is null)
            {
                return;
            }

            try
            {
                _obfuscated.SaveIfDirty();
            }
            catch (Exception ex)
            {
                Internals.Log?.Error($"Writing the index of the obfuscated backup at '{_obfuscated.Root}' failed", ex);
            }
        }

        /// <summary>
        /// Closes the open vault (if any) and forgets the obfuscated store - called after each
        /// pair: the vault is re-created for each pair's target folder on the next Ensure.
        /// </summary>
        private void ReleaseVault()
        {
            try
            {
                // A failed close must not keep the next pair from opening its own vault, so the
                // fields below are cleared regardless.
                _vault?.Dispose();
            }
            catch (Exception ex)
            {
                Internals.Log?.Debug("Closing the vault failed: {0}", ex.Message);
            }

            _vault = null;
            _vaultDescriptor = null;
            // Empty string, not null: IsUnderVaultRoot tests the length to mean "no vault".
            _vaultRoot = string.Empty;
            _obfuscated = null;
        }

        /// <summary>True when the pair's target goes through the obfuscated store.</summary>
        private bool TargetIsObfuscated => _obfuscated is not null;

        /// <summary>
        /// True when the pair's target goes through the encrypted vault. Independent of
        /// TargetIsRemote.
        /// </summary>
        private bool TargetIsEncrypted => _vault is not null;

        /// <summary>
        /// The on-disk path a logical target path actually writes to: a vault-root path under
        /// an active vault gets the vault's file suffix; any other path stays as it is.
        /// </summary>
        private string OnDisk(string path)
        {
            // Only paths under the vault root get the suffix. A path outside it, such as the
            // recovery helpers or another store, is written under its own name even while a vault
            // is open.
            return TargetIsEncrypted && !string.IsNullOrEmpty(path) && IsUnderVaultRoot(path)
                ? VaultFormat.AddSuffix(path)
                : path;
        }

        /// <summary>True when a target path is the vault root or anything below it.</summary>
        private bool IsUnderVaultRoot(string? path)
        {
            if (_vaultRoot.Length == 0 || string.IsNullOrEmpty(path))
            {
                return false;
            }

            // A plain prefix test: a sibling such as "X\VaultA2" also matches a root of
            // "X\VaultA", because no separator is required after the root.
            return path!.StartsWith(_vaultRoot, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The keyed content MAC stored for a file written under encryption-at-rest. Null when
        /// no vault is open, the pair does not compare content hashes, or the source file's hash
        /// cannot be computed.
        /// </summary>
        private byte[] ContentMacFor(string? sourcePath, SyncPair pair)
        {
            // Without MetadataPlusHash no hash is computed at all, so an encrypted copy then
            // carries no content MAC.
            if (_vault is null || pair is null || pair.ChangeDetection != SyncPair.ChangeDetectionEnum.MetadataPlusHash)
            {
                return null;
            }

            string hash = TryComputeHash(sourcePath);
            return string.IsNullOrEmpty(hash) ? null : _vault.ComputeContentMac(hash);
        }

        /// <summary>
        /// The store-relative form of a full target path: the store root is cut off, forward
        /// slashes become backslashes and leading and trailing backslashes are trimmed.
        /// </summary>
        private string TargetRelative(string? fullTargetPath)
        {
            string path = fullTargetPath ?? string.Empty;
            // The length test guards the slice below. The prefix is cut only when it really
            // matches, case-insensitively, in line with Windows paths.
            if (_targetStoreRoot.Length > 0 && path.Length >= _targetStoreRoot.Length &&
                path.StartsWith(_targetStoreRoot, StringComparison.OrdinalIgnoreCase))
            {
                path = path[_targetStoreRoot.Length..];
            }

            // Example: with root "C:\Store" and path "C:\Store/a/b.txt\", the result is "a\b.txt".
            return path.Replace('/', '\\').Trim('\\');
        }

        /// <summary>
        /// The per-transfer progress hook the target store calls while a file is transferred.
        /// The source file is resolved once; ReportBackupFileProgessCallback owns the byte
        /// accounting and the cancel flag, and the hook returns false when the copy is to stop.
        /// </summary>
        private FileStoreProgress RemoteProgress(string sourceFullPath)
        {
            FileInfo? source = null;
            try
            {
                source = new FileInfo(sourceFullPath);
            }
            catch
            {
                // Unresolvable source - the byte bar simply does not move; the copy carries on.
            }

            // The source FileInfo is captured once in the closure, so each progress tick does not
            // resolve the path again. A null source reaches the callback when it could not be
            // resolved.
            return (transferred, total) => ReportBackupFileProgessCallback(source, null, null, total, transferred)
                != CopyFileCallbackAction.Cancel;
        }

        /// <summary>Mapping from SyncPair to change-tracker options.</summary>
        private static ChangeTrackerOptions OptionsFor(SyncPair pair)
            => new() { DetectMoves = pair.DetectRenames, UseContentHashFallback = pair.ChangeDetection == SyncPair.ChangeDetectionEnum.MetadataPlusHash };

        /// <summary>
        /// Prepares every mapping of a pair - scans and planning - and returns the prepared
        /// runs. Throws UserCanceledException when the user stops the run.
        /// </summary>
        private List<PreparedRun> PrepareRuns(SyncPair? pair)
        {
            var runs = new List<PreparedRun>();
            if (pair is null)
            {
                return runs;
            }

            // The right-volume gate runs per pair: one mismatching target cancels only its own
            // pair, never the whole multi-pair run.
            if (!DestinationVolumeIsRight(pair))
            {
                return runs;
            }

            // Resolve & create the target-side store and the vault; every prepare - and every
            // file operation that follows - runs through that store.
            EnsureTargetStore(pair);
            // The vault depends on the pair's target, so it is opened after the store and replaced
            // per pair by ReleaseVault.
            EnsureVault(pair);

            // A pair in directory mode produces one mapping; a pair in multi-source mode
            // produces one mapping per source.
            foreach ((string leftFolder, string rightFolder, string baselineDb, bool includeSubfolders, string? onlyFile) in GetRunMappings(pair))
            {
                // Tested between mappings. A mapping already being prepared finishes its scan
                // before the cancel is seen.
                if (CancelRequested)
                {
                    throw new UserCanceledException();
                }

                PreparedRun? run = Prepare(pair, leftFolder, rightFolder, baselineDb, includeSubfolders, onlyFile);
                if (run is not null)
                {
                    runs.Add(run);
                }
            }

            return runs;
        }

        /// <summary>
        /// The catch-up-run counterpart of PrepareRuns: prepares planned work from the pending-work
        /// file instead of a full scan, so only the files that missed their trigger are handled. A
        /// mapping with nothing pending prepares nothing.
        ///
        /// It bails out to a full run (setting needsFullRun) rather than act on anything it cannot
        /// prove safe: a destination that cannot be vouched for without reading it (cloud, vault or
        /// obfuscated); a baseline that belongs to other folders; pending work that needs more than
        /// plain copying; a shortened list of open files; and a two-way pair whose right side has no
        /// recorded state or was changed since it was recorded.
        /// </summary>
        private List<PreparedRun> PrepareRetryRuns(SyncPair? pair, out bool needsFullRun)
        {
            needsFullRun = false;
            var runs = new List<PreparedRun>();
            if (pair is null)
            {
                return runs;
            }

            if (!DestinationVolumeIsRight(pair))
            {
                return runs;
            }

            EnsureTargetStore(pair);
            EnsureVault(pair);

            // The retry skips reading the destination, so it is only safe for a destination
            // whose state needs no reading to be trusted.
            if (!CanRetryWithoutScanning(pair))
            {
                Internals.Log?.Info("Sync pair '{0}': catching up needs a full run - its destination cannot be recorded without reading it", pair.Name);
                needsFullRun = true;
                return runs;
            }

            foreach ((string left, string right, string baselineDb, bool includeSubfolders, string? onlyFile) in GetRunMappings(pair))
            {
                if (CancelRequested)
                {
                    throw new UserCanceledException();
                }

                // A baseline that does not belong to this left and right was never completed for
                // these folders: its pending work is discarded and a full run records the baseline.
                if (BaselineOrigin.IsForeign(baselineDb, left, right))
                {
                    // The pending items were recorded against other folders, so replaying them
                    // here could copy the wrong files.
                    BaselineOrigin.DiscardPendingWork(baselineDb);
                    needsFullRun = true;
                    // A fresh empty list is returned rather than runs, so runs already prepared
                    // for earlier mappings of this pair are dropped too. A full run must not start
                    // alongside part of a catch-up.
                    return new List<PreparedRun>();
                }

                string pendingPath = PendingWorkStore.PathFor(baselineDb);
                PendingWork pending = PendingWorkStore.Load(pendingPath);
                // An empty pending list leaves this mapping untouched and moves to the next; it
                // does not trigger a full run.
                if (pending.Items.Count == 0)
                {
                    continue;
                }

                if (pending.RequiresFullRun)
                {
                    Internals.Log?.Info("Sync pair '{0}': catching up needs a full run - the interrupted run also had work that is not a plain copy", pair.Name);
                    needsFullRun = true;
                    return new List<PreparedRun>();
                }

                if (pending.IsTruncated)
                {
                    Internals.Log?.Info("Sync pair '{0}': catching up needs a full run - the list of open files had to be shortened and therefore does not name all of them", pair.Name);
                    needsFullRun = true;
                    return new List<PreparedRun>();
                }

                // Every item is decided again from the sides as they are now. An item whose source
                // cannot be read now is kept for the next run.
                var plan = new SyncPlan();
                var undecided = new List<PendingItem>();
                var copiedFiles = new List<TrackedFile>();

                // A pending copy into a destination the user has changed since the last run could
                // overwrite that newer version: when the baseline no longer records what the right
                // side holds, a full run has to decide instead.
                FolderSnapshot? recordedRight = null;
                // One-way pairs skip this check: in backup or mirror mode the right side is not
                // meant to be edited, so the copy decides.
                if (pair.IsTwoWay)
                {
                    // The tracker is disposed right after the read, so the baseline database is
                    // not held open while the items are checked.
                    using (var tracker = new ChangeTracker(baselineDb, OptionsFor(pair)))
                    {
                        recordedRight = tracker.TryGetCommittedState(ReplicaRight, right);
                    }

                    if (recordedRight is null)
                    {
                        Internals.Log?.Info("Sync pair '{0}': catching up needs a full run - there is no recorded state of '{1}' to tell whether it changed", pair.Name, right);
                        needsFullRun = true;
                        return new List<PreparedRun>();
                    }
                }

                foreach (PendingItem item in pending.Items)
                {
                    if (CancelRequested)
                    {
                        throw new UserCanceledException();
                    }

                    // An item with no path cannot be combined with either root; it is dropped and
                    // not kept as undecided.
                    if (string.IsNullOrEmpty(item.RelativePath))
                    {
                        continue;
                    }

                    string lPath = Path.Combine(left, item.RelativePath);
                    string rPath = Path.Combine(right, item.RelativePath);

                    FileInfo source;
                    try
                    {
                        source = new FileInfo(lPath);
                        if (!source.Exists)
                        {
                            continue; // the source is gone - nothing to copy
                        }
                    }
                    catch
                    {
                        // Only a failure to read the source keeps the item. A source that does not
                        // exist is dropped for good, since nothing is left to copy.
                        undecided.Add(item); // cannot read it now - keep it for the next run
                        continue;
                    }

                    // Checked per item before any action is added. The first changed destination
                    // file abandons the whole pair rather than part of it.
                    if (recordedRight is not null && RightChangedSinceRecorded(recordedRight, item.RelativePath, rPath))
                    {
                        Internals.Log?.Info("Sync pair '{0}': catching up needs a full run - '{1}' was changed in '{2}' since the last run, so copying it from '{3}' could overwrite the newer version", pair.Name, item.RelativePath, right, left);
                        needsFullRun = true;
                        return new List<PreparedRun>();
                    }

                    // A file the destination lacks is a copy; for one it already has, the
                    // operation depends on the sync mode. A Backup pair leaves an identical copy
                    // alone and puts a changed one aside (VersionCopy), as its full run does.
                    SyncOp op = !TargetFileExists(rPath) ? SyncOp.Copy
                        : pair.SyncMode == SyncPair.SyncModeEnum.Backup ? (IdenticalFiles(source, rPath) ? SyncOp.SkipIdentical : SyncOp.VersionCopy)
                        : SyncOp.Overwrite;
                    // All catch-up actions go left to right; deletions and moves never appear
                    // here, since those set RequiresFullRun above.
                    plan.Actions.Add(new SyncAction(op, SyncSide.LeftToRight, item.RelativePath, lPath, rPath, source.Length)
                    {
                        Disposal = pair.DeletionDisposal,
                    });
                    // These entries become the left scan of the run. Length and time are taken
                    // now, not from the pending record, so the committed baseline matches what was
                    // actually copied.
                    copiedFiles.Add(new TrackedFile(item.RelativePath, false, source.Length, source.LastWriteTimeUtc));
                }

                // A mapping that only had unreadable or vanished sources adds no run, yet its
                // pending file is still rewritten.
                if (plan.Actions.Count == 0)
                {
                    // Nothing can be copied now: keep what could not be read for the next run.
                    PendingWorkStore.Save(pendingPath, PendingWorkStore.Rebuild(pending, undecided, DateTime.Now, 0, 0));
                    continue;
                }

                // Holds the plan of the last mapping with actions. In a multi-source pair, earlier
                // mappings' plans are not kept here.
                LastPlan = plan;

                // The left scan of this run is built from the pending files themselves, so
                // neither side is enumerated again.
                runs.Add(new PreparedRun
                {
                    Pair = pair,
                    Left = left,
                    Right = right,
                    Plan = plan,
                    BaselineDb = baselineDb,
                    IncludeSubfolders = includeSubfolders,
                    OnlyFile = onlyFile,
                    ExemptRootDefaults = ExemptsDefaultExclusionsAtRoot(pair, left, onlyFile),
                    IsTargeted = true,
                    LeftScan = new FolderSnapshot(left, copiedFiles),
                    Undecided = undecided,
                });
            }

            return runs;
        }

        /// <summary>
        /// True when a retry may skip reading the destination: only for a plain local
        /// destination - not a cloud store, an encrypted vault or an obfuscated archive.
        /// </summary>
        private bool CanRetryWithoutScanning(SyncPair pair)
        {
            return !TargetIsRemote && !TargetIsEncrypted && !TargetIsObfuscated;
        }

        /// <summary>
        /// Same length and the same content checksum. A file that cannot be read is not identical.
        /// </summary>
        private static bool IdenticalFiles(FileInfo source, string target)
        {
            var info = new FileInfo(target);
            if (!info.Exists || info.Length != source.Length)
            {
                return false;
            }
            string hash = TryComputeHash(source.FullName);
            return hash != null && string.Equals(hash, TryComputeHash(target), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when a file a pending copy would write into the destination is no longer the
        /// file the last run left there - or was never recorded there at all. <paramref name="recordedRight"/>
        /// is the recorded state of the right side; <paramref name="target"/> is the file's current
        /// right path on disk. An unreadable target counts as changed.
        /// </summary>
        private static bool RightChangedSinceRecorded(FolderSnapshot recordedRight, string relativePath, string target)
        {
            try
            {
                // A folder entry under the same relative path is not a recorded file, so a file
                // now standing there counts as unknown and therefore as changed.
                bool recorded = recordedRight.TryGet(relativePath, out TrackedFile known)
                                && known is not null
                                && !known.IsFolder;

                var info = new FileInfo(target);
                if (!info.Exists)
                {
                    // Absent on disk and absent from the record means nothing there can be
                    // overwritten, so the pending copy may go ahead.
                    return recorded; // recorded but gone: the destination was changed
                }

                if (!recorded)
                {
                    return true; // a file the baseline knows nothing about
                }

                // Size equal and modified equal within 2 s count as unchanged.
                return info.Length != known.Length
                    || Math.Abs((info.LastWriteTimeUtc - known.LastWriteTimeUtc).TotalSeconds) > 2;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// The pending work of a sync pair: the work the triggers recorded and could not finish.
        /// Items across all mapping databases are combined.
        /// </summary>
        /// <param name="pair">The sync pair, or null - nothing pending.</param>
        public PendingWork LoadPendingWork(SyncPair? pair)
        {
            var combined = new PendingWork();
            if (pair is null)
            {
                return combined;
            }

            foreach (var (_, _, baselineDb, _, _) in GetRunMappings(pair))
            {
                PendingWork work = PendingWorkStore.Load(PendingWorkStore.PathFor(baselineDb));
                combined.Items.AddRange(work.Items);
                // One truncated mapping marks the combined work as truncated, because it no longer
                // names every open file of the pair.
                combined.IsTruncated |= work.IsTruncated;
            }

            return combined;
        }

        /// <summary>
        /// Enumerates the pair's run mappings: for a pair in directory mode, a single (left, right,
        /// baseline-db) triple; for a multi-source pair, one mapping per configured source with a
        /// sub-path mirror derived from the source's full path inside the target.
        /// </summary>
        private IEnumerable<(string Left, string Right, string BaselineDb, bool IncludeSubfolders, string? OnlyFile)> GetRunMappings(SyncPair pair)
        {
            if (pair.IsMultiSource)
            {
                string targetRoot = pair.Right ?? "";
                foreach (PairSource src in pair.SourceFolders)
                {
                    // Blank source entries are skipped without an issue, so one empty row does not
                    // stop the other sources.
                    if (src is null || string.IsNullOrWhiteSpace(src.Path))
                    {
                        continue;
                    }

                    if (src.PointsToFile())
                    {
                        // A file source is a one-file directory mapping: its containing folder is
                        // the left side, the mirrored containing folder is the destination, and the
                        // file's own name scopes the comparison and plan down to that one file.
                        if (MapFileSource(src.Path) is (var parent, var fileName))
                        {
                            // The mirror folder comes from the parent, but the baseline comes from
                            // the full file path. Two files in the same folder therefore share a
                            // destination while each keeps its own baseline.
                            yield return (parent, Path.Combine(targetRoot, MirrorSubpath(parent)),
                                AppConfig.GetSyncBaselineDbPath(pair.ID, MirrorSubpath(src.Path)),
                                IncludeSubfolders: false, OnlyFile: fileName);
                        }
                        // An un-splittable file value yields no mapping at all.
                        continue;
                    }

                    string mirror = MirrorSubpath(src.Path);
                    yield return (src.Path,
                        Path.Combine(targetRoot, mirror),
                        AppConfig.GetSyncBaselineDbPath(pair.ID, mirror),
                        src.IncludeSubfolders,
                        OnlyFile: null);
                }
                yield break;
            }

            if (!string.IsNullOrEmpty(pair.Left) && !string.IsNullOrEmpty(pair.Right))
            {
                // A file pair: the file's containing folder is the left side, the destination
                // stays as configured, and the file's own name scopes comparison and plan to that
                // file. Routed through the same Prepare as a multi-source file entry above.
                if (FileExistsSafe(pair.Left) && MapFileSource(pair.Left) is (var parent, var fileName))
                {
                    yield return (parent, pair.Right,
                        AppConfig.GetSyncBaselineDbPath(pair.ID), // same baseline as the directory mode
                        IncludeSubfolders: false, OnlyFile: fileName);
                    yield break;
                }

                yield return (pair.Left, pair.Right, AppConfig.GetSyncBaselineDbPath(pair.ID),
                    pair.IncludeSubfolders, OnlyFile: null);
            }
        }

        /// <summary>
        /// Splits a file path into its containing folder and its own name, for a file source.
        /// Returns null for anything that does not split into two non-empty parts - an
        /// empty/unparsable path, or a parentless root - so the caller can skip it cleanly.
        /// </summary>
        private static (string Parent, string FileName)? MapFileSource(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }
            try
            {
                string? parent = Path.GetDirectoryName(path);
                string fileName = Path.GetFileName(path);
                // Example: "D:\Notes\a.txt" gives ("D:\Notes", "a.txt"), while "D:\" has no parent
                // and gives null.
                return string.IsNullOrEmpty(parent) || string.IsNullOrEmpty(fileName) ? null : (parent, fileName);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// True when a file exists, tolerating an unreadable path as not-existing.
        /// </summary>
        private static bool FileExistsSafe(string path)
        {
            try
            {
                return !string.IsNullOrWhiteSpace(path) && File.Exists(path);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Turns a fully-rooted left-folder path into a relative subpath safe to use as the
        /// mirror inside the target folder and as the baseline-state DB suffix. Drive-letter
        /// colons are removed; UNC paths drop their leading backslashes. The mapping must stay
        /// stable across runs (existing baseline dbs from prior runs would otherwise be
        /// orphaned).
        /// </summary>
        public static string MirrorSubpath(string sourcePath)
        {
            try
            {
                string full = Path.GetFullPath(sourcePath);
                // Example: "\\srv\share\docs" becomes "srv\share\docs".
                if (full.StartsWith(@"\\", StringComparison.Ordinal))
                {
                    // UNC: \\server\share\path -> server\share\path
                    return full.TrimStart('\\');
                }
                // Local with drive letter: D:\Music -> D\Music (keeps backslash separators; the
                // colon is removed).
                return full.Replace(":", "").TrimStart('/');
            }
            catch
            {
                // Source path is unparseable for some reason - fall back to a sanitised
                // flat form so the prepare still proceeds rather than failing.
                return (sourcePath ?? "").Replace(":", "").Replace('\\', '_').Replace('/', '_');
            }
        }

        /// <summary>
        /// True when the pair is in backup mode and set to use the recorded destination state: the
        /// engine then takes the right side's last committed state from the baseline instead of
        /// reading the destination folder again.
        /// </summary>
        private bool UseRecordedDestinationState(SyncPair pair)
        {
            return pair != null && pair.SyncMode == SyncPair.SyncModeEnum.Backup && pair.UseRecordedDestinationState;
        }

        /// <summary>
        /// Prepares one mapping: refuses a source on the wrong volume, a missing source and a
        /// side that has vanished, scans the left side and the right side (or takes the right
        /// side's recorded state), detects the changes against the baseline and builds the plan.
        /// Null when the mapping is skipped.
        /// </summary>
        private PreparedRun? Prepare(SyncPair pair, string left, string right, string baselineDb, bool includeSubfolders, string? onlyFile)
        {
            if (string.IsNullOrEmpty(left) || string.IsNullOrEmpty(right))
            {
                return null;
            }

            // left may be replaced by a corrected path. Everything below, including the baseline
            // check, uses the corrected value.
            if (RefuseForeignSource(pair, ref left, right, baselineDb))
            {
                return null;
            }

            if (RefuseUnusableSource(pair, left, onlyFile))
            {
                return null;
            }

            bool exemptRootDefaults = ExemptsDefaultExclusionsAtRoot(pair, left, onlyFile);
            // Evaluated before the tracker opens, and after RefuseForeignSource may have adopted
            // the corrected path for this baseline.
            bool foreignBaseline = BaselineOrigin.IsForeign(baselineDb, left, right);
            ReportCurrentOperation(ProgressStatus.OperationType.RunScan);

            FolderSnapshot leftScan = ScanSide(left, pair, includeSubfolders, out IReadOnlyCollection<string> leftUnreadable,
                out PathZone leftExcluded, pair.Right, false, onlyFile, exemptRootDefaults);
            IReadOnlyCollection<string> rightUnreadable = Array.Empty<string>();
            PathZone rightExcluded = PathZone.Empty;
            PathZone excluded;
            FolderSnapshot? rightScan;
            SyncPlan plan;

            // A preview changes nothing: it reads a foreign baseline as the reset would leave it
            // (empty, from no file), and the reset waits for the run that applies its plan.
            using (var tracker = new ChangeTracker(foreignBaseline && IsPreview ? string.Empty : baselineDb, OptionsFor(pair)))
            {
                if (foreignBaseline && !IsPreview)
                {
                    // Reset before the right side's recorded state is read. A foreign baseline
                    // therefore yields no recorded state, and the right side is scanned.
                    ResetBaseline(tracker, baselineDb, left, right);
                }

                // Only backup mode may trust the recorded state. A null result, on a first run or
                // after a reset, falls back to reading the destination.
                rightScan = UseRecordedDestinationState(pair) ? tracker.TryGetCommittedState(ReplicaRight, right) : null;
                if (rightScan is null)
                {
                    rightScan = ScanSide(right, pair, includeSubfolders, out rightUnreadable, out rightExcluded,
                        RecoveryDeployment.ProgramFolderIn(right), true, onlyFile, exemptRootDefaults);
                }
                else
                {
                    Internals.Log?.Info("Sync pair '{0}': using the recorded state of '{1}' ({2} entries) instead of reading it again",
                        pair.Name, right, rightScan.Files.Count);
                }

                // The union is applied to both sides, so a path excluded on either side is neither
                // copied nor deleted.
                excluded = PathZone.Union(leftExcluded, rightExcluded);
                // Unreadable folders keep their recorded content, so a folder that could not be
                // listed is not taken for deleted files.
                leftScan = KeepRecordedState(tracker, ReplicaLeft, left, leftScan, PathZone.OfFolders(leftUnreadable), excluded);
                rightScan = KeepRecordedState(tracker, ReplicaRight, right, rightScan, PathZone.OfFolders(rightUnreadable), excluded);

                ReplicaChanges leftChanges = tracker.DetectChanges(ReplicaLeft, leftScan);
                ReplicaChanges rightChanges = tracker.DetectChanges(ReplicaRight, rightScan);

                // Checked after detection, so the message can state how many deletions an empty
                // scan would have caused.
                if (RefuseVanishedSide(pair, left, leftScan, leftChanges, ReplicaLeft))
                {
                    return null;
                }

                if (RefuseVanishedSide(pair, right, rightScan, rightChanges, ReplicaRight))
                {
                    return null;
                }

                plan = BuildPlan(pair, left, right, leftScan, rightScan, leftChanges, rightChanges);
            }

            // Unreadable folders are dropped first, with true, so those actions are told apart
            // from merely excluded ones.
            List<SyncAction> dropped = DropActionsOutOfView(pair, plan,
                PathZone.Union(PathZone.OfFolders(leftUnreadable), PathZone.OfFolders(rightUnreadable)), true);
            dropped.AddRange(DropActionsOutOfView(pair, plan, excluded, false));
            ReportUnreadableFolders(pair, left, leftUnreadable, true);
            ReportUnreadableFolders(pair, right, rightUnreadable, false);
            DropSuppressedActions(plan);
            MarkCloudDownloads(plan);
            LastPlan = plan;

            Internals.Log?.Info("Sync pair '{0}' ({1}) {2} -> {3}: {4} actions ({5} copy, {6} overwrite, {7} delete, {8} move)",
                pair.Name, pair.SyncMode, left, right, plan.Actions.Count, plan.CountCopy, plan.CountOverwrite, plan.CountDelete, plan.CountMove);

            return new PreparedRun
            {
                Pair = pair,
                Left = left,
                Right = right,
                Plan = plan,
                BaselineDb = baselineDb,
                IncludeSubfolders = includeSubfolders,
                OnlyFile = onlyFile,
                ExemptRootDefaults = exemptRootDefaults,
                LeftScan = leftScan,
                RightScan = rightScan,
                LeftUnreadable = leftUnreadable,
                RightUnreadable = rightUnreadable,
                Excluded = excluded,
                Dropped = dropped,
                ResetForeignBaseline = foreignBaseline && IsPreview,
            };
        }

        /// <summary>
        /// Empties both sides' committed state, discards the pending work and records the baseline
        /// as belonging to this left and right.
        /// </summary>
        private static void ResetBaseline(ChangeTracker tracker, string baselineDb, string left, string right)
        {
            // Both sides are committed as empty, so the next detection sees every existing file as
            // new rather than as changed or deleted.
            tracker.CommitState(ReplicaLeft, new FolderSnapshot(left ?? "", Array.Empty<TrackedFile>()));
            tracker.CommitState(ReplicaRight, new FolderSnapshot(right ?? "", Array.Empty<TrackedFile>()));
            BaselineOrigin.DiscardPendingWork(baselineDb);
            BaselineOrigin.Adopt(baselineDb, left, right);
        }

        /// <summary>
        /// Checks that the source lies on the pair's own volume. A corrected source path replaces
        /// <paramref name="left"/> and is adopted by the baseline; a different volume skips the
        /// mapping and is reported. A failed check lets the mapping go on.
        /// </summary>
        private bool RefuseForeignSource(SyncPair? pair, ref string left, string right, string baselineDb)
        {
            SourceVolumeResult check;
            try
            {
                // A thrown check lets the mapping go on: an unverifiable volume is not treated as
                // the wrong one.
                check = SourceVolumeGuard.Check(pair, left);
            }
            catch (Exception ex)
            {
                Internals.Log?.Warning("Checking the source volume of '{0}' failed: {1}", left, ex.Message);
                return false;
            }

            if (!string.IsNullOrEmpty(check.CorrectedPath))
            {
                left = check.CorrectedPath;
                // The baseline adopts the corrected path, so the moved source does not read as a
                // foreign baseline further down.
                BaselineOrigin.Adopt(baselineDb, left, right);
            }

            if (check.State != SourceVolumeState.WrongVolume)
            {
                return false;
            }

            string message = string.Format(CultureInfo.InvariantCulture,
                "'{0}': '{1}' is a different volume ({2}) than this pair's source ({3}) - skipped. Windows re-uses drive letters; connect the right drive.",
                pair?.Name ?? string.Empty, left, check.Found?.ToString() ?? "?", check.Expected?.ToString() ?? "?");
            Internals.Log?.Warning(message);

            if (pair != null)
            {
                _sideUnavailablePairs.Add(pair.ID);
                // A wrong source volume marks the pair as hard-unavailable too, unlike a source
                // that is merely missing.
                _hardSideUnavailablePairs.Add(pair.ID);
            }

            Issues.Add(new RunIssue
            {
                PairName = pair?.Name ?? string.Empty,
                RelativePath = left,
                FullPath = left,
                Reason = RunIssueReason.SourceVolumeMismatch,
                Message = message,
            });
            return true;
        }

        /// <summary>
        /// The message of the first issue that made a side of the pair unavailable, or an empty
        /// string when there is none.
        /// </summary>
        private string FirstSideUnavailableMessage(SyncPair? pair)
        {
            foreach (RunIssue issue in Issues.Items)
            {
                if (issue.Reason == RunIssueReason.SideUnavailable || issue.Reason == RunIssueReason.SourceUnavailable
                    || issue.Reason == RunIssueReason.SourceVolumeMismatch)
                {
                    // Issues are matched by pair name, not ID, so two pairs sharing a name share
                    // their first message.
                    if (string.Equals(issue.PairName, pair?.Name ?? string.Empty, StringComparison.Ordinal))
                    {
                        return issue.Message;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// True when a side reads as empty although it had a history, and its local root does not
        /// exist (or cannot be checked). A remote side never counts as vanished.
        /// </summary>
        private bool SideVanished(string root, FolderSnapshot snapshot, ReplicaChanges changes, bool remote)
        {
            if (snapshot is null || changes is null)
            {
                return false;
            }

            // Any file in the scan shows the side is present; only an empty scan with history is
            // suspicious.
            if (snapshot.Files.Count > 0)
            {
                return false;
            }

            if (!changes.HadHistory)
            {
                return false;
            }

            // An empty remote store cannot be told apart from a deleted one by a local directory
            // test, so it is taken as it reads.
            if (remote)
            {
                return false;
            }

            if (string.IsNullOrEmpty(root))
            {
                return true;
            }

            try
            {
                return !Directory.Exists(root);
            }
            catch (Exception)
            {
                // A root that cannot be checked counts as vanished, which skips the mapping rather
                // than planning deletions.
                return true;
            }
        }

        /// <summary>
        /// Skips a mapping whose side has vanished instead of taking the empty scan for deletions,
        /// and reports it. A vanished destination also marks the pair as hard-unavailable.
        /// </summary>
        private bool RefuseVanishedSide(SyncPair? pair, string root, FolderSnapshot snapshot, ReplicaChanges changes, string replicaId)
        {
            // Only a right side inside the remote target store counts as remote; a local right
            // under a remote pair is still checked.
            bool remote = replicaId == ReplicaRight && TargetIsRemote && IsUnderTargetStore(root);
            if (!SideVanished(root, snapshot, changes, remote))
            {
                return false;
            }

            int deletions = 0;
            foreach (ChangeEntry change in changes.Items)
            {
                if (change.Kind == ChangeKind.Deleted)
                {
                    deletions++;
                }
            }

            string message = string.Format(CultureInfo.InvariantCulture,
                "'{0}': the {1} side '{2}' is not available - it reads as empty, which the comparison would take for {3} deletion(s). Skipping this mapping instead; connect the drive/share (or restore the folder) and run again.",
                pair?.Name ?? string.Empty, replicaId == ReplicaLeft ? "source" : "destination", root ?? string.Empty, deletions);
            Internals.Log?.Warning(message);

            bool isSource = replicaId == ReplicaLeft;
            if (pair != null)
            {
                _sideUnavailablePairs.Add(pair.ID);
                // A missing source leaves the pair only soft-unavailable, while a missing
                // destination also makes it hard-unavailable.
                if (!isSource)
                {
                    _hardSideUnavailablePairs.Add(pair.ID);
                }
            }

            Issues.Add(new RunIssue
            {
                PairName = pair?.Name ?? string.Empty,
                RelativePath = root ?? string.Empty,
                FullPath = root ?? string.Empty,
                Reason = isSource ? RunIssueReason.SourceUnavailable : RunIssueReason.SideUnavailable,
                Message = message,
            });
            return true;
        }

        /// <summary>
        /// Skips a mapping whose source folder (or, for a file source, the source file) does not
        /// exist, and reports it.
        /// </summary>
        private bool RefuseUnusableSource(SyncPair? pair, string left, string? onlyFile)
        {
            bool isFile = !string.IsNullOrEmpty(onlyFile);
            string sourcePath = isFile ? Path.Combine(left, onlyFile!) : left;

            bool exists;
            try
            {
                // For a file source only the file is tested, so a folder that exists but lacks the
                // file still skips the mapping.
                exists = isFile ? File.Exists(sourcePath) : Directory.Exists(left);
            }
            catch
            {
                exists = false;
            }

            if (exists)
            {
                return false;
            }

            string message = string.Format(CultureInfo.InvariantCulture,
                "'{0}': the source {1} '{2}' cannot be read - it does not exist (any more). Skipping this mapping; nothing was copied from it. Restore the {1} (or connect the drive/share) and run again.",
                pair?.Name ?? string.Empty, isFile ? "file" : "folder", sourcePath);
            Internals.Log?.Warning(message);

            if (pair != null)
            {
                _sideUnavailablePairs.Add(pair.ID);
            }

            Issues.Add(new RunIssue
            {
                PairName = pair?.Name ?? string.Empty,
                RelativePath = sourcePath,
                FullPath = sourcePath,
                Reason = RunIssueReason.SourceUnavailable,
                Message = message,
            });
            return true;
        }

        /// <summary>
        /// True when the root-only default exclusions are spared for this root: only for a pair of
        /// the default origin, always for a file source, never for a suggested user source of a
        /// backup pair, and otherwise for any root that is not a volume root.
        /// </summary>
        public static bool ExemptsDefaultExclusionsAtRoot(SyncPair? pair, string root, string? onlyFile)
        {
            if (pair is null)
            {
                return false;
            }

            // Any non-default origin never exempts the root, even for a file source.
            if (pair.Origin != default)
            {
                return false;
            }

            if (!string.IsNullOrEmpty(onlyFile))
            {
                return true;
            }

            // Suggested user sources of a backup pair keep the root defaults even when they are
            // not a volume root.
            if (pair.SyncMode == SyncPair.SyncModeEnum.Backup && UserFilesSourceBuilder.IsSuggestedSource(root))
            {
                return false;
            }

            return !IsVolumeRoot(root);
        }

        /// <summary>True when a path is the root of its volume, e.g. "D:\".</summary>
        private static bool IsVolumeRoot(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            try
            {
                // Trailing backslashes are trimmed on both sides, so "D:\" and "D:" compare equal,
                // while "D:\Data" differs from its root.
                string full = Path.GetFullPath(path).TrimEnd('\\');
                string root = (Path.GetPathRoot(full) ?? string.Empty).TrimEnd('\\');
                return root.Length > 0 && string.Equals(full, root, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }
    }
}
