/*
 * Engine is a base class for backup and restore runs: it holds pause and cancel state and keeps
 * the running progress that a subclass's `_RunAsync_Worker` feeds through its Report* methods.
 * Each Report* method mutates `ProgressStatusAllFolders` (and, for file events,
 * `ProgressStatusCurrentFolder`), then calls `ReportProgress`. `ReportProgress` hands a clone to
 * the BackgroundWorker and to `ProgressCallback`. Copy callbacks turn per-file byte positions into
 * cumulative counters, block on the pause event, and answer Cancel once the worker's cancellation
 * is pending. `ProgressStatus` holds those counters and per-result file stats, and freezes
 * `ProgressBytes` when cloned.
 */
using System.Collections.Generic;
using MelsaRa.AutoBackup.LibEngine.DataStructures;
using MelsaRa.AutoBackup.LibEngine.Logic;
using MelsaRa.AutoBackup.LibEngine.Support;
using MelsaRa.AutoBackup.LibEngine.Sync;
using MelsaRa.Shared.Lib.Base;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Threading;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;

public class Engine
{
    /// <summary>
    /// Returned by `ReportIOError`, which yields `None` when no callback is set.
    /// </summary>
    public enum MissingDriveResult
    {
        None = 0,
        Retry = 1,
        Ignore = 2,
        IgnoreAll = 3,
        Cancel = 4
    }

    // Cooperative pause request, polled at safe points.
    private volatile bool _pauseRequested;
    /// <summary>
    /// Polled pause flag, separate from `PauseEvent`; `RequestPause` sets it, and `Continue` or
    /// `WaitForResume` clears it.
    /// </summary>
    public bool IsPauseRequested => _pauseRequested;

    // Longest time WaitForResume waits for a paused job to be resumed.
    public static TimeSpan PauseLimit { get; set; } = TimeSpan.FromMinutes(30);

    /// <summary>
    /// Volatile so writes from the UI thread are seen by the worker thread without locking; cleared
    /// only by `ResetCancel`.
    /// </summary>
    private volatile bool _cancelRequested;
    private volatile bool _cancelledByUser;
    private volatile bool _cancelledBySystem;
    /// <summary>
    /// Starts signaled, so `WaitIfPaused` passes straight through until `Pause` resets it.
    /// </summary>
    private ManualResetEvent PauseEvent { get; set; } = new(true);
    /// <summary>
    /// Receives the failing path; its answer is passed back unchanged by `ReportIOError`.
    /// </summary>
    public Func<string, MissingDriveResult>? ReportIOErrorCallback { get; set; }

    protected BackgroundWorker? Worker { get; set; }

    /// <summary>
    /// Null by default; `ReportCurrentOperation` attaches it as `LiveIssues` to each status created
    /// for a scan.
    /// </summary>
    protected virtual RunIssueLog? IssueLog => null;
    protected ProgressStatus ProgressStatusAllFolders { get; set; } = new();
    protected ProgressStatus ProgressStatusCurrentFolder { get; set; } = new();
    /// <summary>
    /// Returns the live status object that the worker keeps mutating, not a clone as
    /// `ReportProgress` sends.
    /// </summary>
    public ProgressStatus RunResult => ProgressStatusAllFolders;

    public Engine()
    {

    }

    protected LogLocalized Log { get; set; } = null!;
    protected bool IgnoreFurtherErrors { get; set; } = false;

    /// <summary>
    /// Blocks the calling thread for as long as the event is reset; the copy callbacks call this
    /// between chunks.
    /// </summary>
    public void WaitIfPaused() => PauseEvent.WaitOne();
    public void Pause() => PauseEvent.Reset();
    /// <summary>
    /// Ends both pause styles: clears the polled flag and releases threads blocked on the event.
    /// </summary>
    public void Continue()
    {
        _pauseRequested = false;
        PauseEvent.Set();
    }

    public void RequestPause() => _pauseRequested = true;

