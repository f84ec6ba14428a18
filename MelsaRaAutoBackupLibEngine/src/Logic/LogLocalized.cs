/*
 * Writes backup and restore progress to a log file in the current language. Each method fetches a
 * text template by key through the static GetResource delegate, fills it with string.Format and
 * passes it to a private LogEngine at Info, Warning or Error level. GetResource is shared by all
 * instances and is used with the null-forgiving operator, so a caller sets it before any logging
 * method runs. The finish methods share FinishedStats, which reads per-result totals from a
 * dictionary keyed by copy result.
 */
using System;
using System.Collections.Generic;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.DataStructures;
using MelsaRa.Shared.Lib.Base.Logging;

namespace MelsaRa.AutoBackup.LibEngine.Logic;

/// <summary>
/// LogLocalized enthält die Routinen zur lokalisierten Protokollierung von
/// Sicherungs- und Wiederherstellungsläufen.
/// </summary>
public class LogLocalized
{
    /// <summary>
    /// Protokolldatei (<see cref="LogEngine"/>).
    /// </summary>
    readonly LogEngine Log = new LogEngine();

    /// <summary>
    /// Liefert die in der aktuellen Kultur ausgegebene Fassung eines Ressourcentextes.
    /// Wird vom Aufrufer gesetzt.
    /// </summary>
    public static Func<string, string>? GetResource { get; set; }
    /// <summary>
    /// Hands the file name and logger name to the private LogEngine together with fixed settings;
    /// every logging method below writes through that same engine.
    /// </summary>
    public void Initialize(string filename, string loggerName)
    {
        Log.Initialize(filename, loggerName, 20, false, false, true);

    }

    /// <summary>
    /// Template argument 0 is the exception message and argument 1 is the file's full path; the
    /// restore variant below uses the same order.
    /// </summary>
    public void ErrorDuringBackup(FileObject file, Exception ex)
    {
        Log.Error(string.Format(GetResource!("Log_ErrorDuringBackup"), ex.Message, file.FullPath));
    }

    public void ErrorDuringRestore(FileObject file, Exception ex)
    {
        Log.Error(string.Format(GetResource!("Log_ErrorDuringRestore"), ex.Message, file.FullPath));
    }

    /// <summary>
    /// Start BackupEngine
    /// </summary>
    public void BackupStart()
    {
        Log.Info(GetResource!("Log_BackupStart"));
    }

    /// <summary>
    /// Writes two Info lines, first the source and then the target, each from its own template.
    /// </summary>
    public void BackupStartForFolder(string source, string target)
    {
        Log.Info(string.Format(GetResource!("Log_BackupStart_Source"), source));
        Log.Info(string.Format(GetResource!("Log_BackupStart_Target"), target));
    }

    /// <summary>
    /// Unlike BackupStartForFolder, a restore also writes the general start line before source and
    /// target.
    /// </summary>
    public void RestoreStart(string source, string target)
    {
        Log.Info(GetResource!("Log_RestoreStart"));
        Log.Info(string.Format(GetResource!("Log_RestoreStart_Source"), source));
        Log.Info(string.Format(GetResource!("Log_RestoreStart_Target"), target));
    }

    /// <summary>
    /// Backup on folder finished
    /// </summary>
    /// <param name="fileStats"></param>
    public void BackupFinishedForFolder(string source, Dictionary<FileObject.CopyResult, FileStats> fileStats)
    {
        Log.Info(string.Format(GetResource!("Log_BackupFinished_Source"), source));
        FinishedStats(fileStats);
    }

    /// <summary>
    /// Backup finished
    /// </summary>
    /// <param name="fileStats"></param>
    public void BackupFinished(Dictionary<FileObject.CopyResult, FileStats> fileStats)
    {
        // Order of lines: the all-folders heading, then the totals from FinishedStats, then the
        // closing line; RestoreFinished leaves out the heading.
        Log.Info(GetResource!("Log_BackupFinished_AllFolders"));
        FinishedStats(fileStats);
        Log.Info(GetResource!("Log_BackupFinished"));
    }

    public void RestoreFinished(Dictionary<FileObject.CopyResult, FileStats> fileStats)
    {
        FinishedStats(fileStats);
        Log.Info(GetResource!("Log_RestoreFinished"));
    }

    /// <summary>
    /// Reads the Success, FileAlreadyExists, FileIsLocked, FileWasDeleted and Error entries by
    /// indexer, so each of these keys must be present or a KeyNotFoundException is thrown. Success
    /// is always logged, the others only when their Count is above zero; a FileIsLocked Count of 0,
    /// for example, writes no warning.
    /// </summary>
    private void FinishedStats(Dictionary<FileObject.CopyResult, FileStats> fileStats)
    {
        Log.Info(string.Format(GetResource!("Log_Finished_Success"), fileStats[FileObject.CopyResult.Success].Count, fileStats[FileObject.CopyResult.Success].Length));
        if (fileStats[FileObject.CopyResult.FileAlreadyExists].Count > 0)
            Log.Info(string.Format(GetResource!("Log_Finished_FileAlreadyExists"), fileStats[FileObject.CopyResult.FileAlreadyExists].Count, fileStats[FileObject.CopyResult.FileAlreadyExists].Length));
        // Locked files are reported by count only, without a byte length, and at Warning level.
        if (fileStats[FileObject.CopyResult.FileIsLocked].Count > 0)
            Log.Warning(string.Format(GetResource!("Log_Finished_FileIsLocked"), fileStats[FileObject.CopyResult.FileIsLocked].Count));
        if (fileStats[FileObject.CopyResult.FileWasDeleted].Count > 0)
            Log.Warning(string.Format(GetResource!("Log_Finished_FileWasDeleted"), fileStats[FileObject.CopyResult.FileWasDeleted].Count, fileStats[FileObject.CopyResult.FileWasDeleted].Length));
        if (fileStats[FileObject.CopyResult.Error].Count > 0)
        {
            Log.Error(FinishedErrorMessage(fileStats));
        }
    }

    /// <summary>
    /// Public and static so a caller can get the same error summary, count then length, without an
    /// instance and without writing to the log.
    /// </summary>
    public static string FinishedErrorMessage(Dictionary<FileObject.CopyResult, FileStats> fileStats)
    {
        return string.Format(GetResource!("Log_Finished_Error"), fileStats[FileObject.CopyResult.Error].Count, fileStats[FileObject.CopyResult.Error].Length);
    }


    /// <summary>
    /// Backup is aborted
    /// </summary>
    public void BackupCanceledByUser(string source)
    {
        Log.Warning(string.Format(GetResource!("Log_BackupCanceledByUser"), source));
    }

    public void RestoreCanceledByUser(string source)
    {
        Log.Warning(string.Format(GetResource!("Log_RestoreCanceledByUser"), source));
    }

    /// <summary>
    /// Protocol not accessible file
    /// </summary>
    public void FileWasDeleted(string filename)
    {
        // Deleted and locked files are both logged at Warning level, with the file name as the
        // only template argument.
        Log.Warning(string.Format(GetResource!("Log_FileWasDeleted"), filename));
    }

    /// <summary>
    /// Protocol not accessible file
    /// </summary>
    public void FileIsLocked(string filename)
    {
        Log.Warning(string.Format(GetResource!("Log_FileIsLocked"), filename));
    }

}
