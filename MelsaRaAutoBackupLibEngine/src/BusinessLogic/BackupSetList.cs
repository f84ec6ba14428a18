/*
 * Holds the backup sets of one source and turns them into trees for backup, restore and storage.
 * For restore, `GetListOfFilesToRestore` reloads the list from `AppConfig.AllBackupSetsList` and
 * merges all sets up to the chosen one with `MergeBackupsIntoOneSet`. It then combines folders
 * with the same path through `GenerateListOfFilesToRestore` and `CopyTree`, returning one unnamed
 * root node. `Write` prunes failed files and stores every set as gzip-compressed XML in a single
 * file. `FileObjectByLengthComparer` orders nodes for deepest-first deletion.
 */
using System.IO.Compression;
using System.Xml;
using System.Xml.Serialization;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.DataStructures;
using MelsaRa.Shared.Lib.Base.FileEx;
using static MelsaRa.Shared.Lib.Base.Logging.Internals;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;
public class FileObjectByLengthComparer : IComparer<FileObject>
{
  /// <summary>
  /// Sorts longer `FullPath` first, so "C:\a\b.txt" (10 characters) comes before "C:\a" (4). Equal
  /// lengths fall back to a case-sensitive invariant-culture comparison. Null arguments throw.
  /// </summary>
  public int Compare(FileObject a, FileObject b)
  {
    if (a == null)
      throw new ArgumentNullException(nameof (a));
    if (b == null)
      throw new ArgumentNullException(nameof (b));
    if (a.FullPath.Length < b.FullPath.Length)
      return 1;
    return a.FullPath.Length > b.FullPath.Length ? -1 : string.Compare(a.FullPath, b.FullPath, false, System.Globalization.CultureInfo.InvariantCulture);
  }
}

public class BackupSetList : List<BackupSet>
{
  /// <summary>
  /// The call to `GetBackupSet` replaces this list's contents, so any earlier contents are lost.
  /// </summary>
  public FileObject GetListOfFilesToRestore(BackupSet backupSet)
  {
    if (backupSet == null)
      throw new ArgumentNullException(nameof (backupSet));
    this.GetBackupSet(backupSet.Path, new Guid?(backupSet.ID));
    BackupSet startingBackupSet = this.MergeBackupsIntoOneSet(backupSet.ID, backupSet);
    return this.GenerateListOfFilesToRestore(startingBackupSet);
  }

  /// <summary>
  /// Wraps each folder's existing root under a new unnamed node without copying the trees.
  /// </summary>
  public static FileObject GetListOfFilesToBackup(BackupSet backupSet)
  {
    if (backupSet == null)
      throw new ArgumentNullException(nameof (backupSet));
    FileObject filesToBackup = new FileObject();
    foreach (BackupFolder backup in backupSet.BackupFolderList)
      filesToBackup.Children.Add(backup.Root);
    return filesToBackup;
  }

  /// <summary>
  /// Recursively recomputes `BackupPath` for every node below the given one against a single backup
  /// path.
  /// </summary>
  private void SetAllBackupPaths(FileObject fileObject, string backupPath)
  {
    if (fileObject == null)
      throw new ArgumentNullException(nameof (fileObject));
    foreach (FileObject child in fileObject.Children.ToArray())
    {
      child.BackupPath = backupPath.PathCombine(child.Path.RemoveColonFromPath());
      if (child.IsFolder)
        this.SetAllBackupPaths(child, backupPath);
    }
  }

  public void GetBackupSet(string path, Guid? sourceID)
  {
    this.Clear();
    this.AddRange(AppConfig.AllBackupSetsList.GetBackupSet(path, sourceID));
  }

