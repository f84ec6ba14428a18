using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelsaRa.AutoBackup.LibEngine.DataStructures;
using MelsaRa.AutoBackup.LibEngine.Logic;
using MelsaRa.AutoBackup.LibEngine.Support;
using MelsaRa.AutoBackup.LibEngine.Sync;
using MelsaRa.Shared.Lib.Base.FileEx;
using MelsaRa.Shared.Lib.Base.Support;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic
{
    public class RestoreEngine : Engine
    {
        private BackupSetList BackupSetsToRestore;

        private DateTime RestoreStartTime;

        public FileObject FilesToRestore { get; private set; }

        /// <summary>
        /// Timestamp of the backup, usually BackupSetsToRestore[0].CreationTime.
        /// </summary>
        public DateTime BackupTimeStamp { get; private set; }

        /// <summary>
        /// Optional archive source for the restore. Each file's Restore()
        /// reads its bytes through this source.
        /// </summary>
        public ArchiveSource Archive { get; set; }

        protected override RunIssueLog IssueLog => Issues;

        private string RestoreTargetPath = "";

        public RestoreEngine() : base()
        {
        }

        /// <summary>
        /// This version of Restore does not check any timestamps and so on.
        /// It's basically restores every file in the list
        /// </summary>
        /// <param name="backupSetsToRestore"></param>
        public void InitRestore(BackupSetList backupSetsToRestore)
        {
            this.BackupSetsToRestore = backupSetsToRestore;
            if (BackupSetsToRestore != null && BackupSetsToRestore.Count > 0)
            {
                // use the creation time of the first set as the timestamp for the restore
                // this should be the last backup run...
                BackupTimeStamp = BackupSetsToRestore[0].CreationTime;
            }

            GetFilesToRestore();
        }

        /// <summary>
        /// Initialize a restore from an already built selection tree and a point in time.
        /// </summary>
        /// <param name="filesToRestore">Restore selection tree. Null is treated as empty.</param>
        /// <param name="pointInTime">Timestamp of the restored state.</param>
        /// <param name="archiveRootForLog">Friendly "where did this restore come from" string for the log.</param>
        public void InitRestoreFromPairArchive(FileObject filesToRestore, DateTime pointInTime, string archiveRootForLog = null)
        {
            // A null selection becomes an empty tree, so the loop in ExecuteRestore simply finds
            // nothing to restore.
            this.FilesToRestore = filesToRestore ?? new FileObject();
            this.BackupTimeStamp = pointInTime;
            // Replaces any source path set by an earlier InitRestore call. A null value is logged
            // as an empty string.
            this.BackupSetSourcePath = archiveRootForLog;
        }

        public void SetTargetPath(string targetPath)
        {
            RestoreTargetPath = targetPath;
        }

        /// <summary>
        /// This is a test function to start the engine in a console window and not in a separate thread.
        /// </summary>
        public bool RunSync()
        {
            return ExecuteRestore(RestoreTargetPath);
        }

        private void GetFilesToRestore()
        {
            FilesToRestore = new FileObject();

            // Throws if InitRestore was given a null list, since the count check above guards only
            // the timestamp.
            foreach (BackupSet oneBackupSet in BackupSetsToRestore)
            {
                BackupSetList bsl = new BackupSetList();
                // Each backup set adds one subtree under a fresh root, so several sets restore
                // side by side in list order.
                FilesToRestore.Children.Add(bsl.GetListOfFilesToRestore(oneBackupSet));
                // Overwritten on every pass, so the log and the report name only the last set's
                // root path as the source.
                BackupSetSourcePath = oneBackupSet.RootPath;
            }
        }
        /// <summary>
        /// Friendly "where did the restore pull from" string for the log.
        /// Set either from <see cref="InitRestore(BackupSetList)"/>
        /// (the backup sets' RootPath) or from
        /// <see cref="InitRestoreFromPairArchive"/> (caller-supplied label).
        /// </summary>
        private string? BackupSetSourcePath { get; set; }


        protected override void _RunAsync_Worker(object? sender, System.ComponentModel.DoWorkEventArgs doWorkEventArgs)
        {
            if (doWorkEventArgs == null)
            {
                throw new ArgumentNullException(nameof(doWorkEventArgs));
            }

            // `false` means the user cancelled.
            var result = ExecuteRestore(RestoreTargetPath);
            // A false result means the user cancelled. Real errors propagate as exceptions
            // instead.
            if (!result)
            {
                doWorkEventArgs.Cancel = true;
                return;
            }
        }

        public RunIssueLog Issues { get; } = new();

        private long GetBytesCopied()
            => ProgressStatusAllFolders.FilesLength + ProgressStatusAllFolders.BytesCopiedOfCurrentFile;

        private long GetTotalBytesToBeCopied()
            => ProgressStatusAllFolders.TotalFiles.Length;

        ///--------------------------------------------------------------------
        /// Restores the given files to the new path given by the user
        ///--------------------------------------------------------------------
        private bool ExecuteRestore(string restoreTargetPath)
        {
            ResetCancel();
            // Keeps the system awake until the method returns, including on cancel or an
            // exception.
            using var keep = new Windows.KeepSystemAwake();

            // Report the backup content for the progress bar
            var stats = new DataStructures.FileStats();

            try
            {
                // Reset the progress status for this run.
                this.ProgressStatusAllFolders = new ProgressStatus
                {
                    RestoreTargetPath = restoreTargetPath,
                    LiveIssues = Issues,
                };

                // Remember the start time of the restore
                this.RestoreStartTime = DateTime.Now;

                // Issues is a single instance that LiveIssues points to, so it is cleared rather
                // than replaced, keeping the reference valid.
                Issues.Clear();

                // Init the log subsystem and create the log file, only when app logging is enabled.
                this.Log = Configuration.AppConfig.Settings.AppLogEnabled ? new LogLocalized() : null;
                if (this.Log != null)
                {
                    string logFilename = Path.Combine(restoreTargetPath, DataStructures.FilesAndFolders.GetRestoreLogFilename(RestoreStartTime));
                    // The log file is created inside the restore target, so the target path must
                    // be usable before logging starts.
                    Log?.Initialize(logFilename, DataStructures.FilesAndFolders.GetRestoreLogFilename(RestoreStartTime));

                    // Save the log path for the backup report dialog at the end.
                    ProgressStatusAllFolders.LogFilename = logFilename;
                }

                // Initialize the time-log
                this.ProgressStatusAllFolders.TimeLog = new Support.TimeLog
                {
                    GetByteCopiedCallback = GetBytesCopied,
                    GetTotalBytesToBeCopiedCallback = GetTotalBytesToBeCopied,
                    GetBytesReadCallback = () => { return this.ProgressStatusAllFolders.BytesRead; },
                    GetBytesWrittenCallback = () => { return this.ProgressStatusAllFolders.BytesWritten; },
                };
                this.ProgressStatusAllFolders.TimeLog.Start();

                // Create the main target folder if it doesn't exist already.
                if (!FileOps.DirectoryExists(restoreTargetPath))
                {
                    CreateDirectorySafe(restoreTargetPath);

                    Shared.Lib.Base.Logging.Internals.Log?.Debug("{0}: folder created", restoreTargetPath);
                }

                // The totals count only enabled children, so the progress summary leaves out
                // deselected items.
                stats.Count += this.FilesToRestore.ChildrenCountEnabled;
                stats.Length += this.FilesToRestore.ChildrenLengthEnabled;

                // Log the start of the restore
                Log?.RestoreStart(BackupSetSourcePath ?? "", restoreTargetPath);

                // Report the summary
                ReportRestore(stats);

                // Start the main work: restore the given files to the new target path.
                var dirsToRestore = new Stack<FileObject>();
                dirsToRestore.Push(FilesToRestore);
                while (dirsToRestore.Count > 0)
                {
                    // ToArray snapshots the children, so changes to the child list during a
                    // restore cannot break this loop. Because a stack is used, subfolders are
                    // visited after all of their parent's direct children and in reverse order of
                    // pushing.
                    foreach (var oneFile in dirsToRestore.Pop().Children.ToArray())
                    {
                        WaitIfPaused();

                        if (IsCancelRequested)
                        {
                            Log?.RestoreCanceledByUser(oneFile.FullPath);
                            // Returning false makes the worker set Cancel. The finally block still
                            // stops the time log and writes the finish entry, but no report is
                            // saved for a cancelled run.
                            return false;
                        }

                        // Folders & sub-root need a Child list, so push before checkbox may be disabled.
                        if (oneFile.IsFolderOrRoot)
                        {
                            // Folders are pushed whether or not they are enabled, so enabled files
                            // below a disabled folder are still restored.
                            dirsToRestore.Push(oneFile);
                        }

                        if (oneFile.IsEnabled)
                        {
                            if (!oneFile.IsFolderOrRoot)
                            {
                                // Update progress bar & text
                                ReportRestoreFileStart(oneFile, restoreTargetPath);
                            }

                            // Restore file; test for root just to be sure.
                            if (!oneFile.IsRoot)
                            {
                                RestoreFileSafe(oneFile, restoreTargetPath);
                            }

                            if (!oneFile.IsFolderOrRoot)
                            {
                                ReportRestoreFileFinish(oneFile, restoreTargetPath);
                            }
                        }
                    }
                }

                // Write the per-run report for restore too, so a restore that
                // skipped files is auditable afterwards.
                WriteRestoreReport(restoreTargetPath);

                return true;
            }
            catch (UserCanceledException)
            {
                return false;
            }
            catch
            {
                throw;
            }
            finally
            {
                // Stop the time-log
                this.ProgressStatusAllFolders.TimeLog.Stop();

                // This runs on every exit path. If the failure happens before the time log is
                // assigned, TimeLog is still null here.
                Log?.RestoreFinished(this.ProgressStatusAllFolders.Files);
            }

        }

        // (Re-)create the restore target folder, with the missing-drive retry
        // dialog as the outer loop.
        private void CreateDirectorySafe(string restoreTargetPath)
        {
            bool folderFixed = false;

            do
            {
                try
                {
                    FileOps.CreateDirectory(restoreTargetPath);
                    folderFixed = true;
                }
                catch (Exception e) when (e is DirectoryNotFoundException || e is IOException)
                {
                    // The configured target (or its drive) can't be reached
                    // -ask the user to fix and retry. Cancel aborts the restore.
                    string errPath;
                    if (e is DirectoryNotFoundException)
                    {
                        // If the whole drive is missing, the dialog shows the target path rather
                        // than the deeper path taken from the exception.
                        errPath = DataStructures.DiskDrive.IsDriveMissing(new FileInfo(restoreTargetPath))
                            ? restoreTargetPath
                            : (e as DirectoryNotFoundException).GetPath();
                    }
                    else
                    {
                        errPath = DataStructures.DiskDrive.IsDriveMissing(new FileInfo(restoreTargetPath))
                            ? restoreTargetPath
                            : (e as IOException).GetPath();
                    }

                    // When errors are ignored, the catch ends without a break, so folderFixed
                    // stays false. The next pass must also fail before this branch is reached,
                    // meaning the directory create is retried without any limit.
                    if (!IgnoreFurtherErrors)
                    {
                        this.ProgressStatusAllFolders.TimeLog.Stop();

                        Engine.MissingDriveResult result = ReportIOError(errPath);
                        // A cancel is reported as a UserCanceledException, which ExecuteRestore
                        // turns into a false result.
                        if (result == MissingDriveResult.Cancel) { Log?.BackupCanceledByUser(errPath); throw new UserCanceledException(); }
                        // The break leaves the loop with the folder still not created. The restore
                        // then goes on, and each file write may fail on its own.
                        if (result == MissingDriveResult.IgnoreAll) { IgnoreFurtherErrors = true; break; }
                        if (result == MissingDriveResult.Retry) { this.ProgressStatusAllFolders.TimeLog.Continue(); continue; }
                        break;
                    }
                }
            } while (!folderFixed);
        }
        // Restore a single file (folder too). Retries on missing-drive errors
        // according to the user's answer in the retry dialog.
        private void RestoreFileSafe(FileObject file, string restoreTargetPath)
        {
            bool fixedFile = false;
            // Set after the first failed attempt; a second failure skips the file,
            // which is logged and noted for the report.
            bool flagSkipNextMiss = false;

            do
            {
                try
                {
                    // flagSkipNextMiss starts false. After a Retry, or after a failure while
                    // errors are being ignored, it is passed as true so the next attempt skips its
                    // checks and only restores the file.
                    file.Restore(restoreTargetPath, RestoreStartTime, flagSkipNextMiss, ReportRestoreFileProgessCallback, Archive);
                    fixedFile = true;
                }
                catch (UserCanceledException)
                {
                    throw;
                }
                catch (System.OperationCanceledException)
                {
                    // The fetch of the file was cancelled
                    throw new UserCanceledException("Restore cancelled while a file was being fetched.");
                }
                catch (Exception e)
                {
                    // Derive the offending path for the retry dialog.
                    string errPath = "";
                    Log?.ErrorDuringRestore(file, e);
                    // File not found
                    if (e is FileNotFoundException fnfE)
                    {
                        errPath = fnfE.FileName;
                    }
                    // Directory not found
                    else if (e is DirectoryNotFoundException dnfE)
                    {
                        errPath = dnfE.GetPath();
                    }
                    // Can't read or write file
                    else if (e is IOException ioE)
                    {
                        errPath = ioE.GetPath();
                        // For general I/O errors only the drive root is shown, because the retry
                        // dialog is about a missing drive, not one file.
                        errPath = Path.GetPathRoot(errPath);
                    }
                    // Any other failure can't be cured by a drive dialog -skip this file,
                    // keep restoring the rest, and note it for the report.
                    else
                    {
                        Shared.Lib.Base.Logging.Internals.Log?.Warning(
                            "Restoring '{0}' failed and was skipped: {1}", file?.FullPath ?? "?", e.Message);
                        NoteRestoreIssue(file, e);
                        break;
                    }

                    // With IgnoreFurtherErrors set, no dialog is shown. The file gets exactly one
                    // more attempt and is then noted as an issue.
                    if (!IgnoreFurtherErrors)
                    {
                        this.ProgressStatusAllFolders.TimeLog.Stop();

                        Engine.MissingDriveResult result = ReportIOError(errPath ?? "");
                        if (result == MissingDriveResult.Cancel) {  Log?.BackupCanceledByUser(errPath ?? ""); throw new UserCanceledException(); }
                        // IgnoreAll applies to the rest of this run, including later calls to
                        // CreateDirectorySafe, which then ends its loop after the first failure.
                        if (result == MissingDriveResult.IgnoreAll) { IgnoreFurtherErrors = true; NoteRestoreIssue(file, e); break; }
                        // The time log is stopped while the dialog is open and restarted only on
                        // Retry, so time spent waiting on the user is not counted.
                        if (result == MissingDriveResult.Retry) { this.ProgressStatusAllFolders.TimeLog.Continue(); flagSkipNextMiss = true; continue; }
                        // Any answer other than Cancel, IgnoreAll or Retry skips just this file.
                        NoteRestoreIssue(file, e);  // skip this file
                        break;
                    }
                       
                    if (flagSkipNextMiss)
                    {
                        // Second failure in a row: give up on this file.
                        NoteRestoreIssue(file, e);
                        break;
                    }

                    // Next round, short-circuit all checks and just try to restore the file.
                    flagSkipNextMiss = true;
                }
            } while (!fixedFile);
        }


        /// <summary>
        /// Record one file the restore couldn't recover (skipped after a failure or
        /// a user decision) into the per-run report.
        /// </summary>
        private void NoteRestoreIssue(FileObject? file, Exception ex)
        {
            Issues.Add(new RunIssue
            {
                RelativePath = file?.FullPath ?? "",
                FullPath = file?.FullPath ?? "",
                Bytes = file?.Length ?? 0,
                Reason = FileFailure.ReasonOf(ex),
                Message = ex?.Message ?? "",
            });
        }

        // Save the per-run restore report.
        // Best-effort - a failure to write the report must never fail an
        // otherwise-successful restore.
        private void WriteRestoreReport(string restoreTargetPath)
        {
            try
            {
                var report = new RunReport
                {
                    Kind = RunReportKind.Restore,
                    // Restore has no sync pair.
                    PairId = Guid.Empty,
                    Outcome = (Issues.HasAny || ProgressStatusAllFolders.Files[FileObject.CopyResult.Error].Count > 0)
                        ? SyncPair.LastRunOutcomeEnum.CompletedWithErrors
                        : SyncPair.LastRunOutcomeEnum.Success,
                    Started = RestoreStartTime,
                    Finished = DateTime.Now,
                    Destination = restoreTargetPath,
                    PlannedCount = ProgressStatusAllFolders.TotalFiles.Count,
                    PlannedBytes = ProgressStatusAllFolders.TotalFiles.Length,
                    IssueCount = Issues.TotalCount,
                    IsTruncated = Issues.IsTruncated,
                };
                if (!string.IsNullOrEmpty(BackupSetSourcePath))
                {
                    report.Sources.Add(BackupSetSourcePath);
                }
                foreach (var issue in Issues.Items)
                {
                    report.AddIssue(issue);
                }
                report.ResolveLockingApps();

                // Save may return null, and then no report path is offered for the run.
                var reportFilePath = RunReportStore.Save(report);
                if (reportFilePath != null)
                {
                    ProgressStatusAllFolders.ReportFiles.Add(reportFilePath);
                }
            }
            catch (Exception e)
            {
                Shared.Lib.Base.Logging.Internals.Log?.Warning(
                    "Could not write the restore report: {0}", e.Message);
            }
        }
    }
}
