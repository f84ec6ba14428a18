using MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.DataStructures;
using MelsaRa.AutoBackup.LibEngine.Sync;
using MelsaRa.AutoBackup.LibEngine.Windows;
using MelsaRa.Shared.Lib.Base.FileEx;
using MelsaRa.Shared.Lib.Base.Logging;
using MelsaRa.Shared.Lib.Base.Storage;
using MelsaRa.Sync.ChangeTracking;
using System.IO.Enumeration;
using System.Xml.Serialization;
using static MelsaRa.AutoBackup.LibEngine.BusinessLogic.FileObject;
using static MelsaRa.Shared.Lib.Base.Logging.Internals;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic
{
    public partial class SyncEngine : Engine
    {
        FolderSnapshot ScanRemoteSide(string root, bool includeSubfolders)
        {
            List<TrackedFile> files = [];
            string scanRoot = TargetRelative(root);
            try
            {
                foreach (FileStoreEntry entry in _targetStore.Enumerate(scanRoot, includeSubfolders, CancellationToken.None))
                {
                    if (CancelRequested) throw new UserCanceledException();

                    string rel = StripPrefix(entry.RelativePath, scanRoot);
                    if (rel.Length == 0) continue;   // the scan root itself

                    files.Add(new TrackedFile(rel, entry.IsDirectory, entry.Length, entry.LastWriteTimeUtc));
                }
            }
            catch (UserCanceledException)
            {
                // Cancellation is rethrown without being logged as a read failure.
                throw;
            }
            catch (Exception e)
            {
                Internals.Log?.Error($"Reading the destination '{root}' failed", e);
                throw;
            }

            // The snapshot root is never null.
            return new FolderSnapshot(root ?? "", files);
        }

        /// <summary>
        /// Strips a folder prefix from a store path - leaving the rest, or the whole path (trimmed) when it does not live under the prefix.
        /// </summary>
        static string StripPrefix(string path, string prefix)
        {
            // With an empty prefix the whole path is kept, trimmed of backslashes.
            if (prefix.Length == 0) return (path ?? string.Empty).Trim('\\');

            string p = path ?? string.Empty;
            // Example: prefix "Backup\Set", path "Backup\Set\a\b.txt" gives "a\b.txt".
            if (p.Length > prefix.Length && p.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                return p.Substring(prefix.Length).Trim('\\');
            if (!string.Equals(p, prefix, StringComparison.OrdinalIgnoreCase)) return p.Trim('\\');
            // The path equals the prefix, which means it is the scan root. The empty result is
            // skipped by the caller.
            return string.Empty;
        }

        void ScanFolderRecursive(DirectoryInfo folder, string rootFullPath, SyncPair pair, HashSet<string> allowedExtensions,
            List<TrackedFile> result, bool includeSubfolders, string excludeSubtree, bool sourceIsCloud,
            bool encryptedSide = false, bool destinationSide = false, string onlyFile = null, bool exemptRootDefaults = false)
        {
            if (CancelRequested) throw new UserCanceledException();

            FileInfo[] files;
            try
            {
                files = folder.GetFiles();
            }
            catch (Exception ex)
            {
                // An unreadable folder adds no entries and stops here, so none of its subfolders
                // are walked. It is treated as unknown, not empty, and KeepRecordedState later
                // puts back its recorded entries so nothing in it is planned for deletion.
                NoteUnreadableFolder(rootFullPath, folder.FullName, ex);
                return;
            }

            // Files directly in the pair root are not held to the default exclusion list when the caller exempts the root.
            bool skipDefaultExclusions = exemptRootDefaults && string.Equals(folder.FullName.TrimEnd('\\'), rootFullPath.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase);

            // On the destination of a mode that only copies from the left no length is passed, so the size filters do not apply there.
            bool filtersMaySelect = !destinationSide || !LeftIsSourceOnly(pair.SyncMode);

            foreach (FileInfo file in files)
            {
                if (CancelRequested) throw new UserCanceledException();
                if (IsGloballyExcluded(file.FullName, suppressCloudExclusion: sourceIsCloud || pair.IncludeCloudFolders, skipDefaultExclusions)) continue;

                // A null length makes CheckFilters skip the size filters. On an encrypted side
                // this is the plain length, not the size of the vault file.
                long? contentLength = filtersMaySelect ? ContentLength(file, encryptedSide) : null;

                var filterResult = CheckFilters(file, pair, allowedExtensions, encryptedSide, onlyFile, contentLength);
                // Only attribute and size exclusions are remembered. A file left out by a name or
                // extension filter (Filtered) gets no recorded state kept.
                if (filterResult == FilterVerdict.ExcludedByAttribute || filterResult == FilterVerdict.ExcludedBySize)
                {
                    // Excluded by an attribute or size filter: remembered so its recorded state is kept.
                    NoteExcludedFile(rootFullPath, file.FullName, encryptedSide);
                    continue;
                }
                if (filterResult != FilterVerdict.Passes) continue;

                bool onlineOnly = CloudFiles.IsOnlineOnly(file);
                // Skip applies only to files that are online-only.
                bool skipBecauseOnline = onlineOnly && pair.OnlineFileHandling == SyncPair.OnlineFileHandlingEnum.Skip;

                if (onlineOnly)
                {
                    // Online-only files are remembered by full path: under Smart handling, and on the source side always.
                    if (pair.OnlineFileHandling == SyncPair.OnlineFileHandlingEnum.Smart)
                        _onlineOnly.Add(file.FullName);
                    // Source-side online-only files are always noted, whatever the handling.
                    if (!destinationSide) _onlineOnlySources.Add(file.FullName);
                }

                string rel = GetRelativePath(rootFullPath, file.FullName);
                var rec = new TrackedFile(rel, false, file.Length, file.LastWriteTimeUtc);

                // An online-only file under Skip handling is recorded without identity or hash.
                if (skipBecauseOnline)
                {
                    // Source-side ones are noted as suppressed in this scan.
                    if (!destinationSide) _suppressedOnlineOnly.Add(NormKey(rel));
                    // The skipped online-only file is still recorded, so it counts as present on
                    // its side and is not taken as deleted.
                    result.Add(rec);
                    continue;
                }

                if (pair.DetectRenames)
                    rec.Identity = FileIdentityProbe.TryCapture(file.FullName);

                if (pair.ChangeDetection == SyncPair.ChangeDetectionEnum.MetadataPlusHash)
                    rec.ContentHash = TryComputeHash(file.FullName);

                result.Add(rec);
            }

            // Progress is reported only for folders whose files could be listed.
            ReportScanProgress(folder.FullName, files.Length);

            if (!includeSubfolders) return;

            DirectoryInfo[] subDirs;
            try
            {
                subDirs = folder.GetDirectories();
            }
            catch (Exception ex)
            {
                // The files of this folder are already in the result, but the folder is still
                // marked unreadable because its subfolders could not be listed.
                NoteUnreadableFolder(rootFullPath, folder.FullName, ex);
                return;
            }

            foreach (DirectoryInfo sub in subDirs)
            {
                if (ReparsePoints.ShouldSkipDir(sub)) continue;                 // NTFS junction / symlink: never traverse into it (it may live on the other drive, or loop)
                if (IsGloballyExcluded(sub.FullName, suppressCloudExclusion: sourceIsCloud || pair.IncludeCloudFolders)) continue;   // excluded folders and their subtree: not backed up
                // This keeps a destination nested inside the source from being scanned as part of
                // the source.
                if (excludeSubtree != null && IsUnderOrEqual(sub.FullName, excludeSubtree)) continue;  // we are scanning the destination nested in the source
                if ((pair.SkipHidden && (sub.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden) ||
                    (pair.SkipSystem && (sub.Attributes & FileAttributes.System) == FileAttributes.System))
                {
                    // A folder the attribute filters exclude is not scanned; it is remembered so its recorded state is kept.
                    _scanExcludedFolders.Add(GetRelativePath(rootFullPath, sub.FullName));
                    continue;
                }

                // The root exemption is passed down, but it only takes effect at the pair root
                // itself.
                ScanFolderRecursive(sub, rootFullPath, pair, allowedExtensions, result, includeSubfolders, excludeSubtree, sourceIsCloud, encryptedSide, destinationSide, onlyFile, exemptRootDefaults);
            }
        }

        void NoteUnreadableFolder(string rootFullPath, string folderFullPath, Exception ex)
        {
            string rel = GetRelativePath(rootFullPath, folderFullPath);
            // GetRelativePath returns "." for the root itself. It is stored as the empty path,
            // which ReportUnreadableFolders maps back to the root.
            if (rel == ".") rel = string.Empty;                  // a root the scan could not read
            // A set is used, so each folder is warned about once even if both listings fail.
            if (_scanUnreadable.Add(rel))
                Internals.Log?.Warning("The folder '{0}' could not be read ({1}) - it is treated as unknown, not as empty", folderFullPath, ex.Message);
        }

        void NoteExcludedFile(string rootFullPath, string fileFullPath, bool encryptedSide)
        {
            string rel = GetRelativePath(rootFullPath, fileFullPath);
            // On an encrypted side the recorded name is the plain one, without the vault suffix.
            if (encryptedSide && VaultFormat.HasSuffix(rel)) rel = VaultFormat.StripSuffix(rel);
            _scanExcludedFiles.Add(rel);
        }

        static FolderSnapshot KeepRecordedState(ChangeTracker tracker, string replicaId, string root, FolderSnapshot scanned, params PathZone[] zones)
        {
            // Empty zones are removed first, so an all-empty list returns the scan unchanged.
            zones = [.. zones.Where(z => !z.IsEmpty)];
            if (zones.Length == 0) return scanned;   // nothing unreadable or filter-excluded - the scan is the truth

            FolderSnapshot committed = tracker.TryGetCommittedState(replicaId, root);

            var kept = new List<TrackedFile>();
            int scannedOut = 0;
            foreach (TrackedFile file in scanned.Files)
            {
                // Scanned entries inside a zone are set aside even when they were read, and only
                // the committed entries are used there. With no committed state, paths inside the
                // zones are simply absent from the result.
                if (!zones.Any(z => z.Covers(file.RelativePath))) kept.Add(file);
                else scannedOut++;
            }

            int keptOver = 0;
            if (committed != null)
            {
                foreach (TrackedFile file in committed.Files)
                {
                    if (zones.Any(z => z.Covers(file.RelativePath)))
                    {
                        kept.Add(file);
                        keptOver++;
                    }
                }
            }

            // Logged only when the zones actually changed something.
            if (scannedOut > 0 || keptOver > 0)
                Internals.Log?.Info("Replica '{0}' of '{1}': {2} recorded path(s) in folders that could not be read or that an attribute filter excludes keep their previous state ({3} read now were set aside)", replicaId, root, keptOver, scannedOut);

            return new FolderSnapshot(root, kept);
        }

        /// <summary>
        /// The part of <paramref name="excludedNow"/> that no planned action of <paramref name="run"/> touches, neither by its path nor by the path it moves from.
        /// </summary>
        static PathZone ExcludedSinceThePlan(PreparedRun run, PathZone excludedNow)
        {
            // Nothing is excluded, so there is nothing to subtract.
            if (excludedNow.IsEmpty) return excludedNow;

            // The paths of every planned action, in both directions.
            var actionSubjects = new HashSet<string>(StringComparer.Ordinal);
            foreach (SyncAction action in run.Plan.Actions)
            {
                if (!string.IsNullOrEmpty(action.RelativePath)) actionSubjects.Add(NormKey(action.RelativePath));
                if (!string.IsNullOrEmpty(action.FromRelativePath)) actionSubjects.Add(NormKey(action.FromRelativePath));
            }
            // What stays are excluded paths that no planned action names on either end.
            return excludedNow.Except(actionSubjects);
        }

        /// <summary>
        /// Removes from the plan the actions whose path or source path lies in <paramref name="zone"/>, logs how many were left out and returns them.
        /// </summary>
        static List<SyncAction> DropActionsOutOfView(SyncPair pair, SyncPlan plan, PathZone zone, bool unreadable)
        {
            if (zone.IsEmpty) return [];

            // Both the path and the path moved from are tested, so a move out of a zone or into
            // one is dropped as a whole.
            List<SyncAction> dropped = [.. plan.Actions.Where(a => zone.Covers(a.RelativePath) || zone.Covers(a.FromRelativePath))];
            if (dropped.Count == 0) return dropped;

            HashSet<SyncAction> dropSet = [.. dropped];
            // Removal goes by reference, so only the exact action objects collected above are
            // removed.
            plan.Actions.RemoveAll(dropSet.Contains);

            if (unreadable)
                Internals.Log?.Warning("Sync pair '{0}': {1} planned action(s) in folders that could not be read were left out", pair?.Name ?? string.Empty, dropped.Count);
            else
                Internals.Log?.Info("Sync pair '{0}': {1} planned action(s) on paths that an attribute filter excludes on one side were left out", pair?.Name ?? string.Empty, dropped.Count);
            return dropped;
        }

        /// <summary>
        /// Reports a pair side whose scan hit unreadable folders: one issue per folder, and the pair is marked as not fully visible -
        /// an unreadable destination also as hard unavailable.
        /// </summary>
        void ReportUnreadableFolders(SyncPair pair, string root, IReadOnlyCollection<string> unreadable, bool sourceSide)
        {
            if (pair == null || unreadable.Count == 0) return;

            // Any unreadable folder marks the whole pair as not fully visible. Only the
            // destination side also marks it as hard unavailable.
            _sideUnavailablePairs.Add(pair.ID);
            if (!sourceSide) _hardSideUnavailablePairs.Add(pair.ID);

            foreach (string rel in unreadable)
            {
                // An empty relative path stands for the root itself.
                string full = rel.Length == 0 ? root : Path.Combine(root, rel);
                string message = string.Format(
                    System.Globalization.CultureInfo.InvariantCulture,
                    "'{0}': the {1} folder '{2}' could not be read. Nothing in it was copied, changed or deleted in this run; check the access rights (or the drive/share) and run again.",
                    pair.Name, sourceSide ? "source" : "destination", full);
                Issues.Add(new RunIssue
                {
                    PairName = pair.Name,
                    RelativePath = full,
                    FullPath = full,
                    Reason = sourceSide ? RunIssueReason.SourceUnavailable : RunIssueReason.SideUnavailable,
                    Message = message,
                });
            }
        }

        /// <remarks>
        /// Globally excluded targets are those that will NEVER participate in a backup - they are not simply FILTERED for a run
        /// but hidden from the scan entirely; the recursive scan prunes the subtree.
        /// </remarks>
        static bool IsGloballyExcluded(string fullPath, bool suppressCloudExclusion, bool suppressDefaults = false)
        {
            try
            {
                // Matching runs on the path without the long-path prefix, so the rules see
                // ordinary paths.
                string plainPath = FileOps.RemoveMaxPathPrefix(fullPath) ?? fullPath;
                // The default exclusions come first, unless the caller waives them.
                if (!suppressDefaults && DefaultExclusionRuleset.IsMatch(plainPath)) return true;

                if (AppConfig.Settings.ExcludedFileObjects != null && AppConfig.Settings.ExcludedFileObjects.Exists(plainPath)) return true;

                if (!suppressCloudExclusion)
                {
                    CloudFolderCollection cloud = AppConfig.Settings.CloudFolders;
                    if (cloud?.ExcludedFileObjects != null && cloud.ExcludedFileObjects.Exists(plainPath)) return true;
                }
            }
            catch { }
            return false;
        }

        static bool IsUnderOrEqual(string path, string root)
        {
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(root)) return false;
            try
            {
                string p = Path.GetFullPath(path).TrimEnd('\\', '/');
                string r = Path.GetFullPath(root).TrimEnd('\\', '/');
                // A separator is appended before the prefix test, so "C:\Data2" does not count as
                // under "C:\Data".
                return p.Equals(r, StringComparison.OrdinalIgnoreCase) || p.StartsWith(r + "\\", StringComparison.OrdinalIgnoreCase);
            }
            catch { return false; }
        }

        /// <summary>
        /// Decides whether a file takes part in a run: it passes, is filtered out, or is excluded by an attribute or a size filter.
        /// </summary>
        static FilterVerdict CheckFilters(FileInfo file, SyncPair pair, HashSet<string> allowedExtensions, bool encryptedSide = false, string onlyFile = null, long? length = null)
        {
            // On an encrypted side the filters run against the plain name, without the vault suffix.
            string name = encryptedSide ? VaultFormat.StripSuffix(file.Name) : file.Name;

            // When a single file is named, only that file passes.
            if (!string.IsNullOrEmpty(onlyFile) && !string.Equals(name, onlyFile, StringComparison.OrdinalIgnoreCase))
                return FilterVerdict.Filtered;

            // Filter expressions are SIMPLE FILE-SYSTEM expressions (wildcards '*' and '?'), matched case-insensitively -
            // a substring match would make '*.tmp' hit 'attemptable.txt'

            if (pair.ExcludeFilters != null && pair.ExcludeFilters.Count > 0)
                foreach (string filter in pair.ExcludeFilters)
                    if (!string.IsNullOrEmpty(filter) && FileSystemName.MatchesSimpleExpression(filter.AsSpan(), name.AsSpan(), ignoreCase: true))
                        return FilterVerdict.Filtered;

            if (pair.IncludeFilters != null && pair.IncludeFilters.Count > 0)
            {
                bool include = false;
                foreach (string filter in pair.IncludeFilters)
                    if (!string.IsNullOrEmpty(filter) && FileSystemName.MatchesSimpleExpression(filter.AsSpan(), name.AsSpan(), ignoreCase: true)) { include = true; break; }
                if (!include) return FilterVerdict.Filtered;
            }

            if (allowedExtensions != null)
            {
                // Example: "Report.pdf" gives "PDF". A name without an extension gives "", which
                // passes only if a group lists an empty extension.
                string ext = Path.GetExtension(name).TrimStart('.').ToUpperInvariant();
                if (!allowedExtensions.Contains(ext)) return FilterVerdict.Filtered;
            }

            // Attributes are tested after the name filters, so a file that fails both comes back
            // as Filtered and is not remembered as excluded.
            var attr = file.Attributes;

            if ((pair.SkipReadOnly && (attr & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) ||
                (pair.SkipHidden && (attr & FileAttributes.Hidden) == FileAttributes.Hidden) ||
                (pair.SkipSystem && (attr & FileAttributes.System) == FileAttributes.System))
                return FilterVerdict.ExcludedByAttribute;

            // The size filters apply only when a length is given.
            if (length.HasValue
                && ((pair.MinFileSize > 0 && length.Value < pair.MinFileSize) ||
                    (pair.MaxFileSize > 0 && length.Value > pair.MaxFileSize)))
            {
                return FilterVerdict.ExcludedBySize;
            }

            return FilterVerdict.Passes;
        }

        /// <summary>The byte count of a file's CONTENT - of its PLAIN form on an encrypted side (the vault's file objects grow past the plaintext they carry).</summary>
        long ContentLength(FileInfo file, bool encryptedSide)
        {
            long length = file.Length;
            // The plain length is used only when the name has the vault suffix and it can be
            // derived. Otherwise the raw file length is returned.
            if (encryptedSide && _vault != null
                && VaultFormat.HasSuffix(file.Name)
                && VaultFormat.TryPlainLength(length, _vault.ChunkSize, out long plainLength))
            {
                return plainLength;
            }
            return length;
        }

        static HashSet<string> BuildAllowedExtensions(SyncPair pair)
        {
            // Null means no extension filter at all. A non-empty set of groups that hold no
            // extensions yields an empty set, and that filters out every file.
            if (pair.FileGroupIDs == null || pair.FileGroupIDs.Count == 0) return null;
            var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (Guid id in pair.FileGroupIDs)
            {
                // A group ID with no matching group adds nothing.
                var group = AppConfig.Settings.FileGroupObjects.Find(p => p.ID == id);
                if (group?.FileExtensions != null)
                    foreach (string ext in group.FileExtensions)
                        set.Add(ext.TrimStart('.').ToUpperInvariant());
            }
            return set;
        }

        /// <summary>
        /// Returns the file's content checksum, or <see langword="null"/> when the file cannot be read.
        /// </summary>
        static string TryComputeHash(string fullPath)
        {
            try
            {
                return CheckSum.GetChecksum(fullPath);
            }
            catch
            {
                // Any read failure yields a null hash instead of stopping the scan.
                return null;
            }
        }

        static string NormKey(string rel)
        {
            if (string.IsNullOrEmpty(rel)) return "";
            // Example: "/Docs/a.txt" becomes "DOCS\A.TXT". The key ignores case and leading
            // separators, and null or empty gives "".
            return rel.Replace('/', '\\').TrimStart('\\').ToUpperInvariant();
        }

        SyncPlan BuildPlan(SyncPair pair, string left, string right, FolderSnapshot leftSnap, FolderSnapshot rightSnap, ReplicaChanges leftCh, ReplicaChanges rightCh)
        {
            var plan = new SyncPlan();
            SyncPair.SyncModeEnum mode = pair.SyncMode;

            // Moves on the left are planned as moves except in Mirror and Merge mode; moves on the right only in Synchronize mode.
            bool changesFlowToRight = mode is not SyncPair.SyncModeEnum.Backup and not SyncPair.SyncModeEnum.Merge;
            bool changesFlowToLeft = mode == SyncPair.SyncModeEnum.Synchronize;

            var consumedMoveKeys = new HashSet<string>(StringComparer.Ordinal);
            var leftStates = new Dictionary<string, SideState>(StringComparer.Ordinal);
            var rightStates = new Dictionary<string, SideState>(StringComparer.Ordinal);
            var relByKey = new Dictionary<string, string>(StringComparer.Ordinal);   // normalised rel -> original casing

            // The left is indexed first. For a key changed on both sides, the right's casing
            // replaces the left's in relByKey.
            IndexSide(leftCh, changesFlowToRight, leftStates, relByKey, plan, pair, SyncSide.LeftToRight, right, left, consumedMoveKeys);
            IndexSide(rightCh, changesFlowToLeft, rightStates, relByKey, plan, pair, SyncSide.RightToLeft, left, right, consumedMoveKeys);

            var keys = new HashSet<string>(leftStates.Keys, StringComparer.Ordinal);
            keys.UnionWith(rightStates.Keys);
            // This runs after the union, so files already named by a change or a move are not
            // added again.
            AddMissingInDestination(pair, right, leftSnap, rightSnap, keys, relByKey, consumedMoveKeys);

            foreach (string key in keys)
            {
                // Both ends of a planned move are handled by that move alone.
                if (consumedMoveKeys.Contains(key)) continue;

                string rel = relByKey.TryGetValue(key, out string original) ? original : key;
                // A key with no change on a side counts as Unchanged if the snapshot holds it,
                // else as Missing.
                SideState ls = leftStates.TryGetValue(key, out var l) ? l : (leftSnap.Contains(rel) ? SideState.Unchanged : SideState.Absent);
                SideState rs = rightStates.TryGetValue(key, out var r) ? r : (rightSnap.Contains(rel) ? SideState.Unchanged : SideState.Absent);
                DecideFile(plan, pair, left, right, rel, leftSnap, rightSnap, ls, rs);
            }

            // This runs after every decision, so only files that no copy-type action touches are
            // counted.
            NoteAlreadyInPlace(leftSnap, plan);
            return plan;
        }

        /// <summary>
        /// Whether the sync mode only ever copies from its left side.
        /// </summary>
        static bool LeftIsSourceOnly(SyncPair.SyncModeEnum mode)
            => mode is SyncPair.SyncModeEnum.Backup or SyncPair.SyncModeEnum.Contribute or SyncPair.SyncModeEnum.Echo;

        /// <summary>
        /// In a mode that only copies from the left: adds the left's files that carry no change and are missing in the destination, so they are copied again.
        /// </summary>
        void AddMissingInDestination(SyncPair pair, string right, FolderSnapshot leftSnap, FolderSnapshot rightSnap,
            HashSet<string> keys, Dictionary<string, string> relByKey, HashSet<string> consumed)
        {
            if (!LeftIsSourceOnly(pair.SyncMode))
                return;

            int count = 0;
            string firstRel = null;
            foreach (TrackedFile item in leftSnap.Files)
            {
                if (item == null || item.IsFolder || string.IsNullOrEmpty(item.RelativePath)) continue;
                string key = NormKey(item.RelativePath);
                if (keys.Contains(key) || consumed.Contains(key)) continue;   // already accounted for by a change or a move
                // Only files with no change, no move and no entry in the right snapshot reach the
                // existence check.
                if (rightSnap.Contains(item.RelativePath)) continue;   // the right's walk found it - nothing is owed

                // the destination holds it after all
                try { if (TargetFileExists(Path.Combine(right, item.RelativePath))) continue; }
                catch (Exception ex) { Internals.Log?.Debug("Checking whether '{0}' is in the destination failed: {1}", item.RelativePath, ex.Message); }

                // The original casing is recorded so the planned copy uses the left's name.
                keys.Add(key);
                relByKey[key] = item.RelativePath;
                count++;
                firstRel ??= item.RelativePath;
            }
            if (count > 0)
                Internals.Log?.Warning("Sync pair '{0}': {1} file(s) were recorded as backed up but are missing in '{2}' (for example '{3}'); they are copied again", pair.Name, count, right, firstRel);
        }

        /// <summary>
        /// Counts the left-side files that no copy, overwrite, version copy or conflict action touches as already existing in the file stats.
        /// </summary>
        void NoteAlreadyInPlace(FolderSnapshot leftSnap, SyncPlan plan)
        {
            if (leftSnap == null || plan == null) return;

            var acts = new HashSet<string>(StringComparer.Ordinal);
            foreach (SyncAction a in plan.Actions)
                if (a.Op == SyncOp.Copy || a.Op == SyncOp.Overwrite || a.Op == SyncOp.VersionCopy || a.Op == SyncOp.Conflict)
                    acts.Add(NormKey(a.RelativePath ?? string.Empty));

            // The counts add to a shared tally, so they accumulate across pairs and runs that use
            // it.
            var tally = ProgressStatusAllFolders.Files[CopyResult.FileAlreadyExists];
            foreach (TrackedFile f in leftSnap.Files)
            {
                if (f == null) continue;
                if (acts.Contains(NormKey(f.RelativePath ?? string.Empty))) continue;
                tally.Count++;
                tally.Length += f.Length;
            }
        }

        void IndexSide(ReplicaChanges changes, bool propagateMoves, Dictionary<string, SideState> stateMap, Dictionary<string, string> relByKey, SyncPlan plan,
            SyncPair pair, SyncSide moveDir, string mirrorRoot, string originRoot, HashSet<string> consumed)
        {
            foreach (ChangeEntry e in changes.Items)
            {
                if (e.Kind == ChangeKind.Moved)
                {
                    // Where this side's moves propagate, the move is planned as a move.
                    if (propagateMoves)
                    {
                        // The move is replayed on the other side, the mirror root, from the change
                        // seen on this side.
                        plan.Actions.Add(MakeMove(moveDir, e.MoveFromRelativePath, e.RelativePath, mirrorRoot, originRoot, e.Length, pair));
                        // Both keys are consumed so neither end also gets a create or delete
                        // decision.
                        consumed.Add(NormKey(e.RelativePath));
                        consumed.Add(NormKey(e.MoveFromRelativePath));
                    }
                    else
                    {
                        // Surface as delete+create.
                        string fromKey = NormKey(e.MoveFromRelativePath);
                        string toKey = NormKey(e.RelativePath);
                        // The old path reads as deleted and the new path as created on this side.
                        stateMap[fromKey] = SideState.Deleted;
                        relByKey[fromKey] = e.MoveFromRelativePath;
                        stateMap[toKey] = SideState.Created;
                        relByKey[toKey] = e.RelativePath;
                    }
                    continue;
                }

                string key = NormKey(e.RelativePath);
                // Kinds not listed here count as Unchanged.
                stateMap[key] = e.Kind switch
                {
                    ChangeKind.Created => SideState.Created,
                    ChangeKind.Modified => SideState.Modified,
                    ChangeKind.Deleted => SideState.Deleted,
                    _ => SideState.Unchanged,
                };
                relByKey[key] = e.RelativePath;
            }
        }
    }
}
