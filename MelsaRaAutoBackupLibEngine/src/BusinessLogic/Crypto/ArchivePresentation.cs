using System;
using System.Collections.Generic;
using System.IO;
using MelsaRa.Sync.ChangeTracking;

using OOLogging = MelsaRa.Shared.Lib.Base.Logging;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto;

// The human-readable face of an obfuscated backup. Every file a run has stored is
// reachable under its plain logical path, with the versions that are no longer the
// current one presented as stamped siblings in their own directory.
//
// `ObfuscatedArchive` is the mutable archive in use - a run's, or a browser's. Every
// mutation marks it dirty and the session saves it at the end of the pass.
/// <summary>
/// One entry of the presented tree paired with its index entry.
/// </summary>
public sealed record PresentedFile(string Name, ArchiveIndexEntry Entry);

/// <summary>
/// One folder of the presented tree. The tree is laid out in memory from the index
/// entries - nothing is written into the backup for it.
/// </summary>
public sealed class PresentedDirectory
{
    /// <summary>
    /// Listings of one folder: file entries paired with their index entries, and the names (not
    /// paths) of its child folders. EnsureDirectory adds each child name once only, when that
    /// folder is first created.
    /// </summary>
    public List<PresentedFile> Files { get; } = [];

    public List<string> Directories { get; } = [];
}

public sealed class ObfuscatedArchive
{
    // The folder in the destination that holds the stored files.
    //
    // The stored files are sharded into two levels of hex folders (DataRoot\aa\bb\<hex>.dradenix),
    // so no single directory has to hold every stored file.
    public const string DataFolderName = "_dradenix-data";

    private readonly string _root;
    private readonly Vault _vault;
    /// <summary>
    /// Caches of Presentation and Layout. MarkChanged clears both, so every mutation through this
    /// class rebuilds them on next use.
    /// </summary>
    private Dictionary<string, ArchiveIndexEntry>? _presented;
    private Dictionary<string, PresentedDirectory>? _layout;

    private ObfuscatedArchive(string root, Vault vault, ArchiveIndex index)
    {
        _root = root;
        _vault = vault;
        Index = index;
    }

    public ArchiveIndex Index { get; }

    public bool IsDirty { get; private set; }

    // The destination root (the backup).
    public string Root => _root;

    // The folder holding the stored files.
    public string DataRoot => Path.Combine(_root, DataFolderName);

    // Whether a destination folder is one of these archives' data folders.
    public static bool IsDataFolder(string folderName) => string.Equals(folderName, DataFolderName, StringComparison.OrdinalIgnoreCase);

    // The data folder of the backup rooted at the destination. This must stay the SAME
    // spot as `DataRoot`.
    public static string DataRootIn(string destinationRoot) => Path.Combine(destinationRoot ?? string.Empty, DataFolderName);

