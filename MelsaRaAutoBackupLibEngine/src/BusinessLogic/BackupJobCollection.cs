/*
 * Manages the list of backup jobs stored in `AppConfig.Settings.BackupJobs`: it finds jobs by
 * normalized source path, adds or re-enables folder and file jobs, removes them, and reports
 * whether preset selections are already covered. The preset selections are library folders, media
 * on local drives, and all files on local drives. Most static helpers act on the global settings
 * list rather than on the instance they are reached through. Bulk helpers pass `save: false` or
 * rely on the single-item calls and then call `AppConfig.Save` once at the end. A job counts as
 * media-only when `FileGroupIDs` is non-null, and that rule drives both removal and the coverage
 * checks.
 */
using System.Xml.Serialization;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.DataStructures;
using MelsaRa.AutoBackup.LibEngine.Windows;
using MelsaRa.Shared.Lib.Base.FileEx;
using MelsaRa.Shared.Lib.Base.Support;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;
[Serializable]
public class BackupJobCollection : List<BackupJob>
{
  /// <summary>
  /// Computed on demand by scanning the list, and kept out of the XML so it is never persisted.
  /// </summary>
  [XmlIgnore]
  public long FolderCount => TypeCount(BackupJob.Type.Folder);

  [XmlIgnore]
  public long FileCount => TypeCount(BackupJob.Type.File);

  /// <summary>
  /// Replaces the first job with the same ID, or appends if none matches, so a replaced job moves
  /// to the end of the list.
  /// </summary>
  public void Update(BackupJob item)
  {
    BackupJob backupJob = Find(p => p.ID == item.ID);
    if (backupJob != null)
      Remove(backupJob);
    Add(item);
  }

  /// <summary>
  /// Counts by `SourceType` in one pass; for example two folder jobs and one file job give
  /// `FolderCount` 2 and `FileCount` 1.
  /// </summary>
  private long TypeCount(BackupJob.Type type)
  {
    int num = 0;
    foreach (BackupJob backupJob in this)
    {
      if (backupJob.SourceType == type)
        ++num;
    }
    return (long) num;
  }

  /// <summary>
  /// Both sides get a trailing separator before comparison, so "C:\Docs" and "C:\Docs\" match.
  /// Returns the first match or null. File jobs are looked up through this too.
  /// </summary>
  public BackupJob FindExistingFolder(string folder)
  {
    foreach (BackupJob backupJob in this)
    {
      if (StringEx.IsMatch(backupJob.Source.AddMissingDirectorySeparator(), folder.AddMissingDirectorySeparator()))
        return backupJob;
    }
    return null;
  }

  /// <summary>
  /// Removes from the global settings list whatever collection this is called on and does not save.
  /// Returns true for any non-null job, even one that was not in the list.
  /// </summary>
  public static bool RemoveJob(BackupJob backupJob)
  {
    if (backupJob == null)
      return false;
    AppConfig.Settings.BackupJobs.Remove(backupJob);
    return true;
  }

  public bool ContainsBackupJob(BackupJob backupJob)
  {
    return this.Exists(p => p == backupJob);
  }

  /// <summary>
  /// Switches every job on or off and persists the change immediately.
  /// </summary>
  public static void Enable(bool enable)
  {
    foreach (BackupJob backupJob in AppConfig.Settings.BackupJobs)
      backupJob.Enabled = enable;
    AppConfig.Save(true);
  }

  /// <summary>
  /// Skips paths that `IsUnderOneDriveAccount` reports and adds each other path as an unfiltered
  /// job with `save` false, leaving persistence to the caller. `AddLibraryFolders` does that
  /// saving.
  /// </summary>
  public static bool AddFolderToBackup(
    LibraryFolder folder,
    DateTime timeStamp,
    string commentTemplate)
  {
    if (folder == null)
      throw new ArgumentNullException(nameof (folder));
    if (folder.Folders == null)
      return false;
    foreach (string file in folder.Folders)
    {
      if (!CloudFolderCollection.IsUnderOneDriveAccount(file))
        BackupJobCollection.AddFolderToBackup(file, timeStamp, commentTemplate, folder.IncludeSubfolders, false);
    }
    return true;
  }

  public static bool RemoveFolderFromBackup(LibraryFolder folder)
  {
    if (folder == null)
      throw new ArgumentNullException(nameof (folder));
    if (folder.Folders == null)
      return false;
    foreach (string file in folder.Folders)
    {
      if (!CloudFolderCollection.IsUnderOneDriveAccount(file))
        BackupJobCollection.RemoveFolderFromBackup(file, false);
    }
    return true;
  }