    /// <summary>
    /// Waits for a pause to end after a polled pause was observed, bounded by <see cref="PauseLimit"/>.
    /// Returns false on timeout; true if resumed.
    /// </summary>
    protected bool WaitForResume()
    {
        // Reset first so the wait below really blocks until `Continue` or `Cancel` sets the event,
        // for at most `PauseLimit` (30 minutes by default).
        PauseEvent.Reset();
        var resumed = PauseEvent.WaitOne(PauseLimit);
        _pauseRequested = false;
        if (!resumed) PauseEvent.Set(); // timed out -> don't leave the event pausing anyone
        return resumed;
    }

    /// <summary>
    /// Sets the local flags and also asks the worker to cancel, so both `IsCancelRequested` and the
    /// copy callbacks' `CancellationPending` check see it.
    /// </summary>
    public void Cancel(bool userRequested = true)
    {
        _cancelRequested = true;
        // The system flag is only ever set here and cleared in `ResetCancel`, so after a system
        // cancel a later user cancel still reads as not user-requested.
        if (!userRequested) _cancelledBySystem = true;
        _cancelledByUser = userRequested;
        Worker?.CancelAsync();
        // Release a paused copy thread so the cancel can take effect.
        PauseEvent.Set();
    }

    /// <summary>
    /// False whenever a system cancel happened; otherwise true for a user cancel or for a pending
    /// worker cancellation requested directly on the worker.
    /// </summary>
    protected bool IsCancelledByUser => !_cancelledBySystem && (_cancelledByUser || (Worker is not null && Worker.CancellationPending));
    /// <summary>
    /// Also true when someone calls `CancelAsync` on the worker without going through `Cancel`.
    /// </summary>
    protected bool IsCancelRequested => _cancelRequested || (Worker is not null && Worker.CancellationPending);

    /// <summary>
    /// Clears only the local flags; a worker whose `CancellationPending` is set keeps
    /// `IsCancelRequested` true.
    /// </summary>
    protected void ResetCancel()
    {
        _cancelRequested = false;
        _cancelledByUser = false;
        _cancelledBySystem = false;
    }

    protected void ReportCurrentOperation(ProgressStatus.OperationType currentOperation)
    {
        // A new scan starts a fresh status that streams into the live issue log.
        if (currentOperation is ProgressStatus.OperationType.RunScan)
            ProgressStatusAllFolders = new ProgressStatus { LiveIssues = IssueLog };
        // Set on the status just created when the operation is a scan, otherwise on the existing
        // one.
        ProgressStatusAllFolders.Operation = currentOperation;
    }

    protected void ReportScanFile(FileObject? file)
    {

        // A null file still triggers a progress report, but leaves the totals untouched.
        if (file is not null)
        {
            ProgressStatusAllFolders.SourcePath = file.Path;
            ProgressStatusAllFolders.SourceFileName = file.Name;
            ProgressStatusAllFolders.SourceFileLength = file.Length;
            // Totals grow per scanned file, e.g. files of 100 and 250 bytes give `TotalFiles`
            // Length 350 and Count 2.
            ProgressStatusAllFolders.TotalFiles.Length += file.Length;
            ProgressStatusAllFolders.TotalFiles.Count++;
        }

        ReportProgress();
    }

    protected MissingDriveResult ReportIOError(string path)
    {
        // With no callback registered the answer is `None`.
        return ReportIOErrorCallback?.Invoke(path) ?? MissingDriveResult.None;
    }

    protected void ReportBackup(FileStats totalFiles)
    {
        // Only `RunScan` replaces the status, so switching to backup keeps the scan's status
        // object and only replaces its `TotalFiles`.
        ReportCurrentOperation(ProgressStatus.OperationType.RunBackup);
        ProgressStatusAllFolders.TotalFiles = totalFiles;
        ReportProgress();
    }