    // Opens the obfuscated backup at the destination root - or starts a new one there. If
    // the index is unreadable while files are stored, the archive is rebuilt from the stored
    // files rather than standing up empty (which would silently orphan every file already
    // stored). An archive holding nothing stands up empty, as for a brand-new destination.
    public static ObfuscatedArchive Open(string destinationRoot, Vault vault, string pairId)
    {
        if (vault == null)
        {
            throw new ArgumentNullException(nameof(vault));
        }

        // `TryLoad` answers "no index" for a missing file AND an unreadable one. Telling them
        // apart matters: a brand-new backup has no blobs either, but "the index file is
        // unreadable" over files already stored means losing them - recovered, not overwritten.
        ArchiveIndex? loaded = ArchiveIndexStore.TryLoad(destinationRoot, vault);
        if (loaded != null)
        {
            return new ObfuscatedArchive(destinationRoot, vault, loaded);
        }

        if (!ArchiveIndexRebuilder.HasStoredFiles(destinationRoot))
        {
            OOLogging.Internals.Log?.Info("Started a new obfuscated backup index at '{0}'.", destinationRoot);

            return new ObfuscatedArchive(destinationRoot, vault, new ArchiveIndex { PairId = pairId ?? string.Empty });
        }

        OOLogging.Internals.Log?.Info("The index of '{0}' is missing or unreadable while the backup holds files - rebuilding it from the stored files.", destinationRoot);
        ArchiveIndexRebuilder.RebuildResult rebuilt = ArchiveIndexRebuilder.Rebuild(destinationRoot, vault, pairId);

        // Zero recovered while HasStoredFiles said files exist means not one blob opened with this
        // vault. An empty index saved here would orphan every stored file.
        if (rebuilt.Recovered == 0)
        {
            // There are files to put back, but not with this password. Overwriting the backup
            // would orphan them all, so refuse - the caller surfaces it.
            throw new InvalidOperationException($"The index of '{destinationRoot}' is missing or unreadable, and none of the {rebuilt.Unreadable} stored file(s) could be read with this password. Continuing would orphan what is already there.");
        }

        ObfuscatedArchive recovered = new ObfuscatedArchive(destinationRoot, vault, rebuilt.Index);

        // Put the rebuilt index back this run - a run that stores nothing would otherwise
        // leave it un-saved, and a second loss would repeat the whole rebuild.
        recovered.MarkChanged();

        return recovered;
    }

    // Opens the obfuscated backup for READING - without creating, repairing or marking
    // anything. Returns null when the destination is not a readable obfuscated backup with
    // this password.
    public static ObfuscatedArchive? TryOpenForReading(string destinationRoot, Vault vault)
    {
        if (vault == null)
        {
            return null;
        }

        ArchiveIndex? loaded = ArchiveIndexStore.TryLoad(destinationRoot, vault);
        if (loaded != null)
        {
            return new ObfuscatedArchive(destinationRoot, vault, loaded);
        }

        if (!ArchiveIndexRebuilder.HasStoredFiles(destinationRoot))
        {
            return null;
        }

        // Read-only: the index is recovered for THIS pass without being written back.
        OOLogging.Internals.Log?.Info("The index of '{0}' is missing or unreadable - rebuilding it from the stored files for this reading pass.", destinationRoot);
        ArchiveIndexRebuilder.RebuildResult rebuilt = ArchiveIndexRebuilder.Rebuild(destinationRoot, vault);

        // Reading never throws for a wrong password; a rebuild that recovered nothing reads as
        // "not an archive".
        return rebuilt.Recovered != 0 ? new ObfuscatedArchive(destinationRoot, vault, rebuilt.Index) : null;
    }

    // Rebuilds the index of an obfuscated backup from its blobs and writes it back - the
    // explicit "Repair" action.
    public static ArchiveIndexRebuilder.RebuildResult Repair(string destinationRoot, Vault vault, string pairId, IProgress<int>? progress = null, Func<bool>? cancel = null)
    {
        ArchiveIndexRebuilder.RebuildResult result = ArchiveIndexRebuilder.Rebuild(destinationRoot, vault, pairId, progress, cancel);

        // Cancelled means the rebuilt index may list only some of the blobs.
        if (!result.Cancelled)
        {
            // A cancelled Repair leaves the destination exactly as it found it - a partial
            // rebuild is never written over the existing index.
            ArchiveIndexStore.Save(destinationRoot, vault, result.Index);
        }

        return result;
    }

    // A new blob name: a random hex fan-out under DataRoot. Existing blobs are never
    // renamed - a superseded version keeps its own.
    public static string NewBlobPath()
    {
        // 16 random bytes give 32 lowercase hex characters. The first two name the outer folder
        // and the next two the inner one, e.g. "3fa9..." becomes 3f\a9\3fa9....dradenix.
        string hex = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

        return Path.Combine(hex[..2], hex.Substring(2, 2), hex + ".dradenix");
    }

    public string FullPathOf(ArchiveIndexEntry entry)
    {
        return Path.Combine(DataRoot, entry.Blob);
    }