  /// <summary>
  /// When `mediaFileTypesOnly` is true, only a job with non-null `FileGroupIDs` is removed; an
  /// unfiltered job on the same path is left alone and false is returned. When it is false, any
  /// matching job is removed.
  /// </summary>
  public static bool RemoveFolderFromBackup(string path, bool mediaFileTypesOnly = false)
  {
    if (string.IsNullOrEmpty(path))
      return false;
    BackupJob existingFolder = AppConfig.Settings.BackupJobs.FindExistingFolder(path);
    if (existingFolder == null)
      return false;
    return !mediaFileTypesOnly || existingFolder.FileGroupIDs != null ? BackupJobCollection.RemoveJob(existingFolder) : false;
  }

  /// <summary>
  /// With `FileGroupIDs` null, the job counts as all-files: true for a plain query and false for a
  /// media query. With a list, a media query needs at least one ID, while a plain query needs an
  /// empty list; for example three IDs give media true and plain false.
  /// </summary>
  public static bool ContainsVisibleFolderInBackup(string path, bool mediaFileTypesOnly = false)
  {
    BackupJob existingFolder = AppConfig.Settings.BackupJobs.FindExistingFolder(path);
    if (existingFolder == null)
      return false;
    if (existingFolder.FileGroupIDs == null)
      return !mediaFileTypesOnly;
    return !mediaFileTypesOnly ? existingFolder.FileGroupIDs.Count == 0 : existingFolder.FileGroupIDs.Count > 0;
  }

  public static int CountEnabledBackupFolders
  {
    // Counts every enabled job, file jobs included.
    get => AppConfig.Settings.BackupJobs.FindAll(p => p.Enabled).Count;
  }

  /// <summary>
  /// An existing job for the path is re-enabled and its subfolder and filter settings are
  /// overwritten, but its `Comment` and `DateLastModified` are kept. Only a new job gets
  /// `string.Format(commentTemplate, timeStamp)`, so a template like "Added {0}" embeds the time
  /// stamp.
  /// </summary>
  public static bool AddFolderToBackup(
    string path,
    DateTime timeStamp,
    string commentTemplate,
    bool includeSubfolders,
    bool mediaFileTypesOnly,
    bool save = true)
  {
    if (!path.DirectoryExists())
      return false;
    BackupJob existingFolder = AppConfig.Settings.BackupJobs.FindExistingFolder(path);
    if (existingFolder != null)
    {
      existingFolder.Enabled = true;
      existingFolder.IncludeSubfolders = includeSubfolders;
      existingFolder.FileGroupIDs = mediaFileTypesOnly ? BackupJobCollection.GetBuiltInFileGroupsIDs() : null;
    }
    else
    {
      existingFolder = new BackupJob()
      {
        Enabled = true,
        Source = path,
        SourceType = BackupJob.Type.Folder,
        IncludeSubfolders = includeSubfolders,
        Comment = commentTemplate == null ? string.Empty : string.Format(commentTemplate, timeStamp),
        DateLastModified = timeStamp
      };
      if (mediaFileTypesOnly)
        existingFolder.FileGroupIDs = BackupJobCollection.GetBuiltInFileGroupsIDs();
      AppConfig.Settings.BackupJobs.Add(existingFolder);
    }
    if (save)
      AppConfig.Save(true);
    return true;
  }

  /// <summary>
  /// A matching job is only re-enabled and set to no subfolders; its `SourceType` is not changed,
  /// even if it was created as a folder job.
  /// </summary>
  public static bool AddFileToBackup(string path, DateTime timeStamp, string commentTemplate)
  {
    if (!path.Exists())
      return false;
    BackupJob existingFolder = AppConfig.Settings.BackupJobs.FindExistingFolder(path);
    if (existingFolder != null)
    {
      existingFolder.Enabled = true;
      existingFolder.IncludeSubfolders = false;
    }
    else
    {
      existingFolder = new BackupJob()
      {
        Enabled = true,
        Source = path,
        SourceType = BackupJob.Type.File,
        IncludeSubfolders = false,
        Comment = commentTemplate == null ? string.Empty : string.Format(commentTemplate, timeStamp),
        DateLastModified = timeStamp
      };
      AppConfig.Settings.BackupJobs.Add(existingFolder);
    }
    AppConfig.Save(true);
    return true;
  }

  /// <summary>
  /// Media filtering means every configured file group except those of `Custom` content type.
  /// </summary>
  private static List<Guid> GetBuiltInFileGroupsIDs()
  {
    List<Guid> guidList = new List<Guid>();
    foreach (FileGroup fileGroup in AppConfig.Settings.FileGroupObjects)
    {
      if (fileGroup.FileType != FileGroup.ContentType.Custom)
        guidList.Add(fileGroup.ID);
    }
    return guidList;
  }

