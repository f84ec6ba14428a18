/*
 * Describes one backup run: the job it belongs to, where its copies live, who ran it, and the tree
 * of files and folders captured under each source folder. It is serialized to XML, so after
 * loading `FixParents` must run to restore the `Parent` links, which are set on every node beneath
 * each root. `GetFiles` flattens the trees and computes each node's `BackupPath` under `Path`.
 * `DeleteBackupFolder` uses that list to delete copies deepest-first and then removes the log, the
 * set file and the empty app-data folder. `RemoveUnsuccessfulFiles` prunes the tree before it is
 * written.
 */
using System.Xml.Serialization;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.DataStructures;
using MelsaRa.Shared.Lib.Base.FileEx;
using static MelsaRa.Shared.Lib.Base.Logging.Internals;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;
[Serializable]
public class BackupSet : ICloneable
{
  public BackupJob BackupJob { get; set; }

  public Guid ID { get; set; }

  public DateTime CreationTime { get; set; }

  public string RootPath { get; set; } = string.Empty;

  public string Path { get; set; } = string.Empty;

  public string UserName { get; set; } = string.Empty;

  public string MachineName { get; set; } = string.Empty;

  [XmlArray]
  public List<BackupFolder> BackupFolderList { get; } = new List<BackupFolder>();

  [XmlIgnore]
  public string BackupLogPath => this.GetLogPath(BackupJob.TargetPath);

  [XmlIgnore]
  public string BackupLogPathForRestore => this.GetLogPath(AppConfig.RestoreFrom?.Path);

  /// <summary>
  /// The result is the app-data subfolder under the given path, joined with a log file name derived
  /// from `CreationTime`.
  /// </summary>
  string GetLogPath(string path)
  {
    return System.IO.Path.Combine(path.Replace(path, System.IO.Path.Combine(path, DataStructures.FilesAndFolders.BackupSetSubfolderForAppData)), DataStructures.FilesAndFolders.GetBackupLogFilename(CreationTime));
  }

  public string BackupSetFilePath
  {
    get
    {
      return System.IO.Path.Combine(this.Path.Replace(AppConfig.RestoreFrom?.Path, System.IO.Path.Combine(AppConfig.RestoreFrom?.Path, DataStructures.FilesAndFolders.BackupSetSubfolderForAppData)), DataStructures.FilesAndFolders.GetBackupSetFilename(CreationTime));
    }
  }

  public FileStats FilesChanged { get; set; } = new FileStats();

  /// <summary>
  /// The parameterless constructor is what `XmlSerializer` needs to rebuild instances.
  /// </summary>
  public BackupSet() => this.Init(new Guid(), "", "");

  public BackupSet(Guid sourceID, string rootPath = "", string path = "")
  {
    this.Init(sourceID, rootPath, path);
  }

  void Init(Guid sourceID, string rootPath = "", string path = "")
  {
    this.ID = sourceID;
    this.RootPath = rootPath;
    this.Path = path;
  }

  public void SetUserAndMachineName()
  {
    this.UserName = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
    this.MachineName = Environment.MachineName;
  }

  public void FixParents()
  {
    foreach (BackupFolder backupFolder in BackupFolderList)
      this.FixParents(backupFolder.Root, backupFolder.Root.Children);
  }

  /// <summary>
  /// Walks depth-first and recurses only into folders, so each file node's parent is set but its
  /// own children are not visited.
  /// </summary>
  void FixParents(FileObject parent, List<FileObject> children)
  {
    foreach (FileObject child in children)
    {
      child.Parent = parent;
      if (child.IsFolder)
        this.FixParents(child, child.Children);
    }
  }

  /// <summary>
  /// `MemberwiseClone` is shallow, so the clone shares `BackupFolderList` and the file trees with
  /// the original.
  /// </summary>
  public object Clone() => this.MemberwiseClone();