  /// <summary>
  /// An empty list writes nothing. The file name comes from the first set's `CreationTime`. Each
  /// set is serialized under one `BackupSetList` element, and the empty namespace mapping
  /// suppresses the default xmlns attributes. The XML is fully built in memory before the gzip file
  /// is created.
  /// </summary>
  public void Write(string folder)
  {
    if (this.Count == 0)
      return;
    foreach (BackupSet backupSet in this)
      backupSet.RemoveUnsuccessfulFiles();
    string path2 = System.IO.Path.Combine(folder, DataStructures.FilesAndFolders.GetBackupSetFilename(this[0].CreationTime));
    Log?.Debug("Saving BackupSet to {0}", path2);
    using (MemoryStream source = new MemoryStream())
    {
      XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
      namespaces.Add("", "");
      XmlSerializer xmlSerializer = new XmlSerializer(typeof (BackupSet));
      using (XmlWriter w = XmlWriter.Create(source))
      {
        w.WriteStartDocument();
        w.WriteStartElement("BackupSetList");
        foreach (BackupSet o in this)
        {
          xmlSerializer.Serialize(w, o, namespaces);
          w.Flush();
        }
        w.WriteEndElement();
        w.WriteEndDocument();
      }
      using (FileStream fileStream = File.Create(path2.PrependMaxPathPrefix()))
      {
        using (GZipStream gzipStream = new GZipStream(fileStream, CompressionMode.Compress))
          source.WriteTo(gzipStream);
      }
    }
  }

  /// <summary>
  /// Clones each root; when two folders share a `FullPath`, the later one's contents are merged
  /// into the earlier root instead of adding a second root.
  /// </summary>
  private FileObject GenerateListOfFilesToRestore(BackupSet backupSet)
  {
    FileObject fileObject = new FileObject();
    foreach (BackupFolder backup in backupSet.BackupFolderList)
    {
      FileObject sourceTree = backup.Root.Clone() as FileObject;
      FileObject restoreRoot = fileObject.Children.Find(p => p.FullPath == sourceTree.FullPath);
      if (restoreRoot == null)
      {
        fileObject.Children.Add(sourceTree);
        restoreRoot = sourceTree;
      }
      this.CopyTree(restoreRoot, backup.Root);
    }
    return fileObject;
  }

  /// <summary>
  /// A child is added when no target child has the same `FullPath`, or when one does but fails
  /// `CheckIdentity`, so differing versions coexist. Recursion happens only into a matching
  /// existing folder whose path is a prefix of the incoming one, and errors there are logged and
  /// skipped.
  /// </summary>
  private void CopyTree(FileObject targetTree, FileObject sourceTree)
  {
    if (targetTree == null || sourceTree == null)
      return;
    foreach (FileObject fileObject in sourceTree.Children.ToArray())
    {
      FileObject itemToCopy = fileObject;
      FileObject subFolder = targetTree.Children.Find(p => p.FullPath == itemToCopy.FullPath);
      if (subFolder == null || !subFolder.CheckIdentity(itemToCopy))
        targetTree.Children.Add(itemToCopy);
      if (subFolder != null && subFolder.IsFolder)
      {
        try
        {
          if (itemToCopy.Path.Length >= subFolder.Path.Length && subFolder.Path == itemToCopy.Path.Substring(0, subFolder.Path.Length))
            this.CopyTree(subFolder, itemToCopy);
        }
        catch (Exception ex)
        {
          Log?.Debug(ex);
        }
      }
    }
  }

  /// <summary>
  /// Sets are processed newest first, and with a starting set only those not newer than it are
  /// used. The first set seen for a source path creates the merged root, so its `BackupPath` points
  /// into the newest set holding that path. Each set then contributes through `MergeMissingItems`
  /// with its own `Path`.
  /// </summary>
  public BackupSet MergeBackupsIntoOneSet(Guid sourceID, BackupSet startingBackupSet = null)
  {
    BackupSet backupSet = new BackupSet(sourceID);
    List<BackupSet> list = this.OrderByDescending<BackupSet, DateTime>(p => p.CreationTime).ToList<BackupSet>();
    if (startingBackupSet != null)
      list = list.Where<BackupSet>(p => p.CreationTime <= startingBackupSet.CreationTime).ToList<BackupSet>();
    foreach (BackupSet item in list)
    {
      foreach (BackupFolder backupItem in item.BackupFolderList)
      {
        BackupFolder backupFolder = backupSet.BackupFolderList.Find(p => p.SourcePath == backupItem.SourcePath);
        if (backupFolder == null)
        {
          string path = item.Path.PathCombine(backupItem.SourcePath.RemoveColonFromPath());
          backupFolder = new BackupFolder(backupItem.SourcePath)
          {
            Root = new FileObject()
            {
              Parent = null,
              Name = backupItem.SourcePath,
              IsFolder = true,
              BackupPath = path
            }
          };
          backupSet.BackupFolderList.Add(backupFolder);
        }
        backupFolder.MergeMissingItems(item.Path, backupItem);
      }
    }
    return backupSet;
  }
}