    // Resolves a blob path against the data folder.
    public string FullPathOfBlob(string blobRelativePath)
    {
        return Path.Combine(DataRoot, blobRelativePath);
    }

    // The logical path of one target - the destination root stripped from the front, no
    // leading or trailing separator.
    public string LogicalPathOf(string fullTargetPath)
    {
        string relative = fullTargetPath ?? string.Empty;

        // The match ignores case and does not check for a separator boundary. A path outside the
        // root keeps its full text, trimmed of separators only.
        if (_root.Length > 0 && relative.Length >= _root.Length && relative.StartsWith(_root, StringComparison.OrdinalIgnoreCase))
        {
            relative = relative[_root.Length..];
        }

        // Forward slashes the same as backslashes - one spelling for one file.
        return relative.Replace('/', '\\').Trim('\\');
    }

    public bool Exists(string logicalPath) => Index.Current(logicalPath) != null;

    public ArchiveIndexEntry? Current(string logicalPath) => Index.Current(logicalPath);

    // Ends the current entry at a path with the run's stamp. The old entry stays reachable
    // under its stamped sibling, and its blob stays on disk.
    public void Supersede(string logicalPath, DateTime runStamp)
    {
        if (Index.Current(logicalPath) == null)
        {
            return;
        }

        Index.SupersedeCurrent(logicalPath, runStamp);

        MarkChanged();
    }

    // Records a file stored as `blobRelativePath` for `logicalPath` - replacing any current
    // entry. `plainSize` is the original content size, `contentMac` the source's MAC.
    // Not persisted here - the archive is only marked dirty.
    public ArchiveIndexEntry Record(string logicalPath, string blobRelativePath, long plainSize, DateTime sourceLastWriteUtc, byte[] contentMac)
    {
        // At most one current entry per path. The replaced version's blob is deleted here, not
        // kept as a stamped version; call Supersede first to keep it.
        RemoveCurrent(logicalPath);

        ArchiveIndexEntry entry = new ArchiveIndexEntry
        {
            Path = logicalPath,
            Blob = blobRelativePath,
            Stamp = null,
            Size = plainSize,
            SourceLastWriteUtc = sourceLastWriteUtc,
            ContentMac = contentMac == null || contentMac.Length == 0 ? string.Empty : Convert.ToBase64String(contentMac),
        };

        Index.Add(entry);

        MarkChanged();

        return entry;
    }

    // Deletes one entry's stored file and removes it from the index. True when an entry
    // was removed.
    public bool RemoveVersion(ArchiveIndexEntry entry)
    {
        if (entry == null)
        {
            return false;
        }

        // A failed delete is only logged, so the blob may stay on disk with no index entry naming
        // it.
        try
        {
            string fullPath = FullPathOf(entry);
            if (File.Exists(fullPath))
            {
                File.Delete(fullPath);
            }
        }
        catch (Exception e)
        {
            // The index entry goes either way.
            OOLogging.Internals.Log?.Debug("Deleting the stored file of '{0}' failed: {1}", entry.Path, e.Message);
        }

        bool removed = Index.Remove(entry);

        if (removed)
        {
            MarkChanged();
        }

        return removed;
    }

    // Moves the current entry from one logical path to another. False when there is no
    // current entry at the path.
    public bool RenameCurrent(string fromLogicalPath, string toLogicalPath)
    {
        ArchiveIndexEntry? entry = Index.Current(fromLogicalPath);

        if (entry == null)
        {
            return false;
        }

        // Remove any other entry currently sitting at the destination path before re-pointing,
        // so it does not collide with the renamed entry.
        ArchiveIndexEntry? existing = Index.Current(toLogicalPath);
        if (existing != null && !ReferenceEquals(existing, entry))
        {
            RemoveVersion(existing);
        }
        Index.Retarget(entry, toLogicalPath);
        MarkChanged();

        return true;
    }