    /// <summary>
    /// Called by the file-copy routine with the byte position within the current file; it adds only
    /// the growth since the last call to the run-wide counters.
    /// </summary>
    internal NativeMethodsPublic.CopyFileCallbackAction ReportBackupFileProgessCallback(FileInfo source, FileInfo destination, object? state, long totalFileSize, long totalBytesTransferred)
    {
        // totalBytesTransferred is per-file; BytesRead/BytesWritten are cumulative across the whole run,
        // so only add the delta.
        long delta = totalBytesTransferred - ProgressStatusAllFolders.BytesCopiedOfCurrentFile;
        if (delta < 0) delta = totalBytesTransferred; // defensive: position reset we didn't announce
        ProgressStatusAllFolders.BytesRead += delta;
        ProgressStatusAllFolders.BytesWritten += delta;

        // Stored as the baseline for the next delta; the Start and Finish reports reset it to 0
        // for each file.
        ProgressStatusAllFolders.BytesCopiedOfCurrentFile = totalBytesTransferred;
        ProgressStatusCurrentFolder.BytesCopiedOfCurrentFile = totalBytesTransferred;

        ReportProgress();
        // Blocking here holds the copy in the middle of a file while paused.
        WaitIfPaused();

        // Only the worker's `CancellationPending` is checked; `Cancel` reaches it through
        // `CancelAsync`, and without a worker the copy always continues.
        return Worker is not null && Worker.CancellationPending ? NativeMethodsPublic.CopyFileCallbackAction.Cancel : NativeMethodsPublic.CopyFileCallbackAction.Continue;
    }

    protected void ReportBackupFileStart(FileObject? file, string? targetPath)
    {
        // A null target keeps the previously reported target path.
        if (targetPath is not null) ProgressStatusAllFolders.TargetPath = targetPath;

        if (file is not null)
        {
            ProgressStatusAllFolders.SourcePath = file.Path;
            ProgressStatusAllFolders.SourceFileName = file.Name;
            ProgressStatusAllFolders.SourceFileLength = file.Length;

            ProgressStatusCurrentFolder.SourcePath = file.Path;
            ProgressStatusCurrentFolder.SourceFileName = file.Name;
            ProgressStatusCurrentFolder.SourceFileLength = file.Length;

            // Resetting makes the first progress callback of this file count its whole transferred
            // amount as the delta.
            ProgressStatusAllFolders.BytesCopiedOfCurrentFile = 0;
            ProgressStatusCurrentFolder.BytesCopiedOfCurrentFile = 0;
        }

        ReportProgress();
    }

    protected void ReportBackupFileFinish(FileObject? file, string? targetPath)
    {
        if (targetPath is not null) ProgressStatusAllFolders.TargetPath = targetPath;

        if (file is not null)
        {
            // `file.Result` must be one of the five keys seeded in `ProgressStatus.Files`,
            // otherwise the indexer throws.
            ProgressStatusAllFolders.Files[file.Result].Length += file.Length;
            ProgressStatusAllFolders.Files[file.Result].Count += 1;

            ProgressStatusCurrentFolder.Files[file.Result].Length += file.Length;
            ProgressStatusCurrentFolder.Files[file.Result].Count += 1;

            // Cleared after the file is counted, so `ProgressBytes` does not count it twice
            // through `FilesLength` and `BytesCopiedOfCurrentFile`.
            ProgressStatusAllFolders.BytesCopiedOfCurrentFile = 0;
            ProgressStatusCurrentFolder.BytesCopiedOfCurrentFile = 0;
        }

        ReportProgress();
    }

    protected void ReportRestore(FileStats totalFiles)
    {
        // As with backup, the scan's status object is kept and only `TotalFiles` is replaced.
        ReportCurrentOperation(ProgressStatus.OperationType.RunRestore);
        ProgressStatusAllFolders.TotalFiles = totalFiles;
        ReportProgress();
    }

