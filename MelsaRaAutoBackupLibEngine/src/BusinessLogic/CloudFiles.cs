using System;
using System.Collections.Generic;
using System.IO;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;

/// <summary>
/// Summarizes what a scan found among the cloud placeholders.
/// </summary>
public struct OnlineOnlySummary
{
    /// <summary>Number of placeholders found.</summary>
    public int FileCount;

    /// <summary>Sum of their <em>logical</em> size - i.e. what Explorer shows, not what is on the disk.</summary>
    public long TotalBytes;

    /// <summary>Largest placeholder found.</summary>
    public long MaxFileBytes;

    /// <summary>Path of that largest one, so the log does not have to do without a name.</summary>
    public string MaxFilePath;

    /// <summary>Placeholders whose size is at least the given bound.</summary>
    public int OversizedCount;

    /// <summary>Sum of their logical size.</summary>
    public long OversizedBytes;

    /// <summary>
    /// A few of their names, for the log. Capped - a folder can hold thousands.
    /// </summary>
    public List<string> OversizedExamples;

    /// <summary>An empty summary.</summary>
    public static readonly OnlineOnlySummary Empty;

    /// <summary>At least one placeholder was found.</summary>
    public bool HasAny => FileCount > 0;

    /// <summary>There is at least one placeholder at or above the size bound.</summary>
    public bool HasOversized => OversizedCount > 0;

    /// <summary>Adds another summary to this one.</summary>
    public void Add(OnlineOnlySummary other)
    {
        FileCount += other.FileCount;
        TotalBytes += other.TotalBytes;
        OversizedCount += other.OversizedCount;
        OversizedBytes += other.OversizedBytes;

        // Strictly greater: on equal sizes the path already held is kept, so the first summary
        // added wins ties.
        if (other.MaxFileBytes > MaxFileBytes)
        {
            MaxFileBytes = other.MaxFileBytes;
            MaxFilePath = other.MaxFilePath;
        }

        if (other.OversizedExamples != null && other.OversizedExamples.Count > 0)
        {
            // Created lazily so an Empty or default summary carries a null list; callers must
            // check for null before iterating.
            OversizedExamples ??= new List<string>();

            foreach (string p in other.OversizedExamples)
            {
                // The limit is applied to the merged list, so adding many summaries never grows
                // the examples beyond OversizedExampleLimit.
                if (OversizedExamples.Count >= CloudFiles.OversizedExampleLimit) break;
                OversizedExamples.Add(p);
            }
        }
    }
}

/// <summary>
/// Cloud-provider placeholders (OneDrive, iCloud Drive, Dropbox, Google Drive): files
/// whose bytes only live with the provider, while the directory entry stays.
///
/// Reading such a file pulls its whole content back from the provider into the local cache.
/// That is why a backup does not meet those files as they come, but as a decision of its own
/// (SyncPair.OnlineFileHandlingEnum).
///
/// All access is plain Win32 file attributes.
/// </summary>
public static class CloudFiles
{
    /// <summary>Data content is fetched from the cloud when a file is opened.</summary>
    private const FileAttributes RecallOnDataAccess = (FileAttributes)0x00400000; // FILE_ATTRIBUTE_RECALL_ON_DATA_ACCESS

    /// <summary>
    /// Upper bound for the example names collected in <see cref="OnlineOnlySummary.OversizedExamples"/>.
    /// </summary>
    public const int OversizedExampleLimit = 25;

    /// <summary>Minimum headroom the ledger keeps on the destination, independent of the file size.</summary>
    private const long MinimumReserveBytes = 1L << 30;

    /// <summary>Headroom as a fraction of the volume - matters on large volumes, where 1 GiB would be too little.</summary>
    private const double ReserveFractionOfVolume = 0.02;