    public bool RemoveCurrent(string logicalPath)
    {
        ArchiveIndexEntry? entry = Index.Current(logicalPath);

        // The stored file goes too and the index no longer names it.
        return entry != null && RemoveVersion(entry);
    }

    // The last run's picture, rebuilt from the index - what the next run compares the
    // source against. No blob is decrypted.
    public FolderSnapshot BuildDestinationSnapshot(string runRoot)
    {
        // An empty prefix (runRoot is the destination root) takes every current entry with its
        // full path. Otherwise only entries strictly below the prefix count, with "prefix\"
        // stripped, e.g. "Docs\a.txt" becomes "a.txt" for prefix "Docs".
        string runPrefix = LogicalPathOf(runRoot);
        List<TrackedFile> files = [];

        foreach (ArchiveIndexEntry entry in Index.Entries)
        {
            if (!entry.IsCurrent)
            {
                continue;
            }

            string relative = entry.Path;
            if (runPrefix.Length > 0)
            {
                if (!relative.StartsWith(runPrefix + "\\", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                relative = relative[(runPrefix.Length + 1)..];
            }

            // The entry's own size, modified time and source MAC, so the run never reopens a
            // stored file to learn what the index already says.
            files.Add(new TrackedFile(relative, false, entry.Size, entry.SourceLastWriteUtc)
            {
                ContentHash = string.IsNullOrEmpty(entry.ContentMac) ? null : entry.ContentMac,
            });
        }

        return new FolderSnapshot(runRoot ?? string.Empty, files);
    }

    // The logical path presented for each entry. A current version presents under its own
    // path; a superseded (or deleted) version under a stamped artifact name in its own
    // directory, with a numbered suffix only when two artifacts of the one name collide.
    public IReadOnlyDictionary<string, ArchiveIndexEntry> Presentation()
    {
        if (_presented != null)
        {
            return _presented;
        }

        Dictionary<string, ArchiveIndexEntry> presented = new Dictionary<string, ArchiveIndexEntry>(StringComparer.OrdinalIgnoreCase);

        // Presented keys are case-insensitive. Two current entries whose paths differ only in case
        // share one key, and the later one in the index wins.
        foreach (ArchiveIndexEntry entry in Index.Entries)
        {
            if (entry.IsCurrent)
            {
                presented[Normalise(entry.Path)] = entry;
                continue;
            }

            string directory = DirectoryOf(entry.Path);
            string name = NameOf(entry.Path);

            // Suffix 0 is tried first and higher suffixes only on collision. An artifact still
            // colliding after 9999 is left out of the presentation.
            for (int suffix = 0; suffix <= 9999; suffix++)
            {
                // Only superseded entries get here, so Stamp must be set; a null stamp throws.
                string candidate = Normalise(Combine(directory, PairArchiveReader.MakeArtifactName(name, entry.Stamp!.Value, suffix)));

                if (!presented.ContainsKey(candidate))
                {
                    presented[candidate] = entry;

                    break;
                }
            }
        }

        _presented = presented;

        return presented;
    }

    // The tree the presentation implies, folder by folder - what the browser and the
    // restore walk. Root is `string.Empty`; every folder of the tree has an entry.
    public IReadOnlyDictionary<string, PresentedDirectory> Layout()
    {
        if (_layout != null)
        {
            return _layout;
        }

        // The root is created up front. It ends the recursion in EnsureDirectory, since
        // GetDirectoryName of a top-level name gives "".
        Dictionary<string, PresentedDirectory> layout = new Dictionary<string, PresentedDirectory>(StringComparer.OrdinalIgnoreCase)
        {
            [string.Empty] = new PresentedDirectory(),
        };

        foreach (KeyValuePair<string, ArchiveIndexEntry> file in Presentation())
        {
            string directory = DirectoryOf(file.Key);

            EnsureDirectory(layout, directory).Files.Add(new PresentedFile(NameOf(file.Key), file.Value));
        }

        _layout = layout;

        return layout;
    }

    // Materialises every folder on the way down as it walks - each one into its parent's
    // listing - so deep content nested under a folder that holds no file itself is not lost.
    private static PresentedDirectory EnsureDirectory(Dictionary<string, PresentedDirectory> map, string directory)
    {
        if (map.TryGetValue(directory, out PresentedDirectory? existing))
        {
            return existing;
        }

        PresentedDirectory created = new PresentedDirectory();
        map[directory] = created;

        string parent = DirectoryOf(directory);

        // Recursing before returning adds this folder to its parent once, creating any missing
        // ancestors. E.g. "a\b\c" with none present creates "a", then "a\b", then "a\b\c".
        EnsureDirectory(map, parent).Directories.Add(NameOf(directory));

        return created;
    }

    // The entry a presented path resolves to, or null when nothing is presented there.
    public ArchiveIndexEntry? Presented(string relativePath)
    {
        return Presentation().TryGetValue(Normalise(relativePath), out ArchiveIndexEntry? entry) ? entry : null;
    }

    // The decrypted content of one version. The returned stream owns the file handle.
    public Stream OpenRead(ArchiveIndexEntry entry)
    {
        if (entry == null)
        {
            throw new ArgumentNullException(nameof(entry));
        }

        // FileShare.ReadWrite lets a reader open a blob that another handle still has open for
        // writing.
        FileStream stream = new FileStream(FullPathOf(entry), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

        try
        {
            return new DecryptingStream(stream, _vault, leaveOpen: false);
        }
        catch
        {
            // If the DecryptingStream constructor throws, the caller gets no stream to dispose, so
            // the handle is closed here.
            stream.Dispose();

            throw;
        }
    }

    // The stored length of one version - metadata included, so it is NOT the plain (source)
    // size. Zero for no entry.
    public long StoredLengthOf(ArchiveIndexEntry? entry)
    {
        // Computed from the plain size, chunk size and metadata length, never from the file on
        // disk. A missing or damaged blob still reports its expected length.
        return entry == null ? 0 : VaultFormat.CipherLength(entry.Size, _vault.ChunkSize, MetadataLengthFor(entry.Path));
    }

    private static string Normalise(string path)
    {
        return (path ?? string.Empty).Replace('/', '\\').Trim('\\');
    }

    private static string Combine(string directory, string name)
    {
        return directory.Length == 0 ? name : directory.TrimEnd('\\') + "\\" + name;
    }

    // Logical paths are split at '\' on every platform, as on Windows.
    private static string DirectoryOf(string path) => path.LastIndexOf('\\') is int i and >= 0 ? path[..i] : string.Empty;

    private static string NameOf(string path) => path[(path.LastIndexOf('\\') + 1)..];

    // Index-side aggregates. `FileCount` includes every superseded/stamped version.
    // `StoredBytes` recomputes each entry's stored length from its plain size and its
    // metadata length.
    public long FileCount => Index.Entries.Count;

    public long StoredBytes
    {
        get
        {
            long total = 0;
            foreach (ArchiveIndexEntry entry in Index.Entries)
            {
                total += VaultFormat.CipherLength(entry.Size, _vault.ChunkSize, MetadataLengthFor(entry.Path));
            }

            return total;
        }
    }

    // The metadata length stored for one logical path - a longer path stores longer metadata.
    private static int MetadataLengthFor(string logicalPath)
    {
        return new FileMetadata(logicalPath ?? string.Empty).ToBytes().Length;
    }

    private void MarkChanged()
    {
        IsDirty = true;
        _presented = null;
        _layout = null;
    }

    // Saves the archive if anything changed.
    public void SaveIfDirty()
    {
        if (!IsDirty)
        {
            return;
        }

        ArchiveIndexStore.Save(_root, _vault, Index);

        // Cleared only after Save returns, so a failed save leaves the archive dirty.
        IsDirty = false;
    }
}