    protected void ReportRestoreFileStart(FileObject? file, string? targetPath)
    {
        if (targetPath is not null)
        {
            ProgressStatusAllFolders.TargetPath = targetPath;
        }

        if (file is not null)
        {
            // For restores `SourcePath` shows what `RestoreTargetFilename` returns for the target,
            // with an empty string passed when `targetPath` is null.
            ProgressStatusAllFolders.SourcePath = file.RestoreTargetFilename(targetPath ?? "");
            ProgressStatusAllFolders.SourceFileName = file.Name;
            ProgressStatusAllFolders.SourceFileLength = file.Length;

            ProgressStatusCurrentFolder.SourcePath = file.RestoreTargetFilename(targetPath ?? "");
            ProgressStatusCurrentFolder.SourceFileName = file.Name;
            ProgressStatusCurrentFolder.SourceFileLength = file.Length;

            ProgressStatusAllFolders.BytesCopiedOfCurrentFile = 0;
            ProgressStatusCurrentFolder.BytesCopiedOfCurrentFile = 0;
        }

        ReportProgress();
    }

    protected void ReportRestoreFileFinish(FileObject? file, string? targetPath)
    {
        if (targetPath is not null)
        {
            ProgressStatusAllFolders.TargetPath = targetPath;
        }

        if (file is not null)
        {
            // Same per-result accounting as `ReportBackupFileFinish`, into both the run-wide and
            // the current-folder status.
            ProgressStatusAllFolders.Files[file.Result].Length += file.Length;
            ProgressStatusAllFolders.Files[file.Result].Count += 1;

            ProgressStatusCurrentFolder.Files[file.Result].Length += file.Length;
            ProgressStatusCurrentFolder.Files[file.Result].Count += 1;

            ProgressStatusAllFolders.BytesCopiedOfCurrentFile = 0;
            ProgressStatusCurrentFolder.BytesCopiedOfCurrentFile = 0;
        }

        ReportProgress();
    }

    internal NativeMethodsPublic.CopyFileCallbackAction ReportRestoreFileProgessCallback(FileInfo source, FileInfo destination, object? state, long totalFileSize, long totalBytesTransferred)
    {
        // See ReportBackupFileProgessCallback: restore has the same per-file→cumulative accounting.
        long delta = totalBytesTransferred - ProgressStatusAllFolders.BytesCopiedOfCurrentFile;
        if (delta < 0) delta = totalBytesTransferred; // defensive: position reset we didn't announce
        ProgressStatusAllFolders.BytesRead += delta;
        ProgressStatusAllFolders.BytesWritten += delta;

        // Baseline for the next delta, as in the backup callback.
        ProgressStatusAllFolders.BytesCopiedOfCurrentFile = totalBytesTransferred;
        ProgressStatusCurrentFolder.BytesCopiedOfCurrentFile = totalBytesTransferred;

        ReportProgress();
        WaitIfPaused();

        return Worker is not null && Worker.CancellationPending ? NativeMethodsPublic.CopyFileCallbackAction.Cancel : NativeMethodsPublic.CopyFileCallbackAction.Continue;
    }

    /// <summary>
    /// Reports the operation and points the displayed source at a folder, clearing the file name
    /// and length.
    /// </summary>
    protected void ReportCurrentOperation(ProgressStatus.OperationType currentOperation, DirectoryInfo? directoryInfo)
    {
        ReportCurrentOperation(currentOperation);
        if (directoryInfo is not null)
        {
            ProgressStatusAllFolders.SourcePath = directoryInfo.FullName;
            ProgressStatusAllFolders.SourceFileName = "";
            ProgressStatusAllFolders.SourceFileLength = 0;
        }

        // Reported even when `directoryInfo` is null, so the operation change alone still reaches
        // listeners.
        ReportProgress();
    }

    /// <summary>
    /// Invoked synchronously on the thread that reports progress, usually the worker thread.
    /// </summary>
    public Action<ProgressStatus>? ProgressCallback { get; set; }

