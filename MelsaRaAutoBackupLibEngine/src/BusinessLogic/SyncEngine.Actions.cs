using log4net;
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Collections.Frozen;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Security.AccessControl;
using System.Security.Principal;
using MelsaRa.Shared.Lib.Base;
using MelsaRa.Shared.Lib.Base.FileEx;
using System.Security;
using System.Security.Cryptography;
using System.Xml.Linq;
using Microsoft.Win32;
using Konscious.Security.Cryptography;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto;
using MelsaRa.AutoBackup.LibEngine.Sync;
using MelsaRa.Shared.Lib.Base.Logging;
using MelsaRa.Shared.Lib.Base.Storage;
using MelsaRa.Sync.ChangeTracking;
using MelsaRa.AutoBackup.LibEngine;
// ReSharper disable InconsistentNaming
// ReSharper disable CheckNamespace


namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic
{
public partial class SyncEngine:Engine
{
    /// <summary>
    /// Chooses how an out-of-space failure is reported. DestinationFull is returned only when the
    /// target is on a different volume from the source and its freshly read free space is below
    /// what the action needs. Every other case, including an empty target path, an unknown volume
    /// or unknown free space, falls back to NoSpaceToDownload.
    /// </summary>
    private RunIssueReason OutOfSpaceReason(SyncAction action)
    {
        if (string.IsNullOrEmpty(action.TargetFullPath))
            return RunIssueReason.NoSpaceToDownload;

        var source = VolumeSpaceMonitor.VolumeKeyOf(action.SourceFullPath);
        var target = VolumeSpaceMonitor.VolumeKeyOf(action.TargetFullPath);
        if (target.Length == 0)
            return RunIssueReason.NoSpaceToDownload;
        // When source and target share a volume, the destination is not singled out as the full
        // side.
        if (string.Equals(source, target, StringComparison.OrdinalIgnoreCase))
            return RunIssueReason.NoSpaceToDownload;

        // The cached reading is dropped first, so the comparison uses the free space as it is
        // right after the failed write.
        _space.Invalidate(action.TargetFullPath);
        var free = _space.Get(action.TargetFullPath);
        if (!free.IsKnown)
            return RunIssueReason.NoSpaceToDownload;

        // The need is never below DestinationFullFloorBytes. A 10-byte action is still compared
        // against the floor, while an action larger than the floor is compared against its own
        // size.
        var need = action.Bytes > DestinationFullFloorBytes ? action.Bytes : DestinationFullFloorBytes;
        return free.FreeBytes < need
            ? RunIssueReason.DestinationFull
            : RunIssueReason.NoSpaceToDownload;
    }
    /// <summary>
    /// Deletes a half-written target after a copy-type action (Copy, Overwrite, VersionCopy,
    /// Conflict) has failed. Other ops return at once.
    /// </summary>
    private void DiscardPartialTarget(SyncAction action, Exception failure)
    {
        if (action.Op is not (SyncOp.Copy or SyncOp.Overwrite or SyncOp.VersionCopy or SyncOp.Conflict))
            return;
        // If PutPreviousBack already restored the previous version for this same action, the file
        // at the target is that version and must stay. The marker is cleared so that it applies
        // only once.
        if (ReferenceEquals(_previousPutBackFor, action))
        {
            _previousPutBackFor = null;
            return;
        }

        // A target-exists failure means the file there was not written by this action, so it is
        // left alone.
        if (FileFailure.IsTargetExisting(failure))
            return;
        if (string.IsNullOrEmpty(action.TargetFullPath))
            return;
        // Archive and remote targets are not cleaned here. Only a local on-disk file is checked
        // and deleted.
        if (TargetIsObfuscated)
            return;
        if (TargetIsRemote)
            return;

        // Errors during cleanup, including from OnDisk, are logged as warnings and swallowed, so
        // this method does not throw.
        try
        {
            var target = OnDisk(action.TargetFullPath);
            if (FileOps.Exists(target) && !FileOps.Delete(target))
                Internals.Log?.Warning("The half-written file '{0}' could not be removed", target);
        }
        catch (Exception ex)
        {
            Internals.Log?.Warning("Cleaning up after the failed copy of '{0}' did not work: {1}",
                                   action.TargetFullPath, ex.Message);
        }
    }
    /// <summary>
    /// Records the normalized relative paths of an action that did not complete: in
    /// _unfinishedRight for RightToLeft actions and in _unfinishedLeft for all others. Null actions
    /// and empty keys are ignored.
    /// </summary>
    private void NoteUnfinished(SyncAction action)
    {
        if (action == null) return;
        var set = action.Direction == SyncSide.RightToLeft ? _unfinishedRight : _unfinishedLeft;
        var key = NormKey(action.RelativePath);
        if (key.Length > 0) set.Add(key);
        // A move touches two paths, so its origin is recorded as well.
        if (action.Op == SyncOp.Move)
        {
            var from = NormKey(action.FromRelativePath);
            if (from.Length > 0) set.Add(from);
        }
    }
    /// <summary>
    /// Builds the snapshot to commit for a replica when some planned work did not happen. Scanned
    /// files outside the unfinished set are kept as scanned. Each unfinished path instead takes the
    /// entry it had in the committed state, so that change is not recorded as done.
    /// </summary>
    private static FolderSnapshot HoldBackUnfinished(ChangeTracker tracker, string replicaId, string root,
                                                     FolderSnapshot scanned, HashSet<string> unfinished)
    {
        // With nothing unfinished, the scanned snapshot is returned as it is and the tracker is
        // not consulted.
        if (unfinished.Count == 0)
            return scanned;

        var committed = tracker.TryGetCommittedState(replicaId, root);
        var merged = new List<TrackedFile>();
        foreach (var f in scanned.Files)
        {
            // Keys are compared in normalized form, the same form NoteUnfinished stored them in.
            if (!unfinished.Contains(NormKey(f.RelativePath)))
                merged.Add(f);
        }
        // An unfinished path with no committed entry, or any unfinished path when there is no
        // committed state at all, is left out of the result. Example: scanned a, b, c with b
        // unfinished and b committed gives a, c and the committed b.
        if (committed != null)
        {
            foreach (var path in unfinished)
            {
                if (committed.TryGet(path, out var old) && old != null)
                    merged.Add(old);
            }
        }
        Internals.Log?.Info(
            "Replica '{0}' of '{1}': {2} path(s) keep their previously recorded state, because their planned work did not happen in this run",
            replicaId, root, unfinished.Count);
        return new FolderSnapshot(root, merged);
    }
    /// <summary>
    /// Performs one action and then raises the run counters. Exceptions from the helpers propagate,
    /// so the counters only move after the work succeeded.
    /// </summary>
    private void ExecuteAction(SyncAction action)
    {
        // Runs before the dispatch, whatever the op.
        EnsureKeepBothCopyInPlace(action);

        switch (action.Op)
        {
            case SyncOp.Copy:
                CopyFile(action.SourceFullPath, action.TargetFullPath, overwriteExisting: false);
                _filesCopied++;
                _bytesProcessed += action.Bytes;
                break;

            case SyncOp.Overwrite:
            case SyncOp.Conflict:
                OverwriteKeepingPrevious(action);
                _filesCopied++;
                _bytesProcessed += action.Bytes;
                break;

            case SyncOp.VersionCopy:
                // In the archive, a version copy writes a new blob and supersedes the current
                // entry at _runStamp; nothing is renamed.
                if (TargetIsObfuscated && IsUnderVaultRoot(action.TargetFullPath))
                {
                    CopyFileObfuscated(action.SourceFullPath, action.TargetFullPath, _runStamp);
                }
                else
                {
                    // Elsewhere the existing target is first renamed aside. A null result means
                    // nothing was there, so a plain non-overwriting copy follows; otherwise the
                    // write can restore the renamed file if it fails.
                    var held = ArchiveByRename(action.TargetFullPath, _runStamp);
                    if (held == null)
                        CopyFile(action.SourceFullPath, action.TargetFullPath, overwriteExisting: false);
                    else
                        WriteOverHeldPrevious(action, held, overwriteExisting: false);
                }
                _filesCopied++;
                _bytesProcessed += action.Bytes;
                break;

            // Moves count as files moved and add no bytes to _bytesProcessed.
            case SyncOp.Move:
                MoveFile(action);
                _filesMoved++;
                break;

            // Both file and folder deletions raise the same _filesDeleted counter.
            case SyncOp.Delete:
            case SyncOp.DeleteFolder:
                Dispose(action.TargetFullPath, action.Disposal);
                _filesDeleted++;
                break;
        }

        // A cloud-only source file has just been read in full to be copied.
        if (action.SourceIsOnlineOnly && SyncPlan.IsCopy(action))
        {
            _cloudFilesDownloaded++;
            _cloudBytesDownloaded += action.Bytes;
            ProgressStatusAllFolders.CloudFilesDownloaded = _cloudFilesDownloaded;
            ProgressStatusAllFolders.CloudBytesDownloaded = _cloudBytesDownloaded;
        }

        // A source listed in _onlineOnly that was just read for a copy-type action is asked to
        // become online-only again. If that succeeds, its bytes are noted as awaiting release and
        // the cached free space of its volume is dropped, so the next reading is fresh.
        if (_onlineOnly.Count > 0 && action.SourceFullPath != null && _onlineOnly.Contains(action.SourceFullPath))
        {
            if (action.Op == SyncOp.Copy || action.Op == SyncOp.Overwrite ||
                action.Op == SyncOp.VersionCopy || action.Op == SyncOp.Conflict)
            {
                if (CloudFiles.TryDehydrate(action.SourceFullPath))
                {
                    NoteAwaitingRelease(action.SourceFullPath, action.Bytes);
                    _space.Invalidate(action.SourceFullPath);
                }
            }
        }
    }
    /// <summary>
    /// Replaces the target while holding its current version aside. In the archive no rename
    /// happens, so archived is null, and the target goes through Dispose before a direct overwrite;
    /// the same happens when no file existed. Otherwise the new file is written in place of the
    /// held one, and only after that succeeds is the held copy disposed according to
    /// action.Disposal.
    /// </summary>
    private void OverwriteKeepingPrevious(SyncAction action)
    {
        var target = action.TargetFullPath;
        var archived = TargetIsObfuscated && IsUnderVaultRoot(target)
                       ? null
                       : ArchiveByRename(target, _runStamp);
        if (archived == null)
        {
            Dispose(target, action.Disposal);
            CopyFile(action.SourceFullPath, target, overwriteExisting: true);
            return;
        }

        WriteOverHeldPrevious(action, archived, overwriteExisting: true);
        DisposeHeldPrevious(target, archived, action.Disposal);
    }
    /// <summary>
    /// If the copy fails, tries to move the held file back into place. When that works, marks this
    /// action so DiscardPartialTarget keeps the restored file. The original exception is rethrown
    /// in every case.
    /// </summary>
    private void WriteOverHeldPrevious(SyncAction action, string held, bool overwriteExisting)
    {
        try
        {
            CopyFile(action.SourceFullPath, action.TargetFullPath, overwriteExisting);
        }
        catch (Exception ex)
        {
            if (PutPreviousBack(action.TargetFullPath, held, ex))
                _previousPutBackFor = action;
            throw;
        }
    }
    /// <summary>
    /// Returns true only when the held file was moved back to the target path. Remote targets use
    /// the target store and local ones use FileOps, with the same steps: the held file must exist,
    /// anything now at the target is removed, then the held file is moved back. Any exception is
    /// logged and returns false.
    /// </summary>
    private bool PutPreviousBack(string targetPath, string held, Exception failure)
    {
        try
        {
            var at = OnDisk(targetPath);
            if (TargetIsRemote && IsUnderTargetStore(at))
            {
                var to = TargetRelative(at);
                if (!_targetStore.FileExists(held))
                    return false;
                if (_targetStore.FileExists(to))
                {
                    // A target-exists failure means the file now at the target is not this
                    // action's output, so it is kept and the held copy stays under its
                    // time-stamped name.
                    if (FileFailure.IsTargetExisting(failure))
                        return false;
                    _targetStore.DeleteFile(to);
                }
                _targetStore.Move(held, to);
            }
            else
            {
                if (!FileOps.Exists(held))
                    return false;

                if (FileOps.Exists(at)) 
                {
                    if (FileFailure.IsTargetExisting(failure))
                        return false;
                    // If the partial file cannot be deleted, the move is not attempted and the
                    // held copy stays under its time-stamped name.
                    if (!FileOps.Delete(at))
                    {
                        Internals.Log?.Warning("The half-written file '{0}' could not be removed; the previous version stays as '{1}'", at, held);
                        return false;
                    }
                }
                FileOps.Move(held, at);
            }
            Internals.Log?.Info("The previous version of '{0}' was put back after the new one could not be written", targetPath);
            return true;
        }
        catch (Exception ex)
        {
            Internals.Log?.Warning("The previous version of '{0}' could not be put back from '{1}': {2}", targetPath, held, ex.Message);
            return false;
        }
    }
    /// <summary>
    /// After a successful overwrite, applies the deletion disposal to the renamed previous version.
    /// On a remote target only PermanentDelete removes it; other disposals keep it under its
    /// time-stamped name. Errors are logged and not thrown, so the completed overwrite is not
    /// turned into a failure.
    /// </summary>
    private void DisposeHeldPrevious(string targetPath, string held, SyncPair.DeletionDisposalEnum disposal)
    {
        try
        {
            if (TargetIsRemote && IsUnderTargetStore(OnDisk(targetPath)))
            {
                if (disposal == SyncPair.DeletionDisposalEnum.PermanentDelete)
                    _targetStore.DeleteFile(held);
                return;
            }

            switch (disposal)
            {
                case SyncPair.DeletionDisposalEnum.PermanentDelete:
                    if (!FileOps.Delete(held))
                        Internals.Log?.Warning("The replaced version '{0}' could not be deleted; it stays in the destination under its time-stamped name", held);
                    break;

                case SyncPair.DeletionDisposalEnum.RecycleBin:
                {
                    // When recycling fails, the held file stays under its time-stamped name, and
                    // the failure is noted against the target path.
                    if (!RecycleBin.TryRecycle(held, out var error))
                        NoteRecycleFallback(OnDisk(targetPath), error);
                    break;
                }

                // For VersionedArchive the time-stamped file is the kept version, so it is left in
                // place.
                case SyncPair.DeletionDisposalEnum.VersionedArchive:
                    break;
            }
        }
        catch (Exception ex)
        {
            Internals.Log?.Warning("The replaced version '{0}' could not be disposed of: {1}", held, ex.Message);
        }
    }
    /// <summary>
    /// Routes a copy by target kind in a fixed order: archive, encrypted vault, remote store, then
    /// local file. overwriteExisting only affects the local path; the remote write always passes
    /// true.
    /// </summary>
    private void CopyFile(string source, string target, bool overwriteExisting)
    {
        if (TargetIsObfuscated && IsUnderVaultRoot(target))
        {
            CopyFileObfuscated(source, target);
            return;
        }

        if (TargetIsEncrypted && IsUnderVaultRoot(target))
        {
            CopyFileEncrypted(source, OnDisk(target));
            return;
        }

        if (TargetIsRemote)
        {
            _targetStore.WriteFile(source, TargetRelative(target), true, RemoteProgress(source));
            return;
        }

        // The parent folder is created first for local copies.
        var directory = FileOps.GetDirectoryName(target);
        if (!string.IsNullOrEmpty(directory) && !FileOps.DirectoryExists(directory))
            FileOps.CreateDirectory(directory);

        if (overwriteExisting)
            FileOps.Copy(source, target, true, ReportBackupFileProgessCallback, null);
        else
        {
            // Without overwrite, a target that already matches the source is taken as copied.
            // Otherwise NoOverwriteCopier is told whether a target file exists.
            if (TargetHoldsSameFile(source, target, out var targetExists))
            {
                Internals.Log?.Debug("'{0}' is already in the destination, unchanged - taking it as copied", target);
                return;
            }
            NoOverwrite.Copy(source, target, targetExists);
        }
    }
    /// <summary>
    /// Created on first use and then reused. Its delegate forwards to FileOps.Copy with progress
    /// reporting.
    /// </summary>
    private NoOverwriteCopier NoOverwrite =>
        _noOverwrite ??= new NoOverwriteCopier(
            (source, target, overwrite) => FileOps.Copy(source, target, overwrite, ReportBackupFileProgessCallback, null));
    /// <summary>
    /// A match needs equal lengths and last-write times within 2 seconds: 1.5 s apart matches, 2.5
    /// s does not. targetExists becomes true once the target is found, and any exception returns
    /// false.
    /// </summary>
    private static bool TargetHoldsSameFile(string source, string target, out bool targetExists)
    {
        targetExists = false;
        try
        {
            var copied = new FileInfo(target);
            if (!copied.Exists)
                return false;
            targetExists = true;
            var original = new FileInfo(source);
            if (!original.Exists || original.Length != copied.Length)
                return false;
            return Math.Abs((original.LastWriteTimeUtc - copied.LastWriteTimeUtc).TotalSeconds) <= 2;
        }
        catch
        {
            return false;
        }
    }
    /// <summary>
    /// Computes the content MAC from the current pair. For a remote target the file is encrypted to
    /// a temporary file and uploaded, and the temporary file is deleted in finally whether or not
    /// the upload worked. Locally it is encrypted straight to the on-disk path after its folder is
    /// created.
    /// </summary>
    private void CopyFileEncrypted(string source, string onDiskTarget)
    {
        var mac = ContentMacFor(source, _currentPair);
        if (TargetIsRemote)
        {
            var staged = EncryptedFile.EncryptToTempFile(source, _vault, mac, ReportBackupFileProgessCallback, null);
            try
            {
                _targetStore.WriteFile(staged, TargetRelative(onDiskTarget), overwrite: true, onProgress: RemoteProgress(staged));
            }
            finally
            {
                EncryptedFile.TryDelete(staged);
            }
            return;
        }

        var directory = FileOps.GetDirectoryName(onDiskTarget);
        if (!string.IsNullOrEmpty(directory) && !FileOps.DirectoryExists(directory))
            FileOps.CreateDirectory(directory);

        EncryptedFile.Encrypt(source, onDiskTarget, _vault, mac, ReportBackupFileProgessCallback, null, null, true);
    }
    /// <summary>
    /// Encrypts the source into a new blob at a fresh blob path, then supersedes the current entry
    /// at supersedeAt if one is given, and records the blob under the logical name. If Encrypt
    /// throws, neither Supersede nor Record runs.
    /// </summary>
    private void CopyFileObfuscated(string source, string logicalTarget, DateTime? supersedeAt = null)
    {
        var archive = _obfuscated;
        var name = archive.LogicalPathOf(logicalTarget);
        var mac = ContentMacFor(source, _currentPair);

        var blob = ObfuscatedArchive.NewBlobPath();
        var onDiskTarget = archive.FullPathOfBlob(blob);
        var directory = FileOps.GetDirectoryName(onDiskTarget);
        if (!string.IsNullOrEmpty(directory) && !FileOps.DirectoryExists(directory))
            FileOps.CreateDirectory(directory);

        // Length and write time are read before encrypting, so the recorded values describe the
        // file as the copy began.
        var source_length = new FileInfo(source).Length;
        var sourceStamp = File.GetLastWriteTimeUtc(source);
        EncryptedFile.Encrypt(source, onDiskTarget, _vault, mac, ReportBackupFileProgessCallback, null, name, false);
        if (supersedeAt.HasValue)
            archive.Supersede(name, supersedeAt.Value);
        archive.Record(name, blob, source_length, sourceStamp, mac);
    }
    /// <summary>
    /// Checks existence on whichever target kind holds the path. The archive is asked by logical
    /// name, and other targets by on-disk name. An empty path returns false.
    /// </summary>
    private bool TargetFileExists(string fullTargetPath)
    {
        if (string.IsNullOrEmpty(fullTargetPath))
            return false;
        if (TargetIsObfuscated && IsUnderVaultRoot(fullTargetPath))
            return _obfuscated.Exists(_obfuscated.LogicalPathOf(fullTargetPath));
        var onDiskTarget = OnDisk(fullTargetPath);
        return !TargetIsRemote ? FileOps.Exists(onDiskTarget) : _targetStore.FileExists(TargetRelative(onDiskTarget));
    }
    /// <summary>
    /// Moves a file within the destination. FallbackSourceFullPath is used as a second source when
    /// the file to move is gone. If neither the file to move nor the fallback exists, nothing is
    /// done and no error is raised.
    /// </summary>
    private void MoveFile(SyncAction action)
    {
        if (TargetIsObfuscated && IsUnderVaultRoot(action.TargetFullPath))
        {
            if (MoveObfuscated(action))
                return;
            if (!string.IsNullOrEmpty(action.FallbackSourceFullPath) && FileOps.Exists(action.FallbackSourceFullPath))
                CopyFileObfuscated(action.FallbackSourceFullPath, action.TargetFullPath);
            return;
        }

        var source = OnDisk(action.SourceFullPath);
        var target = OnDisk(action.TargetFullPath);

        if (TargetIsRemote)
        {
            // The action's source is looked up in the target store, since the move happens inside
            // it.
            if (TargetFileExists(action.SourceFullPath))
            {
                _targetStore.Move(TargetRelative(source), TargetRelative(target));
                return;
            }

            if (!string.IsNullOrEmpty(action.FallbackSourceFullPath) &&
                FileOps.Exists(action.FallbackSourceFullPath))
            {
                if (TargetIsEncrypted)
                {
                    CopyFileEncrypted(action.FallbackSourceFullPath, target);
                    return;
                }

                _targetStore.WriteFile(action.FallbackSourceFullPath, TargetRelative(target), overwrite: true, onProgress: RemoteProgress(action.FallbackSourceFullPath));
            }
            return;
        }

        var directory = FileOps.GetDirectoryName(target);
        if (!string.IsNullOrEmpty(directory) && !FileOps.DirectoryExists(directory))
            FileOps.CreateDirectory(directory);

        if (FileOps.Exists(source))
        {
            // A file already at the target is disposed first, using the action's disposal, so the
            // move does not collide with it.
            if (FileOps.Exists(target))
                Dispose(action.TargetFullPath, action.Disposal);

            FileOps.Move(source, target);
            return;
        }

        if (!string.IsNullOrEmpty(action.FallbackSourceFullPath) &&
            FileOps.Exists(action.FallbackSourceFullPath))
        {
            if (TargetIsEncrypted)
            {
                CopyFileEncrypted(action.FallbackSourceFullPath, target);
                return;
            }

            // The fallback copy overwrites whatever is at the target.
            FileOps.Copy(action.FallbackSourceFullPath, target, true, ReportBackupFileProgessCallback, null);
        }
    }
    /// <summary>
    /// Returns the result of RenameCurrent. A false result makes MoveFile try the fallback source.
    /// </summary>
    private bool MoveObfuscated(SyncAction action)
    {
        var archive = _obfuscated;
        var from = archive.LogicalPathOf(action.SourceFullPath);
        var to = archive.LogicalPathOf(action.TargetFullPath);

        return archive.RenameCurrent(from, to);
    }
    /// <summary>
    /// Removes or retires a path according to the disposal. In the archive, PermanentDelete removes
    /// the current entry and any other disposal supersedes it at _runStamp. Empty paths, and local
    /// paths that are neither a file nor a folder, are ignored.
    /// </summary>
    private void Dispose(string path, SyncPair.DeletionDisposalEnum disposal)
    {
        if (string.IsNullOrEmpty(path))
            return;

        if (TargetIsObfuscated && IsUnderVaultRoot(path))
        {
            var logical = _obfuscated.LogicalPathOf(path);
            if (disposal == SyncPair.DeletionDisposalEnum.PermanentDelete)
                _obfuscated.RemoveCurrent(logical);
            else
                _obfuscated.Supersede(logical, _runStamp);
            return;
        }

        // Encrypted vault files are addressed by their on-disk name, while existing folders keep
        // their path.
        if (TargetIsEncrypted && IsUnderVaultRoot(path) && !IsExistingDirectory(path))
            path = OnDisk(path);

        if (TargetIsRemote)
        {
            DisposeRemote(path, disposal);
            return;
        }

        if (!FileOps.Exists(path) && !FileOps.DirectoryExists(path))
            return;

        switch (disposal)
        {
            case SyncPair.DeletionDisposalEnum.PermanentDelete:
                DeletePermanently(path);
                break;

            case SyncPair.DeletionDisposalEnum.VersionedArchive:
                ArchiveByRename(path, _runStamp);
                break;

            // Any disposal value not listed is handled like RecycleBin.
            case SyncPair.DeletionDisposalEnum.RecycleBin:
            default:
                // If the item cannot be recycled, it is kept where it is,
                // under a time-stamped name.
                if (!RecycleBin.TryRecycle(path, out var error))
                {
                    NoteRecycleFallback(path, error);
                    ArchiveByRename(path, _runStamp);
                }
                break;
        }
    }
    /// <summary>
    /// Throws IOException if the file still exists after both attempts.
    /// </summary>
    private static void DeletePermanently(string path)
    {
        // When a plain delete does not remove the file, it is retried through the
        // long-path form with its attributes cleared.
        if (FileOps.Delete(path) || !FileOps.Exists(path))
            return;

        var longPath = FileOps.PrependMaxPathPrefix(path);
        File.SetAttributes(longPath, FileAttributes.Normal);
        File.Delete(longPath);
        if (FileOps.Exists(path))
            throw new IOException("The file '" + path + "' could not be deleted.");
    }
    /// <summary>
    /// Counts recycle failures for the current pair, keeps the latest error code and the first
    /// failing path as an example, and logs only the first RecycleFallbackLogLimit of them.
    /// </summary>
    private void NoteRecycleFallback(string path, int error)
    {
        _pairRecycleFallbacks++;
        _pairRecycleFallbackError = error;
        if (_pairRecycleFallbackExample.Length == 0)
            _pairRecycleFallbackExample = path;
        if (_pairRecycleFallbacks <= RecycleFallbackLogLimit)
        {
            Internals.Log?.Warning(
                "'{0}' could not be moved to the Recycle Bin ({1}); it stays in the destination under a time-stamped name instead",
                path, DescribeRecycleError(error));
        }
    }
    /// <summary>
    /// Codes without their own text are shown in hexadecimal, so 2 becomes "error 0x2".
    /// </summary>
    public static string DescribeRecycleError(int error) => error switch
    {
        5 => "error 0x05, access denied",
        32 => "error 0x20, sharing violation",
        1223 => "cancelled by the shell",
        -1 => "no Recycle Bin for this path",
        _ => "error 0x" + error.ToString("X", CultureInfo.InvariantCulture)
    };
    /// <summary>
    /// On the remote store, PermanentDelete removes the file; any other disposal renames it to a
    /// time-stamped name.
    /// </summary>
    private void DisposeRemote(string path, SyncPair.DeletionDisposalEnum disposal)
    {
        var relative = TargetRelative(path);
        if (disposal == SyncPair.DeletionDisposalEnum.PermanentDelete)
        {
            _targetStore.DeleteFile(relative);
            return;
        }
        ArchiveByRenameRemote(path);
    }
    /// <summary>
    /// Renames a file to a free time-stamped name and returns the new path. It returns null when
    /// nothing was renamed: always for the archive, which supersedes instead, and for a missing
    /// file. Callers read null as no previous version being held.
    /// </summary>
    private string ArchiveByRename(string path, DateTime runStamp)
    {
        if (TargetIsObfuscated && IsUnderVaultRoot(path))
        {
            _obfuscated.Supersede(_obfuscated.LogicalPathOf(path), runStamp);
            return null;
        }
        path = OnDisk(path);
        if (TargetIsRemote && IsUnderTargetStore(path))
            return ArchiveByRenameRemote(path);

        if (!FileOps.Exists(path))
            return null;

        var timestampedName = GetTimestampedName(path, runStamp);
        FileOps.Move(path, timestampedName);
        return timestampedName;
    }
    /// <summary>
    /// Returns null when the file is not in the store; otherwise returns the store-relative
    /// archived name.
    /// </summary>
    private string ArchiveByRenameRemote(string path)
    {
        var relative = TargetRelative(path);
        if (!_targetStore.FileExists(relative))
            return null;

        var archived = GetTimestampedNameRemote(relative, _runStamp);
        _targetStore.Move(relative, archived);
        return archived;
    }
    /// <summary>
    /// The vault suffix is stripped before the name is built and added back afterwards. Attempts 0
    /// through 9999 (10,000 candidates) are tried, and the first free name is taken. If all are
    /// taken, a name with a bracketed random GUID is returned without checking it.
    /// </summary>
    private string GetTimestampedNameRemote(string relativePath, DateTime runStamp)
    {
        var vaulted = VaultFormat.HasSuffix(relativePath);
        if (vaulted)
            relativePath = VaultFormat.StripSuffix(relativePath);

        var directory = Path.GetDirectoryName(relativePath) ?? string.Empty;
        var fileName = Path.GetFileName(relativePath);
        for (var attempt = 0; attempt <= 9999; attempt++)
        {
            var candidate = Combine(directory, PairArchiveReader.MakeArtifactName(fileName, runStamp, attempt));
            if (vaulted)
                candidate = VaultFormat.AddSuffix(candidate);
            if (!_targetStore.FileExists(candidate))
                return candidate;
        }

        var fallback = Combine(directory, Path.GetFileNameWithoutExtension(fileName)
                                          + "_[" + Guid.NewGuid().ToString("N") + "]" + Path.GetExtension(fileName));
        return vaulted ? VaultFormat.AddSuffix(fallback) : fallback;
    }
    /// <summary>
    /// Joins store-relative parts with a single backslash. For example, "a\" and "b.txt" give
    /// "a\b.txt", and an empty directory returns the name alone.
    /// </summary>
    private static string Combine(string directory, string name)
    {
        if (directory.Length == 0)
            return name;
        return directory.TrimEnd('\\') + "\\" + name;
    }
    /// <summary>
    /// Always false for remote targets. An exception while checking also counts as false.
    /// </summary>
    private bool IsExistingDirectory(string path)
    {
        if (TargetIsRemote)
            return false;
        try
        {
            return FileOps.DirectoryExists(path);
        }
        catch
        {
            return false;
        }
    }
    /// <summary>
    /// Local counterpart of GetTimestampedNameRemote: the same suffix handling, 10,000 attempts and
    /// GUID fallback, checked with FileOps.
    /// </summary>
    private string GetTimestampedName(string path, DateTime runStamp)
    {
        var vaulted = VaultFormat.HasSuffix(path);
        if (vaulted)
            path = VaultFormat.StripSuffix(path);

        var directory = FileOps.GetDirectoryName(path);
        var fileName = Path.GetFileName(path);

        for (var attempt = 0; attempt <= 9999; attempt++)
        {
            var candidate = FileOps.PathCombine(directory, PairArchiveReader.MakeArtifactName(fileName, runStamp, attempt));
            if (vaulted)
                candidate = VaultFormat.AddSuffix(candidate);
            if (!FileOps.Exists(candidate))
                return candidate;
        }

        var fallback = FileOps.PathCombine(directory, Path.GetFileNameWithoutExtension(fileName)
                                               + "_[" + Guid.NewGuid().ToString("N") + "]" + Path.GetExtension(fileName));
        return vaulted ? VaultFormat.AddSuffix(fallback) : fallback;
    }
    /// <summary>
    /// Runs only for local targets on runs that cover subfolders and are not limited to one file.
    /// Echo removes orphan empty folders, Synchronize mirrors empty folders, and other modes do
    /// nothing.
    /// </summary>
    private void CleanupEmptyDirectories(SyncEngine.PreparedRun run)
    {
        var pair = run.Pair;
        if (TargetIsRemote)
            return;
        if (run.OnlyFile != null || !run.IncludeSubfolders)
            return;

        switch (pair.SyncMode)
        {
            case SyncPair.SyncModeEnum.Echo:
                RemoveOrphanEmptyDirs(run.Left, run.Right, pair, null, null);
                break;

            case SyncPair.SyncModeEnum.Synchronize:
                SyncEmptyDirectories(run);
                break;
        }
    }
}
}
