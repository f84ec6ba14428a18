using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.WinApp.Properties;
using MelsaRa.Shared.Lib.Base.FileEx;
using MelsaRa.Shared.Lib.UI.Converter;
using MelsaRa.Shared.Lib.UI.MVVM;
using MelsaRa.Shared.Lib.UI.Support.Icons;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace MelsaRa.AutoBackup.WinApp.ViewModels
{
  /// <summary>
  /// Read-only view over a ProgressStatus; every text is recomputed from it on each get, so the
  /// strings never hold state of their own.
  /// </summary>
  internal class ProgressStatusVM : ObservableObject
  {
    // ---------------------------------------

    private ProgressStatus ProgressStatus { get; set; }


    private string SourcePath { get { return ProgressStatus.SourcePath; } }
    private string SourceFileName { get { return ProgressStatus.SourceFileName; } }
    private long SourceFileLength { get { return ProgressStatus.SourceFileLength; } }
    private long BytesCopiedOfCurrentFile { get { return ProgressStatus.BytesCopiedOfCurrentFile; } }


    public string SourceFileNameAndLength
    {
      get
      {
        // Empty rather than null, so bindings always get a string.
        if (SourceFileName == null || SourceFileName.Length == 0) return "";

        // The "x of y" template is used only while a file is partly copied; at zero or at full
        // length the plain name and size are shown instead.
        if (BytesCopiedOfCurrentFile > 0 && BytesCopiedOfCurrentFile < SourceFileLength)
          return string.Format(CultureInfo.CurrentCulture, Resources.ProgressDialog_Backup_SourceFile_Template, SourceFileName,
            Converter.ConvertBytes((ulong)BytesCopiedOfCurrentFile, 2), Converter.ConvertBytes((ulong)SourceFileLength, 2));

        // A zero-length file, or one whose length is not yet known, shows the bare name without a
        // size.
        if (SourceFileLength > 0)
          return SourceFileName + " (" + Converter.ConvertBytes((ulong)SourceFileLength, 2) + ")";

        return SourceFileName;
      }
    }


    /// <summary>
    /// Das DateiQuell-Verzeichnis ohne den eigentlichen Dateinamen
    /// </summary>
    public string SourcePathWithoutFilename
    {
      get
      {
        if (SourcePath == null || SourcePath.Length == 0) return "";
        return FileOps.GetDirectoryName(SourcePath);
      }
    }


    public string SourceSubfolderName
    {
      get
      {
        string dirName = SourcePathWithoutFilename;
        if (dirName.Length == 0) return "";

        // Trailing separators are trimmed first so that a directory like "C:\Data\Photos\" still
        // yields "Photos" and not an empty name.
        string trimmed = dirName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        int idx = trimmed.LastIndexOfAny(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
        // A path with no separator left, such as a bare drive name, has no subfolder part, so
        // nothing is shown.
        if (idx < 0) return "";

        return trimmed.Substring(idx + 1);
      }
    }


    /// <summary>
    /// String with the number and total size in [B, kB, MB, GB] of successfully copied files out
    /// of all files, formatted with the localized backup template; empty if no file was copied.
    /// </summary>
    public string ProgressStatusText_Backup_Total { get { return FormatTotal(Resources.ProgressDialog_Backup_Total_Template); } }


    /// <summary>
    /// String with the number and total size in [B, kB, MB, GB] of successfully processed files out
    /// of all files, formatted with the localized sync template; empty if no file was processed.
    /// </summary>
    public string ProgressStatusText_Sync_Total { get { return FormatTotal(Resources.ProgressDialog_Sync_Total_Template); } }


    private string FormatTotal(string template)
    {
      // Stays empty until at least one file succeeded, so the total line does not show "0 of n".
      if (ProgressStatus.Files[FileObject.CopyResult.Success].Count <= 0) return "";

      // Placeholders in order: success count, success size, total count, total size; the template
      // must keep these four slots.
      return string.Format(template,
        Converter.PrettyNumberConverter(ProgressStatus.Files[FileObject.CopyResult.Success].Count),
        Converter.ConvertBytes((ulong)ProgressStatus.Files[FileObject.CopyResult.Success].Length, 2),
        Converter.PrettyNumberConverter(ProgressStatus.TotalFiles.Count),
        Converter.ConvertBytes((ulong)ProgressStatus.TotalFiles.Length, 2));
    }


    /// <summary>
    /// String with the failed, missing, locked and skipped files, formatted with the localized
    /// backup template; empty when all is well.
    /// </summary>
    public string ProgressStatusText_Backup_Failed_Summary { get { return FormatCopyFailedSummary(Resources.ProgressDialog_Backup_Failed_Summary_Template); } }


    /// <summary>
    /// String with the failed, missing, locked and skipped files, formatted with the localized
    /// sync template; empty when all is well.
    /// </summary>
    public string ProgressStatusText_Sync_Failed_Summary { get { return FormatCopyFailedSummary(Resources.ProgressDialog_Sync_Failed_Summary_Template); } }


    private string FormatCopyFailedSummary(string template)
    {
      // Each category is added only when its count is above zero, so the summary lists just the
      // kinds of problem that happened.
      List<string> errors = new List<string>();
      if (ProgressStatus.Files[FileObject.CopyResult.Error].Count > 0)
        errors.Add(string.Format(Resources.ProgressDialog_FailedFiles_Template, Converter.PrettyNumberConverter(ProgressStatus.Files[FileObject.CopyResult.Error].Count)));
      if (ProgressStatus.Files[FileObject.CopyResult.FileWasDeleted].Count > 0)
        errors.Add(string.Format(Resources.ProgressDialog_MissingFiles_Template, Converter.PrettyNumberConverter(ProgressStatus.Files[FileObject.CopyResult.FileWasDeleted].Count),
          Converter.ConvertBytes((ulong)ProgressStatus.Files[FileObject.CopyResult.FileWasDeleted].Length, 2)));
      if (ProgressStatus.Files[FileObject.CopyResult.FileIsLocked].Count > 0)
        errors.Add(string.Format(Resources.ProgressDialog_LockedFiles_Template, Converter.PrettyNumberConverter(ProgressStatus.Files[FileObject.CopyResult.FileIsLocked].Count)));
      // Skipped files come from SkippedFiles, not from the Files map, and carry no size.
      if (ProgressStatus.SkippedFiles.Count > 0)
        errors.Add(string.Format(Resources.ProgressDialog_SkippedFiles_Template, Converter.PrettyNumberConverter(ProgressStatus.SkippedFiles.Count)));

      // A single entry goes in without a joiner; two or more are joined with the localized
      // separator template.
      if (errors.Count == 1) return string.Format(template, errors[0]);
      // The backup separator resource is shared by the backup, sync and restore summaries.
      if (errors.Count > 1) return string.Format(template, string.Join(Resources.ProgressDialog_Backup_AlreadyExistingOrMissingFiles_Template, errors));
      return "";
    }


    /// <summary>
    /// String with the number and total size in [B, kB, MB, GB] of successfully restored files out
    /// of all files, or empty string if no file was restored.
    /// </summary>
    public string ProgressStatusText_Restore_Total
    {
      get
      {
        if (ProgressStatus.Files[FileObject.CopyResult.Success].Count <= 0) return "";

        return string.Format(Resources.ProgressDialog_Restore_Total_Template,
          Converter.PrettyNumberConverter(ProgressStatus.Files[FileObject.CopyResult.Success].Count),
          Converter.ConvertBytes((ulong)ProgressStatus.Files[FileObject.CopyResult.Success].Length, 2),
          Converter.PrettyNumberConverter(ProgressStatus.TotalFiles.Count),
          Converter.ConvertBytes((ulong)ProgressStatus.TotalFiles.Length, 2));
      }
    }

    /// <summary>
    /// String with failed files and already existing files (and their size), or empty string if there
    /// are no such files
    /// </summary>
    public string ProgressStatusText_Restore_Failed_Summary
    {
      get
      {
        // Restore reports already existing files in place of the missing, locked and skipped files
        // of backup and sync.
        List<string> errors = [];

        if (ProgressStatus.Files[FileObject.CopyResult.Error].Count > 0)
          errors.Add(string.Format(Resources.ProgressDialog_FailedFiles_Template, Converter.PrettyNumberConverter(ProgressStatus.Files[FileObject.CopyResult.Error].Count)));

        if (ProgressStatus.Files[FileObject.CopyResult.FileAlreadyExists].Count > 0)
          errors.Add(string.Format(Resources.ProgressDialog_AlreadyExistingFiles_Template, Converter.PrettyNumberConverter(ProgressStatus.Files[FileObject.CopyResult.FileAlreadyExists].Count),
            Converter.ConvertBytes((ulong)ProgressStatus.Files[FileObject.CopyResult.FileAlreadyExists].Length, 2)));

        if (errors.Count == 1) return string.Format(Resources.ProgressDialog_Restore_Failed_Summary_Template, errors[0]);
        if (errors.Count > 1)
          return string.Format(Resources.ProgressDialog_Restore_Failed_Summary_Template, string.Join(Resources.ProgressDialog_Backup_AlreadyExistingOrMissingFiles_Template, errors));
        return "";
      }
    }

    // ---------------------------------------


    public ProgressStatusVM(ProgressStatus progressStatus)
    {
      ProgressStatus = progressStatus;
    }
  }
}