    protected void ReportProgress()
    {
        // Skips cloning when nobody listens.
        if (Worker is null && ProgressCallback is null) return;

        // `Clone` is shallow, so `Files`, `TotalFiles` and the lists stay shared with the live
        // status; scalar fields and the `ProgressBytes` snapshot are frozen.
        var progress = ProgressStatusAllFolders.Clone(); // because the thread might overwrite our data while still processing
        Worker?.ReportProgress(0, progress);
        // `Clone` returns object, hence the pattern-matched cast before invoking the typed
        // callback.
        if (progress is ProgressStatus typedProgress) ProgressCallback?.Invoke(typedProgress);
    }

    /// <summary>
    /// Stores the worker before starting it, so Report* methods and `Cancel` already see it from
    /// the first `DoWork` call; null throws `ArgumentNullException`.
    /// </summary>
    public void RunAsync(BackgroundWorker worker)
    {
        Worker = worker ?? throw new ArgumentNullException(nameof(worker));
        Worker.WorkerSupportsCancellation = true;
        Worker.WorkerReportsProgress = true;

        Worker.DoWork += _RunAsync_Worker;

        Worker.RunWorkerAsync();
    }

    /// <summary>
    /// Subclasses override this with the actual run; the base does nothing.
    /// </summary>
    protected virtual void _RunAsync_Worker(object? sender, DoWorkEventArgs e)
    {
    }
}

/// <summary>
/// Progress snapshot passed to listeners; `Engine` mutates one live instance and sends clones.
/// </summary>
public class ProgressStatus : ICloneable
{
    public string? LogFilename { get; set; }
    public string? BackupTargetPath { get; set; }
    public string? RestoreTargetPath { get; set; }
    public TimeLog? TimeLog { get; set; }
    public enum OperationType
    {
        RunScan,
        RunBackup,
        RunRestore,
        RunCleanup
    }
    public enum OperationStatusType
    {
        None,
        MissingDrive
    }
    public OperationType Operation { get; set; }
    public OperationStatusType OperationStatus { get; set; }
    public string? SourcePath { get; set; }
    // Folder currently being scanned.
    public string ScanningFolder { get; set; } = "";
    public string? SourceFileName { get; set; }
    public long SourceFileLength { get; set; }
    public string? TargetPath { get; set; }
    public long BytesCopiedOfCurrentFile { get; set; }
    public long BytesRead { get; set; }
    public long BytesWritten { get; set; }
    public RunIssueLog? LiveIssues { get; set; }

    // Cleanup-pass progress.
    public long ScannedEntries { get; set; }
    public VersionPruner.PruneStage CleanupStage { get; set; }
    public long CleanupDone { get; set; }
    public long CleanupTotal { get; set; }
    public string CleanupFolder { get; set; } = "";

    // Cloud files downloaded during the copy.
    public int CloudFilesTotal { get; set; }
    public long CloudBytesTotal { get; set; }
    public int CloudFilesDownloaded { get; set; }
    public long CloudBytesDownloaded { get; set; }
    public bool HasCloudDownloads => CloudFilesTotal > 0;

    /// <summary>
    /// Seeded with all five results so the `Files[file.Result]` updates in `Engine` find an entry.
    /// </summary>
    public Dictionary<FileObject.CopyResult, FileStats> Files { get; } = new()
    {
        { FileObject.CopyResult.Success, new FileStats() },
        { FileObject.CopyResult.Error, new FileStats() },
        { FileObject.CopyResult.FileAlreadyExists, new FileStats() },
        { FileObject.CopyResult.FileIsLocked, new FileStats() },
        { FileObject.CopyResult.FileWasDeleted, new FileStats() }
    };
    public FileStats TotalFiles { get; set; } = new();
    /// <summary>
    /// Get-only collections and tallies are shared between a status and its clones.
    /// </summary>
    public FileStats SkippedFiles { get; } = new();
    public RunErrorTally Errors { get; } = new();
    public List<string> ReportFiles { get; } = new();
    public List<SpaceReclaimNotice> SpaceReclaims { get; } = new();

    // Figures carried over from previous passes.
    public long CarriedFiles { get; set; }
    public long CarriedBytes { get; set; }

    /// <summary>
    /// Set when the status is cloned as a snapshot; until then ProgressBytes reads the live byte counters.
    /// </summary>
    private long? _progressBytesAtSnapshot;