  /// <summary>
  /// One shared time stamp is used, so all library jobs added in this call get the same comment and
  /// modification time.
  /// </summary>
  public static void AddLibraryFolders(string commentTemplate = null)
  {
    List<LibraryFolder> libraryFolders = DefaultBackupFolders.GetLibraryFolders();
    DateTime now = DateTime.Now;
    foreach (LibraryFolder folder in libraryFolders)
      BackupJobCollection.AddFolderToBackup(folder, now, commentTemplate);
    AppConfig.Save(true);
  }

  public static void RemoveLibraryFolders()
  {
    foreach (LibraryFolder folder in DefaultBackupFolders.GetLibraryFolders())
      BackupJobCollection.RemoveFolderFromBackup(folder);
    AppConfig.Save(true);
  }

  /// <summary>
  /// True only when each library path that exists locally and is not reported by
  /// `IsUnderOneDriveAccount` has an all-files job. Missing paths are ignored, so an empty library
  /// list yields true.
  /// </summary>
  public static bool CheckForLibraryFolders
  {
    get
    {
      foreach (LibraryFolder libraryFolder in DefaultBackupFolders.GetLibraryFolders())
      {
        if (libraryFolder.Folders != null)
        {
          foreach (string path in libraryFolder.Folders)
          {
            if (!CloudFolderCollection.IsUnderOneDriveAccount(path) && path.DirectoryExists() && !BackupJobCollection.ContainsVisibleFolderInBackup(path, false))
              return false;
          }
        }
      }
      return true;
    }
  }

  /// <summary>
  /// Each ready local drive root gets a media-only job including subfolders. Each call saves, then
  /// one more save follows.
  /// </summary>
  public static void AddMediaFolders(string commentTemplate = null)
  {
    List<DiskDrive> localDrives = BackupJobCollection.GetListOfLocalDrives();
    DateTime now = DateTime.Now;
    foreach (DiskDrive diskDrive in localDrives)
      BackupJobCollection.AddFolderToBackup(diskDrive.Name, now, commentTemplate, true, true, true);
    AppConfig.Save(true);
  }

  public static void RemoveMediaFolders()
  {
    foreach (DiskDrive localDrive in BackupJobCollection.GetListOfLocalDrives())
      BackupJobCollection.RemoveFolderFromBackup(localDrive.Name, true);
    AppConfig.Save(true);
  }

  public static void AddAllFiles(string commentTemplate)
  {
    List<DiskDrive> localDrives = BackupJobCollection.GetListOfLocalDrives();
    DateTime now = DateTime.Now;
    foreach (DiskDrive diskDrive in localDrives)
      BackupJobCollection.AddFolderToBackup(diskDrive.Name, now, commentTemplate, true, false, true);
    AppConfig.Save(true);
  }

  public static void RemoveAllFiles()
  {
    foreach (DiskDrive localDrive in BackupJobCollection.GetListOfLocalDrives())
      BackupJobCollection.RemoveFolderFromBackup(localDrive.Name, false);
    AppConfig.Save(true);
  }

  /// <summary>
  /// Drives whose root no longer exists are ignored, so the check is true when there are no ready
  /// local drives.
  /// </summary>
  public static bool CheckForMediaFolders
  {
    get
    {
      foreach (DiskDrive localDrive in BackupJobCollection.GetListOfLocalDrives())
      {
        if (localDrive.Name.DirectoryExists() && !BackupJobCollection.ContainsVisibleFolderInBackup(localDrive.Name, true))
          return false;
      }
      return true;
    }
  }

  public static bool CheckForAllFiles
  {
    get
    {
      foreach (DiskDrive localDrive in BackupJobCollection.GetListOfLocalDrives())
      {
        if (localDrive.Name.DirectoryExists() && !BackupJobCollection.ContainsVisibleFolderInBackup(localDrive.Name, false))
          return false;
      }
      return true;
    }
  }

  /// <summary>
  /// Only ready drives of type `Fixed` or `Removable` qualify; network, optical and unready drives
  /// are excluded.
  /// </summary>
  private static List<DiskDrive> GetListOfLocalDrives()
  {
    List<DiskDrive> listOfLocalDrives = new List<DiskDrive>();
    foreach (DiskDrive allDiskDrive in DiskDrive.GetAllDiskDrives())
    {
      if (allDiskDrive.IsReady && (allDiskDrive.DriveType == DriveType.Fixed || allDiskDrive.DriveType == DriveType.Removable))
        listOfLocalDrives.Add(allDiskDrive);
    }
    return listOfLocalDrives;
  }
}