    // Win32 error codes (winerror.h) for a full disk and for cloud-file failures.
    private const int ErrorHandleDiskFull = 39 /*ERROR_HANDLE_DISK_FULL*/;
    /// <summary>
    /// Checked in IsOutOfSpace together with 39 and the cloud "insufficient resources" code, which
    /// is treated as a full disk, not as a provider failure.
    /// </summary>
    private const int ErrorDiskFull = 112 /*ERROR_DISK_FULL*/;
    private const int ErrorCloudFileProviderNotRunning = 362;
    private const int ErrorCloudFileNotInSync = 377;
    private const int ErrorCloudFileValidationFailed = 383;
    private const int ErrorCloudFileAuthenticationFailed = 386;
    private const int ErrorCloudFileInsufficientResources = 387;
    private const int ErrorCloudFileNetworkUnavailable = 388;
    private const int ErrorCloudFileUnsuccessful = 389;
    private const int ErrorCloudFileInUse = 391;
    private const int ErrorCloudFileRequestAborted = 393;
    private const int ErrorCloudFileAccessDenied = 395;
    private const int ErrorCloudFileRequestCanceled = 398;
    private const int ErrorCloudFileProviderTerminated = 404;
    private const int ErrorCloudFileRequestTimeout = 426;

    /// <summary>
    /// Absolute download size from which the automation must not simply pull everything down.
    /// </summary>
    private const long SmartSignificantAbsoluteBytes = 25L << 30;

    /// <summary>Same bound relative to the free space: a quarter of it.</summary>
    private const double SmartSignificantFreeFraction = 0.25;

    // Pin-state attributes as defined in winnt.h.
    private const FileAttributes Pinned = (FileAttributes)0x00080000; // FILE_ATTRIBUTE_PINNED
    /// <summary>
    /// Pinned and Unpinned are mutually exclusive states; TryDehydrate clears one and sets the
    /// other in a single SetAttributes call.
    /// </summary>
    private const FileAttributes Unpinned = (FileAttributes)0x00100000; // FILE_ATTRIBUTE_UNPINNED

    /// <summary>
    /// Mask of the attributes that <see cref="System.IO.File.SetAttributes(string,FileAttributes)"/> is handed.
    /// </summary>
    private const FileAttributes SettableAttributes =
        FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System
            | FileAttributes.Archive | FileAttributes.Normal | FileAttributes.Temporary
            | FileAttributes.Offline | FileAttributes.NotContentIndexed
            | Pinned | Unpinned;

    /// <summary>Whether the file is a cloud placeholder - content available only with the provider.</summary>
    public static bool IsOnlineOnly(FileAttributes attr)
        => (attr & (FileAttributes.Offline | RecallOnDataAccess)) != 0;