  /// <summary>
  /// Files are deleted before folders, and longer paths before shorter ones, so each folder is
  /// normally empty when it is removed. A root folder is not deleted directly; empty folders are
  /// pruned upward until `RootPath`. The finally block removes the log and set file even if tree
  /// deletion threw.
  /// </summary>
  public void DeleteBackupFolder()
  {
    try
    {
      List<FileObject> files = GetFiles();
      files.Sort(new FileObjectByLengthComparer());
      foreach (FileObject fileObject in files.FindAll(p => p.IsFile))
        fileObject.Delete();
      foreach (FileObject fileObject in files.FindAll(p => p.IsFolder))
      {
        if (fileObject.IsRoot)
          new DirectoryInfo(fileObject.BackupPath).DeleteEmptyFoldersRecursiveUpToParent(new DirectoryInfo(this.RootPath));
        else
          fileObject.Delete();
      }
    }
    catch (Exception ex)
    {
      Log?.Debug(ex);
    }
    finally
    {
      this.BackupLogPathForRestore.Delete();
      this.BackupSetFilePath.Delete();
      new DirectoryInfo(System.IO.Path.GetDirectoryName(this.BackupSetFilePath)).DeleteEmptyFolder();
    }
  }

  /// <summary>
  /// Uses an explicit stack instead of recursion. It sets `BackupPath` on each visited node and
  /// adds a node only if no node already in the list passes `CheckIdentity`, so the same item is
  /// listed once even when it appears under more than one root.
  /// </summary>
  List<FileObject> GetFiles()
  {
    List<FileObject> sourceTree = new List<FileObject>();
    foreach (BackupFolder backup in BackupFolderList)
    {
      backup.Root.BackupPath = this.Path.PathCombine(backup.SourcePath.RemoveColonFromPath());
      Stack<FileObject> fileObjectStack = new Stack<FileObject>();
      fileObjectStack.Push(backup.Root);
      sourceTree.Add(backup.Root);
      while (fileObjectStack.Count > 0)
      {
        foreach (FileObject fileObject in fileObjectStack.Pop().Children.ToArray())
        {
          FileObject fileItem = fileObject;
          fileItem.BackupPath = this.Path.PathCombine(fileItem.Path.RemoveColonFromPath());
          if (!sourceTree.Exists(p => p.CheckIdentity(fileItem)))
            sourceTree.Add(fileItem);
          if (fileItem.IsFolder)
            fileObjectStack.Push(fileItem);
        }
      }
    }
    return sourceTree;
  }

  /// <summary>
  /// The 24-hour time means sets created within the same second map to the same folder name.
  /// </summary>
  public string GetBackupSubfolder()
  {
    string str = this.CreationTime.ToString("yyyyMMdd_HHmmss");
    return string.Format("Backup_{0}", str);
  }

  /// <summary>
  /// Keeps every folder, even empty ones, and every file whose `Result` is `Success` or
  /// `FileAlreadyExists`. Iterating a `ToArray` snapshot allows removing from `Children` inside the
  /// loop.
  /// </summary>
  public void RemoveUnsuccessfulFiles()
  {
    foreach (BackupFolder backupFolder in BackupFolderList)
    {
      Stack<FileObject> fileObjectStack = new Stack<FileObject>();
      fileObjectStack.Push(backupFolder.Root);
      while (fileObjectStack.Count > 0)
      {
        FileObject fileObject = fileObjectStack.Pop();
        foreach (FileObject child in fileObject.Children.ToArray())
        {
          if (child.IsFolder)
            fileObjectStack.Push(child);
          else if (child.Result != FileObject.CopyResult.Success && child.Result != FileObject.CopyResult.FileAlreadyExists)
            fileObject.Children.Remove(child);
        }
      }
    }
  }

  /// <summary>
  /// Compares the folder containing the set file with its directory stripped of the app-data
  /// subfolder, case-insensitively. `Path` changes only when they differ, and `RootPath` is always
  /// set to the resulting `Path`.
  /// </summary>
  public void RelocatePath(string backupFileName)
  {
    string rootFileName = backupFileName.GetParent().RemoveMaxPathPrefix();
    string shortFileName = backupFileName.GetDirectoryName();
    string currentName = shortFileName.Replace(DataStructures.FilesAndFolders.BackupSetSubfolderForAppData.AddMissingDirectorySeparator(), "").RemoveMaxPathPrefix();
    if (string.Compare(rootFileName, currentName, StringComparison.InvariantCultureIgnoreCase) != 0)
      this.Path = currentName;
    this.RootPath = this.Path;
  }
}
