/*
 * Wraps a backup set and its backup job so they can be shown as a row in a tree grid. A row either
 * stands for one set, or, after InitAsRoot, for a group whose file totals and description are
 * built from a list of sets. Root rows take their file count and size from those summed totals and
 * report their number of children. Other rows read file count and size straight from their own
 * set's FilesChanged.
 */
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.DataStructures;
using Common.Wpf.Data;
using System;
using System.Collections.Generic;
using System.IO;

namespace MelsaRa.AutoBackup.WinApp;

public class BackupSetViewModel : TreeGridElement, ICloneable
{
    public BackupSet BackupSet { get; set; }
    private BackupJob SourceItem { get; set; }

    public enum SetType
    {
        FirstBackup,
        IncrementalBackup,
        MostRecentBackup
    }

    public BackupSetViewModel(BackupSet backupSet, BackupJob sourceItem)
    {
        BackupSet = backupSet;
        SourceItem = sourceItem;
    }

    public SetType Type { get; set; }

    private string RootDescription = "";
    public string BackupDescription { get; private set; } = string.Empty;

    public string Description => IsRoot ? RootDescription : SourceItem.SourcePath;
        
    public string MachineName => BackupSet.MachineName;
    public string UserName => BackupSet.UserName;
    public string Source => SourceItem.SourcePath;
    public static string Target => BackupJob.TargetPath;
    public bool IsTargetFixed => SourceItem.Target?.DiskDrive?.DriveType == DriveType.Fixed;
    public bool IsTargetNetwork => SourceItem.Target?.DiskDrive?.DriveType == DriveType.Network;
    public bool IsTargetRemovable => SourceItem.Target?.DiskDrive?.DriveType == DriveType.Removable;
    public string BackupSetTargetPath => BackupSet.Path;
    public DateTime CreationTime => BackupSet.CreationTime;
    private FileStats FilesTotal = new FileStats();
    public long FileCount => IsRoot
        ? FilesTotal.Count
        : BackupSet.FilesChanged.Count;

    public long FileLength => IsRoot 
        ? FilesTotal.Length
        : BackupSet.FilesChanged.Length;

    public bool IsFile => SourceItem.IsFile;
    public bool IsFolder => SourceItem.IsFolder;
    /// <summary>
    /// BackupCount is null for non-root rows, so only group rows show a number of backups.
    /// </summary>
    public long? BackupCount => IsRoot
        ? Children.Count
        : null;
        
    /// <summary>
    /// A row becomes a root only when InitAsRoot sets HasChildren to true; every root-or-leaf
    /// choice in the properties above depends on this.
    /// </summary>
    public bool IsRoot => HasChildren; // Ruft implizit TreeGridElement.HasChildren auf

    public void InitAsRoot(List<KeyValuePair<Guid, BackupSet>> listOfBackupsOfDate)
    {
        if (listOfBackupsOfDate == null)
            throw new ArgumentNullException("listOfBackupsOfDate");
            
        HasChildren = true;
        FilesTotal = new FileStats();
        // The "f" format gives the full date with a short time in the current culture.
        RootDescription = BackupSet.CreationTime.ToString("f");
        BackupDescription = "";
        foreach (var backupSet in listOfBackupsOfDate)
        {
            FilesTotal.Count += backupSet.Value.FilesChanged.Count;
            FilesTotal.Length += backupSet.Value.FilesChanged.Length;
            // The newline goes only between paths, so two sets with sources A and B give "A\nB",
            // with no trailing newline.
            if (BackupDescription.Length > 0)
                BackupDescription += "\n";
            BackupDescription += backupSet.Value.BackupJob.SourcePath;
        }
    }

    public object Clone()
    {
        // MemberwiseClone leaves SourceItem pointing at the same job object; only BackupSet gets
        // its own copy through its Clone method.
        var clone = (BackupSetViewModel)MemberwiseClone();
        clone.BackupSet = (BackupSet)BackupSet.Clone();
        return clone;
    }
}