    /// <summary>Convenience variant for a caller that already has a <see cref="FileInfo"/> - a stale name (file gone) answers <c>false</c>.</summary>
    public static bool IsOnlineOnly(FileInfo file)
    {
        try
        {
            // Reading Attributes on a FileInfo whose file has vanished throws; the catch turns
            // that into false rather than propagating.
            return file != null && IsOnlineOnly(file.Attributes);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Convenience variant for a caller that has only the path - a stale path
    /// (file gone) simply answers <c>false</c>, without the caller needing its own try/catch.
    /// </summary>
    public static bool IsOnlineOnly(string path)
    {
        try
        {
            return !string.IsNullOrEmpty(path) && IsOnlineOnly(File.GetAttributes(path));
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Whether the folder contains at least one placeholder - a comparatively cheap test
    /// whether a source is cloud-synced at all. Stops at the first placeholder found.
    /// Directories that <c>ReparsePoints.ShouldSkipDir</c> rejects are not followed.
    /// </summary>
    public static bool ContainsOnlineOnly(string root, bool includeSubfolders)
    {
        if (string.IsNullOrEmpty(root)) return false;
        try
        {
            // Directory.Exists answers false on a missing root and on one without access, so both
            // end here without walking.
            if (!Directory.Exists(root)) return false;

            // Explicit stack instead of recursion, so deep trees cannot overflow the call stack;
            // order is depth-first, which does not matter for an any-match.
            Stack<string> pending = new();
            pending.Push(root);
            while (pending.Count > 0)
            {
                string dir = pending.Pop();
                try
                {
                    foreach (string f in Directory.EnumerateFiles(dir))
                    {
                        if (IsOnlineOnly(f)) return true;
                    }
                }
                catch { /* no permission for this folder */ }

                // The root's own files are still checked when subfolders are off; only the descent
                // is skipped.
                if (!includeSubfolders) continue;
                try
                {
                    foreach (string d in Directory.EnumerateDirectories(dir))
                    {
                        // Skipped directories are not pushed, which also keeps reparse-point loops
                        // from making the walk endless.
                        if (!ReparsePoints.ShouldSkipDir(d)) pending.Push(d);
                    }
                }
                catch { /* no permission for this folder */ }
            }
        }
        catch { /* no permission for the root itself */ }
        return false;
    }

    /// <summary>
    /// Aggregates size and count of the cloud placeholders in the folder (subtree).
    ///
    /// <para>
    /// Sizes are the <em>logical</em> sizes Explorer shows, i.e. what the content would occupy
    /// once downloaded. Placeholders at or above <paramref name="tooLargeFrom"/> are counted as
    /// oversized, with up to <see cref="OversizedExampleLimit"/> example paths.
    /// </para>
    ///
    /// <para>
    /// The walk enumerates the directories and queries attributes and size per file in a single
    /// thread; directories that <c>ReparsePoints.ShouldSkipDir</c> rejects are not followed.
    /// Inaccessible files and folders are bypassed without interrupting the walk.
    /// </para>
    /// </summary>
    public static OnlineOnlySummary SummarizeOnlineOnly(string root, bool includeSubfolders, long tooLargeFrom = long.MaxValue)
    {
        OnlineOnlySummary summary = new();
        if (string.IsNullOrEmpty(root)) return summary;
        try
        {
            if (!Directory.Exists(root)) return summary;

            Stack<string> pending = new();
            pending.Push(root);
            while (pending.Count > 0)
            {
                string dir = pending.Pop();
                DirectoryInfo info;
                // The DirectoryInfo is built per popped path so one bad path only skips that
                // directory, not the whole walk.
                try { info = new DirectoryInfo(dir); } catch { continue; }

                try
                {
                    foreach (FileInfo f in info.EnumerateFiles())
                    {
                        // One file's access error (stale name, gone) must not abort the
                        // enumeration - otherwise the rest of the folder is lost.
                        try
                        {
                            // Attributes and Length each hit the file system; the inner try keeps
                            // a file that disappears between the two calls from counting half.
                            if (!IsOnlineOnly(f.Attributes)) continue;

                            long len = f.Length;
                            summary.FileCount++;
                            summary.TotalBytes += len;
                            // Strictly greater, so with a tie the first file found keeps
                            // MaxFilePath; a zero-length placeholder never sets it.
                            if (len > summary.MaxFileBytes)
                            {
                                summary.MaxFileBytes = len;
                                summary.MaxFilePath = f.FullName;
                            }

                            // The default long.MaxValue makes this practically never true, so
                            // without a bound no file counts as oversized and OversizedExamples
                            // stays null.
                            if (len >= tooLargeFrom)
                            {
                                summary.OversizedCount++;
                                summary.OversizedBytes += len;
                                // The count and bytes cover every oversized file; only the example
                                // names stop at the limit, so OversizedCount can exceed the list
                                // length.
                                summary.OversizedExamples ??= new List<string>();
                                if (summary.OversizedExamples.Count < OversizedExampleLimit)
                                    summary.OversizedExamples.Add(f.FullName);
                            }
                        }
                        catch { /* this one file is bypassed - the enumeration goes on */ }
                    }
                }
                catch { /* no permission for this folder */ }

                if (!includeSubfolders) continue;
                try
                {
                    foreach (DirectoryInfo d in info.EnumerateDirectories())
                    {
                        if (!ReparsePoints.ShouldSkipDir(d)) pending.Push(d.FullName);
                    }
                }
                catch { /* no permission for this folder */ }
            }
        }
        catch { /* no permission for the root itself */ }
        return summary;
    }

    /// <summary>
    /// Whether a path lies in a cloud-synced OneDrive location
    /// </summary>
    public static bool IsInCloudSyncedLocation(string path)
    {
        if (string.IsNullOrEmpty(path)) return false;
        try
        {
            // Normalize to an absolute path without a trailing separator, against which
            // both directory boundaries and paths with a trailing separator compare safely.
            string full = Path.GetFullPath(path).TrimEnd('\\', '/');

            // 1. Definitive: path is or lies below a OneDrive root directory.
            foreach (string envVar in new[] { "OneDrive", "OneDriveConsumer", "OneDriveCommercial" })
            {
                string root = Environment.GetEnvironmentVariable(envVar);
                if (string.IsNullOrEmpty(root)) continue;
                root = root.TrimEnd('\\', '/');
                // The "\" boundary keeps a sibling such as "OneDrive2" from matching the root
                // "OneDrive" by prefix alone.
                if (full.Equals(root, StringComparison.OrdinalIgnoreCase)
                    || full.StartsWith(root + "\\", StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            // 2. Heuristic: a path component that starts with "OneDrive".
            foreach (string part in full.Split('\\'))
            {
                // Broad on purpose as a heuristic: any component like "OneDrive - Work" counts, as
                // does any other name beginning with those letters.
                if (part.StartsWith("OneDrive", StringComparison.OrdinalIgnoreCase)) return true;
            }

            // 3. If any directory up the chain is online-only -> a cloud directory.
            DirectoryInfo d = new(full);
            // Walks up to the drive root; Parent is null at the top, which ends the loop.
            while (d != null)
            {
                try
                {
                    if (d.Exists && IsOnlineOnly(d.Attributes)) return true;
                }
                catch { /* no permission for this folder */ }
                d = d.Parent;
            }
        }
        catch { /* no permission for the path - no cloud directory to determine */ }
        return false;
    }

    /// <summary>
    /// Headroom the ledger keeps back on a destination: the larger of a fixed minimum and a
    /// few percent of the volume. Covers the imprecision of the size estimates, which for
    /// cloud-managed folders can be off in either direction.
    /// </summary>
    public static long ReserveFor(long volumeTotalBytes)
    {
        // Unknown or invalid volume size falls back to the fixed 1 GiB.
        if (volumeTotalBytes <= 0) return MinimumReserveBytes;

        // Computed in double: on a pathological volume size long already overflows in the multiplication.
        long proportional = (long)((double)volumeTotalBytes * ReserveFractionOfVolume);

        // Example: a 2 TB volume gives 40 GB at 2%, above 1 GiB; a 32 GB volume gives about 0.64
        // GB, so the 1 GiB minimum applies.
        return Math.Max(MinimumReserveBytes, proportional);
    }

    /// <summary>The free space the ledger must find for a file: the file itself plus the headroom it must not eat.</summary>
    public static long RequiredFreeBytes(long fileBytes, long volumeTotalBytes)
        => fileBytes + ReserveFor(volumeTotalBytes);

    /// <summary>
    /// Whether a file of that size fits on a destination, including the headroom.
    ///
    /// <para>
    /// Answers <em>true</em> when the free space is not known (negative): such a destination
    /// must not be refused preemptively.
    /// </para>
    /// </summary>
    public static bool FitsOnDisk(long fileBytes, long freeBytes, long volumeTotalBytes)
    {
        // A negative value is the marker for unknown free space; zero is a real value and will
        // refuse any file.
        if (freeBytes < 0) return true;

        // Example: a 5 GiB file on a 100 GiB volume needs 5 GiB plus 1 GiB reserve (2% is only 2
        // GiB... the larger, 2 GiB) = 7 GiB free.
        return RequiredFreeBytes(fileBytes, volumeTotalBytes) <= freeBytes;
    }

    /// <summary>
    /// Whether the exception denotes that the target volume has run out of space.
    ///
    /// <para>
    /// Decided by the native error code, not by the locale-dependent message text.
    /// </para>
    /// </summary>
    public static bool IsOutOfSpace(Exception ex)
    {
        if (!TryGetWindowsError(ex, out int code))
            return false;

        return code == ErrorDiskFull || code == ErrorHandleDiskFull || code == ErrorCloudFileInsufficientResources;
    }

    /// <summary>
    /// Whether the exception denotes that the cloud provider itself cannot deliver the content
    /// of a placeholder: not running, signed out, network gone and the like.
    /// </summary>
    public static bool IsCloudProviderFailure(Exception ex)
    {
        if (!TryGetWindowsError(ex, out int code))
            return false;

        return code == ErrorCloudFileProviderNotRunning
            || code == ErrorCloudFileNotInSync
            || code == ErrorCloudFileValidationFailed
            || code == ErrorCloudFileAuthenticationFailed
            || code == ErrorCloudFileNetworkUnavailable
            || code == ErrorCloudFileUnsuccessful
            || code == ErrorCloudFileInUse
            || code == ErrorCloudFileRequestAborted
            || code == ErrorCloudFileAccessDenied
            || code == ErrorCloudFileRequestCanceled
            || code == ErrorCloudFileProviderTerminated
            || code == ErrorCloudFileRequestTimeout;
    }

    /// <summary>The Win32 error denoted by the exception - as-is, or from a 0x8007xxxx HRESULT.</summary>
    private static bool TryGetWindowsError(Exception ex, out int code)
    {
        code = 0;
        // Walks the InnerException chain so a wrapped IOException or Win32Exception is still
        // recognized.
        for (Exception e = ex; e != null; e = e.InnerException)
        {
            if (e is System.ComponentModel.Win32Exception w)
            {
                code = w.NativeErrorCode;
                return true;
            }

            // A facility-Win32 HRESULT: e.g. 0x80070070 yields 0x70 = 112, the disk-full code.
            if (((uint)e.HResult & 0xFFFF0000u) == 0x80070000u)
            {
                code = e.HResult & 0xFFFF;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Decides how a run handles the cloud placeholders it has to download.
    ///
    /// <para>
    /// <see cref="SyncPair.OnlineFileHandlingEnum.DownloadAll"/> when there is nothing to download or the
    /// download is harmless; <see cref="SyncPair.OnlineFileHandlingEnum.Smart"/> when the download does not
    /// fit into the known free space, takes more than a quarter of it, reaches the absolute bound, or
    /// when the largest single file (<paramref name="maxFileBytes"/>) does not fit including the headroom.
    /// </para>
    /// </summary>
    public static SyncPair.OnlineFileHandlingEnum SmartSelectHandling(
        long downloadBytes, long freeBytesOnSource, long maxFileBytes = 0, long volumeTotalBytes = 0)
    {
        // Nothing to download at all: no decision to make.
        if (downloadBytes <= 0) return SyncPair.OnlineFileHandlingEnum.DownloadAll;

        // Strictly less than the free space; unknown free space (negative) counts as fitting.
        bool fitsOnVolume = freeBytesOnSource < 0 || downloadBytes < freeBytesOnSource;
        bool significantShare = freeBytesOnSource >= 0
                                && downloadBytes > (long)(freeBytesOnSource * SmartSignificantFreeFraction);
        bool implausibleOnVolume = downloadBytes >= SmartSignificantAbsoluteBytes;
        // Uses the same reserve rule as the ledger, so a single file that would eat into the
        // headroom forces Smart; unknown free space never triggers this.
        bool largestDoesNotFit = maxFileBytes > 0 && !FitsOnDisk(maxFileBytes, freeBytesOnSource, volumeTotalBytes);

        return !fitsOnVolume || significantShare || implausibleOnVolume || largestDoesNotFit
            ? SyncPair.OnlineFileHandlingEnum.Smart
            : SyncPair.OnlineFileHandlingEnum.DownloadAll;
    }

    /// <summary>
    /// Asks the cloud provider to release the local copy of a hydrated placeholder by clearing
    /// the pinned state and setting the unpinned state.
    ///
    /// <para>Returns whether the call finished without (visible) error. It does <em>not</em> confirm
    /// that the data is really released.</para>
    /// </summary>
    public static bool TryDehydrate(string path)
    {
        if (string.IsNullOrEmpty(path)) return false;
        try
        {
            FileAttributes attrs = File.GetAttributes(path);

            // Already a placeholder: nothing to release.
            if (IsOnlineOnly(attrs)) return true;

            // Only settable attributes; Unpinned instead of Pinned lets the provider free the local copy.
            FileAttributes target = (attrs & SettableAttributes) & ~Pinned | Unpinned;
            // SetAttributes is only called when something actually changes, e.g. a file already
            // unpinned and not pinned is left untouched and still answers true.
            if (target != (attrs & SettableAttributes))
                File.SetAttributes(path, target);
            return true;
        }
        catch
        {
            return false;
        }
    }
}
