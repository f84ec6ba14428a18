using System;
using System.IO;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto;
using MelsaRa.AutoBackup.LibEngine.Sync;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;

/// <summary>Classifies why a file operation failed, from the exception (and any inner one).</summary>
public static class FileFailure
{
    // Win32 error codes carried in the low word of an IOException's HResult.
    private const int ErrorSharingViolation = 32, ErrorLockViolation = 33, ErrorHandleDiskFull = 39;
    private const int ErrorFileExists = 80, ErrorDiskFull = 112, ErrorAlreadyExists = 183;
    // POSIX errno values, which .NET carries as the HResult on Unix.
    private const int ENOSPC = 28, EDQUOT = 122, EEXIST = 17;

    public static bool IsDestinationFull(Exception ex)
        => Any(ex, e => e is IOException && (OperatingSystem.IsWindows() ? HasCode(e, ErrorDiskFull, ErrorHandleDiskFull) : HasCode(e, ENOSPC, EDQUOT)));

    public static bool IsTargetExisting(Exception failure)
        => Any(failure, e => e is IOException && (OperatingSystem.IsWindows() ? HasCode(e, ErrorFileExists, ErrorAlreadyExists) : HasCode(e, EEXIST)));

    /// <summary>A locked, vanished or full-destination failure by its reason; everything else is <see cref="RunIssueReason.Failed"/>.</summary>
    public static RunIssueReason ReasonOf(Exception ex)
    {
        if (ex == null) return RunIssueReason.Failed;
        if (Any(ex, e => e is UserCanceledException or MelsaRa.Shared.Lib.Base.Support.UserCanceledException or OperationCanceledException))
            return RunIssueReason.Interrupted;
        if (IsDestinationFull(ex)) return RunIssueReason.DestinationFull;
        if (Any(ex, e => e is FileNotFoundException or DirectoryNotFoundException)) return RunIssueReason.Vanished;
        if (Any(ex, e => e is IOException && OperatingSystem.IsWindows() && HasCode(e, ErrorSharingViolation, ErrorLockViolation)))
            return RunIssueReason.Locked;
        return RunIssueReason.Failed;
    }

    private static bool HasCode(Exception e, params int[] codes)
    {
        int code = e.HResult & 0xFFFF;
        return Array.IndexOf(codes, code) >= 0 || Array.IndexOf(codes, e.HResult) >= 0;
    }

    private static bool Any(Exception? ex, Func<Exception, bool> test)
    {
        for (Exception? e = ex; e != null; e = e.InnerException)
        {
            if (test(e)) return true;
        }
        return false;
    }
}
