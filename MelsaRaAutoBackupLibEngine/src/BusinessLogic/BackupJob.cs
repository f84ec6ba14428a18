/*
 * Holds one backup source, a file or a folder, and scans it for items that still need backing up.
 * ScanForChangedItems runs under a lock. It first builds an exclusion list from other enabled
 * jobs, then merges every earlier backup of this job's ID into one set. It then walks the source,
 * drops items rejected by attributes, size, exclusion rules, online-only cloud state, file groups
 * or a prior backup, and stores the resulting tree in ChangedItems. Progress goes to
 * ReportScanFile when set, otherwise to Worker. ResetChangedFiles clears the results, so the job
 * must be scanned again before it counts as ready.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using MelsaRa.Shared.Lib.Base.FileEx;
using MelsaRa.Shared.Lib.Base.Support;
using Logging = MelsaRa.Shared.Lib.Base.Logging;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;

/// <summary>
/// A complete backup containing all changes. It may spread multiple backup sets depending on the actual size.
/// </summary>
[Serializable]
public class BackupJob : Base<BackupJob>
{
    /// <summary>
    /// Starts empty, so Init("") leaves it unchanged and skips UpdateSourceType, and SourceType
    /// stays None.
    /// </summary>
    private string _Source = "";
    private bool _Enabled = true;

    /// <summary>
    /// Serializes ScanForChangedItems calls on the same job, because each scan rewrites
    /// OtherBackupsToExclude, the online-only counters and ChangedItems.
    /// </summary>
    private readonly object ScanForChangedItemsLock = new();
    /// <summary>
    /// Cleared and rebuilt at the start of every scan from the other enabled jobs, then consulted
    /// by IsFileObjectExcluded for each file and folder.
    /// </summary>
    private readonly DataStructures.ExcludedFileObjectCollection OtherBackupsToExclude = new();

    /// <summary>
    /// Reset at the start of each scan and by ResetChangedFiles. Raised only for online-only files
    /// whose extension matches this job's file groups.
    /// </summary>
    private long _onlineOnlyCount = 0;
    private long _onlineOnlyLength = 0;

    public BackupJob() : base()
    {
        Init();
    }

    public BackupJob(string source = "")
    {
        Init(source);
    }

    private void Init(string source = "")
    {
        Source = source;
        // Every constructed job gets a fresh, non-null Target.
        Target = new DataStructures.DrivePath();
    }

    public string Source
    {
        get => _Source;
        set
        {
            // Assigning the same path again does not query the file system, so SourceType keeps
            // the value from the last real change.
            if (value != _Source)
            {
                _Source = value;
                UpdateSourceType();
            }
        }
    }
    public string Comment { get; set; } = "";
    public bool Enabled { get => _Enabled; set => _Enabled = value; }
    public DataStructures.DrivePath Target { get; set; }
    public bool IncludeSubfolders { get; set; } = true;
    [System.Xml.Serialization.XmlArray] public List<Guid> FileGroupIDs { get; set; } = [];

    /// <summary>
    /// This is the cached list of previous backups (if any).
    /// </summary>
    [System.Xml.Serialization.XmlIgnore] public BackupSetList BackupSetList { get; } = new();

    public enum Type
    {
        None,
        File,
        Folder,
    }

    [System.Xml.Serialization.XmlIgnore] public Type SourceType { get; set; } = Type.None;
    public bool IsFile => SourceType == Type.File;
    public bool IsFolder => SourceType == Type.Folder;
    public string SourcePath { get => Source; }

    [System.Xml.Serialization.XmlIgnore]
    public string SourcePathForSorting
    {
        get
        {
            // The prefix digit orders the sort. Library folders inside the user profile get "0",
            // other library folders get "1", and everything else gets "2". For example, a
            // non-library "D:\Data" sorts as "2D:\Data", after all library folders.
            if (!DefaultBackupFolders.IsLibraryFolder(SourcePath))
            {
                return "2" + SourcePath;
            }
            return (DefaultBackupFolders.IsPathInUserProfile(SourcePath) ? "0" : "1") + SourcePath;
        }
    }

    public string DisplayPath
    {
        get
        {
            return DefaultBackupFolders.GetDisplayName(SourcePath);
        }
    }

    /// <summary>
    /// Static, so every job reads the one globally configured backup target.
    /// </summary>
    public static string TargetPath { get => MelsaRa.AutoBackup.LibEngine.Configuration.AppConfig.Settings.Target.Path; }

    public string GetFile => IsFile ? Path.GetFileName(Source) : "";

    public void GetAllBackups()
    {
        // Fills the cached BackupSetList with the backup sets stored under the global target for
        // this job's ID.
        BackupSetList.GetBackupSet(TargetPath, ID);
    }

    /// <summary>
    /// These four values are null until a scan has produced ChangedItems, and become null again
    /// after ResetChangedFiles.
    /// </summary>
    public long? ChangedFilesCount => ChangedItems != null ? ChangedItems.FileCount : null;
    public long? ChangedFilesCountEnabled => ChangedItems != null ? ChangedItems.FileCountEnabled : null;
    public long? ChangedFilesLength => ChangedItems != null ? ChangedItems.FileLength : null;
    public long? ChangedFilesLengthEnabled => ChangedItems != null ? ChangedItems.FileLengthEnabled : null;

    private void UpdateSourceType()
    {
        // Files are checked before folders. A path that exists as neither, including the empty
        // string, gives None. The result reflects the file system at the moment Source was set.
        if (FileOps.Exists(Source))
        {
            SourceType = Type.File;
        }
        else if (FileOps.DirectoryExists(Source))
        {
            SourceType = Type.Folder;
        }
        else
        {
            SourceType = Type.None;
        }
    }
    #region Equals, GetHashCode
    /// <summary>
    /// Two null operands compare equal. A null and a non-null operand compare unequal, because
    /// Equals(null) returns false.
    /// </summary>
    public static bool operator ==(BackupJob a, BackupJob b)
    {
        // If left hand operand is not null then
        // call normal comparison
        if ((object)a != null)
            return a.Equals(b);
        // If Left hand operand is null, then just compare
        // the right hand operand reference
        // which will return true if its also NULL
        // else false
        return (object)b == null || b.Equals(a);
    }

    public static bool operator !=(BackupJob a, BackupJob b) => !(a == b);

    /// <summary>
    /// Jobs are equal when their ID and Source match, which is what the scan uses to skip itself
    /// among the configured jobs.
    /// </summary>
    public bool Equals(BackupJob? backupJob)
    {
        if (backupJob is null)
        {
            return false;
        }

        return this.ID == backupJob.ID
            && this.ID == backupJob.ID
            && Source == backupJob.Source;
    }

    public override bool Equals(object? obj) => Equals(obj as BackupJob);
    public override int GetHashCode()
    {
        // Mixes the same fields Equals compares, ID and Source, so equal jobs produce equal hash
        // codes.
        int hashCode = -427631232;
        hashCode = hashCode * -1521134295 + EqualityComparer<Guid>.Default.GetHashCode(ID);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Source);
        hashCode = hashCode * -1521134295 + EqualityComparer<Guid>.Default.GetHashCode(ID);
        return hashCode;
    }
    #endregion

    [System.Xml.Serialization.XmlIgnore]
    public BackgroundWorker? Worker { get; set; } = null;

    // If this is set, then this action is used instead of progress edit calls to the bgworker.
    [System.Xml.Serialization.XmlIgnore]
    public Action<FileObject>? ReportScanFile { get; set; } = null;

    [System.Xml.Serialization.XmlIgnore]
    public bool AtLeastOneValidFileFound { get; set; } = false;

    [System.Xml.Serialization.XmlIgnore]
    public BackupFolder? ChangedItems { get; set; } = null;

    /// <summary>
    /// These are cloud files that, during the last scan of this job, were found to be
    /// online-only and excluded from the list of files to back up.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public long OnlineOnlyFilesCount => _onlineOnlyCount;

    [System.Xml.Serialization.XmlIgnore]
    public long OnlineOnlyFilesLength => _onlineOnlyLength;

    /// <summary>We use this for informational purpose only when a job finishes in the Backup UI.</summary>
    [System.Xml.Serialization.XmlIgnore]
    public bool IsCloudLocation => CloudFiles.IsInCloudSyncedLocation(SourcePath);

    /// <summary>
    /// Only backup jobs that have scanned for changed items will be treated as candidates for running a backup for this source path.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public bool IsScanForChangedItemsCompleted { get; private set; } = false;

    public void ScanForChangedItems()
    {
        // Only one scan of this job runs at a time, and a second caller waits for the first to
        // finish.
        lock (ScanForChangedItemsLock)
        {
            try
            {
                Logging.Internals.Log?.Debug($"ScanForChangedItems: ID:{ID}, Source:{SymbolicLinks.GetTarget(Source)}");

                var startTime = DateTime.Now;
                // Counters are zeroed before the walk so they describe only this scan.
                _onlineOnlyCount = 0;
                _onlineOnlyLength = 0;

                OtherBackupsToExclude.Clear();
                // Any other enabled job whose Source string is longer than this one is added as an
                // excluded folder. For example, with this source "C:\Users\A" and another job on
                // "C:\Users\A\Docs", the Docs folder is left to that other job. The test compares
                // lengths only.
                foreach (var backupJob in MelsaRa.AutoBackup.LibEngine.Configuration.AppConfig.Settings.BackupJobs.FindAll(p => p.Enabled == true))
                {
                    // Uses the overloaded ==, so this job is skipped by matching ID and Source.
                    if (backupJob == this)
                        continue;

                    if (backupJob.Source.Length > Source.Length)
                        OtherBackupsToExclude.AddFolder(backupJob.Source);
                }

                // The merged set lets the walk skip files already present, unchanged, in an
                // earlier backup.
                var existingBackupSet = ReadAllPreviousBackups(this.ID);

                // Throws InvalidSourceException when the source is neither a file nor a folder. In
                // that case ChangedItems keeps its previous value.
                ChangedItems = ScanBackupItems(existingBackupSet);

                // Folders are always added during the walk, so empty ones are only pruned here,
                // when the configuration turns off empty folders.
                if (!MelsaRa.AutoBackup.LibEngine.Configuration.AppConfig.Settings.CreateEmptyFolders)
                {
                    ChangedItems.RemoveEmptyFolders();
                }


                // Statistics are recorded before the cancellation check. A canceled walk, which
                // returns normally with a partial tree, still stores ChangedItems and its
                // statistics before UserCanceledException is thrown.
                MelsaRa.AutoBackup.LibEngine.Configuration.AppConfig.Settings.Statistics.AddScanResult(this, startTime);

                if ((Worker != null) && Worker.CancellationPending == true)
                {
                    throw new UserCanceledException();
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Runs on success, cancellation and failure alike, so the flag only says a scan
                // attempt has ended.
                IsScanForChangedItemsCompleted = true;
            }
        }
    }

    /// <summary>
    /// This can be used to reset the name and selection states of Changed Files when e.g. File groups has changed.
    /// </summary>
    public void ResetChangedFiles()
    {
        // Also clears the online-only counters so they don't describe a scan whose results were
        // discarded.
        IsScanForChangedItemsCompleted = false;
        ChangedItems = null;
        _onlineOnlyCount = 0;
        _onlineOnlyLength = 0;
    }

    /// <summary>
    /// Read all previous backups into one <see cref="BackupSet"/>.
    /// </summary>
    /// <param name="sourceID"></param>
    /// <returns></returns>
    private static BackupSet ReadAllPreviousBackups(Guid sourceID)
    {
        // Uses a new local list rather than the cached BackupSetList property, so that cache is
        // left untouched.
        BackupSetList existingBackupSetList = [];

        existingBackupSetList.GetBackupSet(TargetPath, sourceID: sourceID);
        
        // Combines all backup sets found for this source ID into the single set DoesItemExist
        // searches.
        var existingBackupSet = existingBackupSetList.MergeBackupsIntoOneSet(sourceID);
        return existingBackupSet;
    }

    /// <summary>
    /// This is the starting point for recursively processing a source's full file and folder list.
    /// </summary>
    /// <param name="existingBackupSet">If not null, and a file already exists here, it will not be added twice for backup.</param>
    /// <returns>Returns the scanned items of the source.</returns>
    private BackupFolder ScanBackupItems(BackupSet existingBackupSet)
    {
        // Chooses the scan path from the current file system state rather than SourceType. If the
        // source is neither a file nor a folder, the job is disabled and InvalidSourceException is
        // thrown.
        if (FileOps.Exists(Source))
        {
            Logging.Internals.Log?.Debug($"Scanning file: {Source}");
            
            return ScanSourceFile(Source);
        }
        else if (FileOps.DirectoryExists(Source))
        {
            Logging.Internals.Log?.Debug($"Scanning folder: {Source}");

            return ScanSourceFolder(existingBackupSet);
        }

        // Problematic target. 
        Enabled = false;
        throw new InvalidSourceException(Source);
    }

    private static BackupFolder ScanSourceFile(string sourcePath)
    {
        // A single-file source is wrapped in a synthetic root folder named after the file's own
        // path. No attribute, size, exclusion, cloud, file-group or prior-backup filter is
        // applied.
        var backupItem = new FileObject(sourcePath);
        var backupFolder = new BackupFolder(sourcePath);
        backupFolder.Root = new FileObject()
        {
            Name = sourcePath,
            IsFolder = true,
        };
        backupFolder.Root.Children.Add(backupItem);

        return backupFolder;
    }

    private BackupFolder ScanSourceFolder(BackupSet existingBackupSet)
    {
        // Symbolic links are resolved first, and the root is named after the resolved path, so all
        // scanned items sit under the real location.
        var resolvedSource = SymbolicLinks.GetTarget(Source)!;
        var backupFolder = new BackupFolder(resolvedSource)
        {
            Root = new FileObject()
            {
                Parent = null,
                Name = resolvedSource,
                IsFolder = true,
            }
        };

        ScanSourceFolder(backupFolder.Root, existingBackupSet);

        return backupFolder;
    }

    /// <summary>
    /// Recursively adds items to BackupFolder.
    /// </summary>
    /// <param name="currentItem"></param>
    /// <param name="existingBackupSet"></param>
    /// <returns>False if canceled.</returns>
    private bool ScanSourceFolder(FileObject currentItem, BackupSet existingBackupSet)
    {
        // The long-path prefix lets DirectoryInfo reach deep paths. The folder is tested with a
        // trailing separator and with the target path, so an excluded folder, or the backup target
        // itself, is skipped along with everything below it, while the walk still continues
        // elsewhere.
        var directoryInfo = new DirectoryInfo(FileOps.PrependMaxPathPrefix(currentItem.FullPath));

        if (IsFileObjectExcluded(FileOps.AddMissingDirectorySeparator(directoryInfo.FullName), targetPath: TargetPath))
            return true;

        #region Handle files in currentItem.Path
        try
        {
            // Files are handled before subfolders. Any error other than cancellation is logged and
            // ends this folder's file loop, but its subfolders are still scanned.
            var fileInfos = directoryInfo.GetFiles();

            foreach (var fileInfo in fileInfos)
            {
                if ((Worker != null) && Worker.CancellationPending == true)
                {
                    // A false result travels up through every recursive call and stops the whole
                    // walk.
                    return false; // User has canceled
                }

                // Filters run in a fixed order: attributes, size, exclusion rules, then
                // online-only state. A MaxFileSize of 0 means there is no upper limit.
                if (!MelsaRa.AutoBackup.LibEngine.Configuration.AppConfig.Settings.CopySystemFiles && ((fileInfo.Attributes & FileAttributes.System) == FileAttributes.System))
                    continue;

                if (!MelsaRa.AutoBackup.LibEngine.Configuration.AppConfig.Settings.CopyHiddenFiles && ((fileInfo.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden))
                    continue;

                if (fileInfo.Length < MelsaRa.AutoBackup.LibEngine.Configuration.AppConfig.Settings.MinFileSize)
                    continue;

                if (MelsaRa.AutoBackup.LibEngine.Configuration.AppConfig.Settings.MaxFileSize > 0 && fileInfo.Length > MelsaRa.AutoBackup.LibEngine.Configuration.AppConfig.Settings.MaxFileSize)
                    continue;

                if (IsFileObjectExcluded(fileInfo.FullName))
                    continue;

                #region always exclude online-only
                // Online-only files are checked before the file-group filter, and counted only if
                // their extension matches, so the totals cover just files this job would otherwise
                // back up.
                var cloudInfo = new DataStructures.CloudFileInfo(fileInfo);

                if (cloudInfo.IsAvailableOnlineOnly)
                {
                    // Track them for informational purpose.
                    if (MelsaRa.AutoBackup.LibEngine.Configuration.AppConfig.Settings.FileGroupObjects.IsFileExtensionMatching(FileGroupIDs, fileInfo.Extension))
                    {
                        _onlineOnlyCount++;
                        _onlineOnlyLength += fileInfo.Length;
                    }

                    continue;
                }
                #endregion

                // Built before the group and duplicate checks because DoesItemExist compares this
                // object, with its parent, name, length and write time, against the merged earlier
                // backups.
                var fileObject = new FileObject()
                {
                    Parent = currentItem,
                    Name = fileInfo.Name,
                    IsFolder = false,
                    Length = fileInfo.Length,
                    LastWriteTime = fileInfo.LastWriteTime,
                };

                if (!MelsaRa.AutoBackup.LibEngine.Configuration.AppConfig.Settings.FileGroupObjects.IsFileExtensionMatching(FileGroupIDs, fileInfo.Extension))
                    continue;

                // Don't add the file twice.
                if (DoesItemExist(existingBackupSet, fileObject))
                    continue;

                currentItem.Children.Add(fileObject);
                AtLeastOneValidFileFound = true;

                // ReportScanFile takes precedence, and the worker receives progress only when no
                // callback is set.
                if (ReportScanFile != null)
                {
                    ReportScanFile?.Invoke(fileObject);
                }
                else
                {
                    Worker?.ReportProgress(0, fileObject);
                }
            }

        }
        catch (UserCanceledException) { throw; }
        catch (Exception ex)
        {
            Logging.Internals.Log?.Debug(ex);
        }

        #endregion

        // With subfolders off, the recursion never starts, so only the files directly inside the
        // source are scanned.
        if (!IncludeSubfolders)
            return true;

        #region Handle subfolders in currentItem.Path
        try
        {
            var directories = directoryInfo.GetDirectories();

            foreach (var directory in directories)
            {
                if ((Worker != null) && Worker.CancellationPending == true)
                {
                    return false; // User has canceled
                }

                // Folders pass the same attribute and exclusion filters as files, and reparse
                // points rejected by ReparsePoints are skipped, but no size or file-group filter
                // applies.
                if (!MelsaRa.AutoBackup.LibEngine.Configuration.AppConfig.Settings.CopySystemFiles && ((directory.Attributes & FileAttributes.System) == FileAttributes.System))
                    continue;

                if (!MelsaRa.AutoBackup.LibEngine.Configuration.AppConfig.Settings.CopyHiddenFiles && ((directory.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden))
                    continue;

                if (ReparsePoints.ShouldSkipDir(directory))
                    continue;

                if (IsFileObjectExcluded(directory.FullName))
                    continue;

                var folderObject = new FileObject()
                {
                    Parent = currentItem,
                    Name = directory.Name,
                    IsFolder = true,
                    LastWriteTime = directory.LastWriteTime,
                };

                // The folder is added before recursing, so it stays in the tree even if nothing
                // inside it qualifies, until RemoveEmptyFolders prunes it.
                currentItem.Children.Add(folderObject);

                AtLeastOneValidFileFound = true;

                // Recursively add all sub folders.
                if (!ScanSourceFolder(folderObject, existingBackupSet))
                    return false;
            }
        }
        catch (UserCanceledException) { throw; }
        catch (Exception ex)
        {
            // An error while listing or walking subfolders is logged, and the scan still reports
            // success for this level.
            Logging.Internals.Log?.Debug(ex);
        }
        #endregion

        return true;
    }

    public bool DoesItemExist(BackupSet backupSet, FileObject itemToSearch)
    {
        // A null set is rejected here, while the private overload treats null trees as no match.
        if (backupSet == null)
        {
            throw new ArgumentNullException(nameof(backupSet));
        }

        // Searches each merged backup folder's root tree and stops at the first match.
        foreach (var folder in backupSet.BackupFolderList)
        {
            if (DoesItemExist(folder.Root, itemToSearch))
                return true;
        }

        return false;
    }

    private bool DoesItemExist(FileObject tree, FileObject itemToSearch)
    {
        if (tree == null || itemToSearch == null)
            return false;

        foreach (var child in tree.Children)
        {
            // A match needs both the same FullPath and a positive CheckIdentity. A file at the
            // same path whose identity check fails is treated as changed and backed up again.
            if (itemToSearch.FullPath == child.FullPath && itemToSearch.CheckIdentity(child))
                return true;

            if (child.IsFolder)
            {
                try
                {
                    // Only descends into folders whose Path is a prefix of the searched item's
                    // Path, which prunes unrelated branches. For example, a child with Path "C:\A"
                    // is entered for an item with Path "C:\A\B", while "C:\X" is skipped.
                    if (itemToSearch.Path.Length >= child.Path.Length && child.Path == itemToSearch.Path[..child.Path.Length])
                    {
                        if (DoesItemExist(child, itemToSearch))
                            return true;
                    }
                }
                catch (Exception ex)
                {
                    Logging.Internals.Log?.Debug(ex);
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Test whether it matches any excluded types.
    /// </summary>
    /// <param name="filePath"></param>
    /// <returns></returns>
    private bool IsFileObjectExcluded(string filePath, string? targetPath = null)
    {
        // The long-path prefix is stripped so every rule below compares plain paths.
        filePath = FileOps.RemoveMaxPathPrefix(filePath);

        if (DefaultExclusionRuleset.IsMatch(filePath))
            return true;

        if (MelsaRa.AutoBackup.LibEngine.Configuration.AppConfig.Settings.ExcludedFileObjects.Exists(filePath))
            return true;

        // Cloud-folder exclusions apply only when the job's own source is not in a cloud-synced
        // location, so a job that targets a cloud folder can still scan it.
        if (!IsCloudLocation && MelsaRa.AutoBackup.LibEngine.Configuration.AppConfig.Settings.CloudFolders.ExcludedFileObjects.Exists(filePath))
            return true;

        if (OtherBackupsToExclude.Exists(filePath))
            return true;


        // Only folder checks pass targetPath. For example, with target "E:\Backup" the pattern
        // "E:\Backup\*" stops the walk from entering its own backup output.
        if (!string.IsNullOrEmpty(targetPath) && StringEx.IsMatch(filePath, Path.Combine(targetPath, "*")))
            return true;

        return false;
    }

    public static bool IsCloudFolder(string path)
    {
        // Normalizes the path, stripping the long-path prefix and adding a trailing separator,
        // before checking it against the configured cloud-folder list.
        return MelsaRa.AutoBackup.LibEngine.Configuration.AppConfig.Settings.CloudFolders.ExcludedFileObjects.Exists(FileOps.AddMissingDirectorySeparator(FileOps.RemoveMaxPathPrefix(path)));
    }
}