    /// <summary>
    /// Example: CarriedBytes 1000, FilesLength 5000 and BytesCopiedOfCurrentFile 200 freeze the
    /// clone's `ProgressBytes` at 6200 while the live counters keep moving.
    /// </summary>
    public object Clone()
    {
        var clone = (ProgressStatus)MemberwiseClone();
        clone._progressBytesAtSnapshot = ProgressBytes;
        return clone;
    }

    public static bool operator ==(ProgressStatus? a, ProgressStatus? b)
    {
        // null == null is true, and null compared with a non-null status is false, because
        // `Equals(null)` returns false.
        return a is not null ? a.Equals(b) : b is null || b.Equals(a);
    }

    public static bool operator !=(ProgressStatus? a, ProgressStatus? b)
    {
        return !(a == b);
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as ProgressStatus);
    }

    public bool Equals(ProgressStatus? progressStatus)
    {
        // `Files` is compared by reference, so a clone matches its source here; `BytesRead`,
        // `BytesWritten` and the cleanup and cloud figures are not compared.
        return progressStatus is not null &&
               SourcePath == progressStatus.SourcePath &&
               SourceFileName == progressStatus.SourceFileName &&
               SourceFileLength == progressStatus.SourceFileLength &&
               Operation == progressStatus.Operation &&
               OperationStatus == progressStatus.OperationStatus &&
               TargetPath == progressStatus.TargetPath &&
               Files == progressStatus.Files &&
               TotalFiles == progressStatus.TotalFiles &&
               BytesCopiedOfCurrentFile == progressStatus.BytesCopiedOfCurrentFile
               ;
    }

    /// <summary>
    /// Mixes the fields that `Equals` compares, with `Files` hashed by reference, so equal statuses
    /// hash alike.
    /// </summary>
    public override int GetHashCode()
    {
        int hashCode = 107282948;
        hashCode = hashCode * -1521134295 + Operation.GetHashCode();
        hashCode = hashCode * -1521134295 + OperationStatus.GetHashCode();
        hashCode = hashCode * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(SourcePath);
        hashCode = hashCode * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(SourceFileName);
        hashCode = hashCode * -1521134295 + SourceFileLength.GetHashCode();
        hashCode = hashCode * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(TargetPath);
        hashCode = hashCode * -1521134295 + Files.GetHashCode();
        hashCode = hashCode * -1521134295 + TotalFiles.GetHashCode();
        hashCode = hashCode * -1521134295 + BytesCopiedOfCurrentFile.GetHashCode();
        return hashCode;
    }

    // Successfully copied bytes and files of this pass.
    public long FilesLength => Files[FileObject.CopyResult.Success].Length;
    /// <summary>
    /// Counts only successful copies; errors, locked, existing and deleted files are not included.
    /// </summary>
    public long FilesCount => Files[FileObject.CopyResult.Success].Count;

    // Headline numbers include the earlier passes' carry-over (see CarriedBytes/CarriedFiles).
    public long ProgressBytes => _progressBytesAtSnapshot ?? (CarriedBytes + FilesLength + BytesCopiedOfCurrentFile);
    /// <summary>
    /// Unlike `ProgressBytes`, this has no snapshot and reads the shared `Files` stats even on a
    /// clone.
    /// </summary>
    public long ProgressFiles => CarriedFiles + FilesCount;

    /// <summary>
    /// Derived from `Operation`, so exactly one of these four is true at a time.
    /// </summary>
    public bool IsScanRunning => Operation == OperationType.RunScan;
    public bool IsBackupRunning => Operation == OperationType.RunBackup;
    public bool IsRestoreRunning => Operation == OperationType.RunRestore;
    public bool IsCleanupRunning => Operation == OperationType.RunCleanup;
    /// <summary>
    /// A plain settable flag; nothing in `Engine` sets it from its pause state.
    /// </summary>
    public bool IsPaused { get; set; } = false;
}
