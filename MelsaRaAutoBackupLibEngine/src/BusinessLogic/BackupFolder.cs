using System;
using System.Xml.Serialization;
using MelsaRa.Shared.Lib.Base.FileEx;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;

/// <summary>One backed-up source folder of a <see cref="BackupSet"/> and its file tree (rooted at the source path).</summary>
[Serializable]
public class BackupFolder
{
    public BackupFolder()
    {
    }

    public BackupFolder(string sourcePath)
    {
        SourcePath = sourcePath;
    }

    public string SourcePath { get; set; } = string.Empty;

    public FileObject Root { get; set; } = new FileObject();

    [XmlIgnore]
    public long FileCount => Root?.ChildrenCount ?? 0;

    [XmlIgnore]
    public long FileCountEnabled => Root?.ChildrenCountEnabled ?? 0;

    [XmlIgnore]
    public long FileLength => Root?.ChildrenLength ?? 0;

    [XmlIgnore]
    public long FileLengthEnabled => Root?.ChildrenLengthEnabled ?? 0;

    /// <summary>Drops every folder below the root that holds no file, however deep.</summary>
    public void RemoveEmptyFolders()
    {
        if (Root != null) RemoveEmptyFolders(Root);
    }

    private static bool RemoveEmptyFolders(FileObject folder)
    {
        foreach (FileObject child in folder.Children.ToArray())
        {
            if (child.IsFolder && RemoveEmptyFolders(child)) folder.Children.Remove(child);
        }
        return folder.Children.Count == 0;
    }

    /// <summary>
    /// Adds the items of an older set's folder that this tree lacks, each pointing at its copy in the
    /// set stored at <paramref name="backupSetPath"/>. Items already present (from newer sets) are kept.
    /// </summary>
    public void MergeMissingItems(string backupSetPath, BackupFolder other)
    {
        if (other?.Root != null && Root != null) Merge(Root, other.Root, backupSetPath);
    }

    private static void Merge(FileObject target, FileObject source, string backupSetPath)
    {
        foreach (FileObject item in source.Children.ToArray())
        {
            FileObject? present = target.Children.Find(p => string.Equals(p.Name, item.Name, StringComparison.OrdinalIgnoreCase) && p.IsFolder == item.IsFolder);
            if (present == null)
            {
                SetBackupPaths(item, backupSetPath);
                item.Parent = target;
                target.Children.Add(item);
            }
            else if (present.IsFolder)
            {
                Merge(present, item, backupSetPath);
            }
        }
    }

    private static void SetBackupPaths(FileObject item, string backupSetPath)
    {
        item.BackupPath = backupSetPath.PathCombine(item.Path.RemoveColonFromPath());
        if (!item.IsFolder) return;
        foreach (FileObject child in item.Children.ToArray()) SetBackupPaths(child, backupSetPath);
    }
}
