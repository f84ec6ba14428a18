using MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto;
using MelsaRa.Shared.Lib.Base.Logging;
using MelsaRa.Shared.Lib.Base.Storage;

using FileEx = MelsaRa.Shared.Lib.Base.FileEx;
using Logging = MelsaRa.Shared.Lib.Base.Logging;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;

/// <summary>
/// The archive side of a sync: wherever the archived copies live and optionally an
/// encrypting vault in front of it.
/// </summary>
/// <remarks>
/// Wrapping every access in this class makes the rest of the engine indifferent to whether
/// the archive is local, on a network share or in the cloud - and to whether the copies are
/// encrypted. When a vault is set, names and sizes are mapped to their plain form on reading,
/// so a sync between an encrypted and a plain archive compares the original files exactly as
/// it does between two plain ones.
/// </remarks>
public sealed class ArchiveSource : IDisposable
{
    private readonly IFileStore? _store;
    private ObfuscatedArchive? _obfuscated;

    // Owning the store means owning the connection behind it, so only a source that opened
    // the store closes it.
    private readonly bool _ownsStore;
    /// <summary>
    /// Null when the archive is plain. When set, every path is mapped to its suffixed on-disk name
    /// and every length to its plain length.
    /// </summary>
    private Vault? _vault;

    private ArchiveSource(string root, IFileStore? store, bool ownsStore = true)
    {
        Root = root ?? string.Empty;
        _store = store;
        _ownsStore = ownsStore;
    }

    /// <summary>The local folder or cloud container the archive lives in.</summary>
    public string Root { get; }

    /// <summary>True when the archive is a cloud container rather than a folder.</summary>
    public bool IsRemote => _store != null;

    /// <summary>True when an encrypting vault sits in front of the archive.</summary>
    public bool IsEncrypted => _vault != null;

    /// <summary>
    /// True when the archive keeps its own name mapping.
    /// </summary>
    public bool IsObfuscated => _obfuscated != null;

    /// <summary>
    /// True when the archive is slow to list and should be enumerated lazily rather than in
    /// advance. A cloud container always is; so is a network folder.
    /// </summary>
    public bool IsSlowToList
    {
        get
        {
            // A store only exists for a cloud container, so such an archive always counts as slow
            // without any further checks.
            if (_store != null)
            {
                return true;
            }

            string root = Root ?? string.Empty;
            if (root.Length == 0)
            {
                return false;
            }

            // A UNC path names a network share, so no drive lookup is needed for it.
            if (root.StartsWith(@"\\", StringComparison.Ordinal))
            {
                return true;
            }

            // A root the drive lookup cannot resolve counts as fast, which means it is enumerated
            // in advance.
            try
            {
                System.IO.DriveInfo? drive = FileEx.FileOps.GetDriveInfo(root);
                return drive != null && drive.DriveType == System.IO.DriveType.Network;
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>Puts the archive behind an encrypting vault.</summary>
    public ArchiveSource WithVault(Vault? vault)
    {
        // A null vault turns encryption off again. A name mapping that is already set is kept.
        _vault = vault;

        // A local archive that keeps its own name mapping is opened for reading under the vault.
        if (vault != null && _store == null && _obfuscated == null)
        {
            // The mapping is only looked for on a local archive, and only when none was set
            // beforehand. If the open finds nothing, the mapping is set to whatever it returns.
            WithIndex(ObfuscatedArchive.TryOpenForReading(Root, vault));
        }

        return this;
    }

    /// <summary>
    /// Puts the archive behind its own name mapping.
    /// </summary>
    public ArchiveSource WithIndex(ObfuscatedArchive? archive)
    {
        _obfuscated = archive;
        return this;
    }

    /// <summary>
    /// A source over a local or network folder.
    /// </summary>
    public static ArchiveSource Local(string root)
    {
        return new ArchiveSource(root, store: null);
    }

    /// <summary>
    /// Wraps a store owned by whoever opened it. Disposing the returned source leaves the
    /// store open.
    /// </summary>
    public static ArchiveSource Borrowed(string root, IFileStore store)
    {
        return new ArchiveSource(root, store, ownsStore: false);
    }

    /// <summary>
    /// Opens a source over <paramref name="root"/> for reading it - looking at an existing
    /// archive rather than building one. A cloud container that cannot be reached yields a
    /// source without a store.
    /// </summary>
    public static ArchiveSource For(string root)
    {
        if (!DestinationStorage.IsRemote(root))
        {
            return Local(root);
        }

        IFileStore? store = null;
        try
        {
            store = DestinationStorage.TryOpen(root);
            if (store != null)
            {
                // Checking availability here means an unreachable container fails now, while it is
                // being opened, rather than on the first listing.
                store.EnsureAvailable(CancellationToken.None);
                return new ArchiveSource(root, store);
            }
        }
        catch (Exception ex)
        {
            Logging.Internals.Log?.Error($"Opening the archive '{root}' for reading failed", ex);
            try
            {
                store?.Dispose();
            }
            catch (Exception disposeEx)
            {
                Logging.Internals.Log?.Debug("Closing the archive failed: {0}", disposeEx.Message);
            }
        }

        // Falling back to a source with no store makes the root be treated as a local path.
        // Callers get a source that answers little instead of an exception.
        return new ArchiveSource(root, store: null);
    }

    /// <summary>
    /// Returns the vault's public parameters when the archive is encrypted, null otherwise.
    /// </summary>
    public VaultDescriptor? TryLoadVaultDescriptor()
    {
        return VaultStore.TryLoad(Root, _store);
    }

    /// <summary>True when <paramref name="fullPath"/> is a directory of the archive.</summary>
    public bool DirectoryExists(string fullPath)
    {
        if (_obfuscated != null)
        {
            // Under a name mapping the layout is the only truth, so whatever the storage holds is
            // not consulted.
            return _obfuscated.Layout().ContainsKey(ToRelative(fullPath));
        }

        if (_store == null)
        {
            try
            {
                return Directory.Exists(fullPath);
            }
            catch
            {
                return false;
            }
        }

        try
        {
            return _store.DirectoryExists(ToRelative(fullPath));
        }
        catch
        {
            return false;
        }
    }

    /// <summary>Every directory directly below <paramref name="fullPath"/>, as full paths.</summary>
    public IEnumerable<string> EnumerateDirectories(string fullPath)
    {
        if (_obfuscated != null)
        {
            PresentedDirectory folder = PresentedDirectoryOf(fullPath);
            foreach (string name in folder.Directories)
            {
                // The names come from the mapping's layout, so helper folders are never part of it
                // and need no filtering here.
                yield return ToFullPath(Combine(ToRelative(fullPath), name));
            }
            yield break;
        }

        foreach (string path in Enumerate(fullPath, true))
        {
            // The archive's program and data folders are not part of the backup.
            if (IsHelperFolder(Path.GetFileName(path.TrimEnd('\\', '/'))))
            {
                continue;
            }

            yield return path;
        }
    }

    /// <summary>Every file directly in <paramref name="fullPath"/>, as full paths in plain form.</summary>
    public IEnumerable<string> EnumerateFiles(string fullPath)
    {
        if (_obfuscated != null)
        {
            foreach (ArchiveFileEntry entry in EnumerateFileEntries(fullPath))
            {
                yield return entry.FullPath;
            }
            yield break;
        }

        foreach (string path in Enumerate(fullPath, false))
        {
            // The vault's own metadata sits beside the archived files but is not a backed-up file,
            // so it is skipped.
            if (VaultStore.IsVaultMetadataPath(ToRelative(path)))
            {
                continue;
            }
            // Under a vault the encrypted suffix is removed, so callers see the same name a plain
            // archive would show.
            yield return _vault == null ? path : VaultFormat.StripSuffix(path);
        }
    }

    /// <summary>
    /// The files directly in <paramref name="fullPath"/>, in plain form and with their last
    /// modification time.
    /// </summary>
    public IEnumerable<ArchiveFileEntry> EnumerateFileEntries(string fullPath)
    {
        if (_obfuscated != null)
        {
            foreach (ArchiveFileEntry entry in IndexedFiles(fullPath))
            {
                yield return entry;
            }
            yield break;
        }

        if (_store == null)
        {
            foreach (string path in Enumerate(fullPath, false))
            {
                long length = 0;
                DateTime lastWrite = DateTime.MinValue;
                // The defaults of 0 and MinValue stand for "unknown" when the metadata cannot be
                // read.
                try
                {
                    FileInfo info = new(path);
                    if (info.Exists)
                    {
                        length = info.Length;
                        lastWrite = info.LastWriteTime;
                    }
                }
                catch
                {
                    // Unreadable metadata must not unlist the file - it only costs the
                    // recognition of an unchanged file.
                }

                ArchiveFileEntry? entry = Decode(path, length, lastWrite);
                if (entry == null)
                {
                    continue;
                }

                yield return entry;
            }
            yield break;
        }

        // The listing is collected before anything is yielded. This keeps the try/catch around the
        // whole store call, because yield return is not allowed inside a try with a catch. A
        // failed listing yields whatever was gathered before the failure.
        List<ArchiveFileEntry> cloudFiles = [];
        try
        {
            foreach (FileStoreEntry entry in _store.Enumerate(ToRelative(fullPath), false))
            {
                if (entry.IsDirectory)
                {
                    continue;
                }

                // MinValue is kept as the "unknown" marker, since converting it to local time
                // could move it away from MinValue.
                DateTime lastWrite = entry.LastWriteTimeUtc == DateTime.MinValue ? DateTime.MinValue : entry.LastWriteTimeUtc.ToLocalTime();
                ArchiveFileEntry? decoded = Decode(ToFullPath(entry.RelativePath), entry.Length, lastWrite);
                if (decoded != null)
                {
                    cloudFiles.Add(decoded);
                }
            }
        }
        catch (Exception ex)
        {
            Logging.Internals.Log?.Error($"Listing '{fullPath}' in the archive failed", ex);
        }

        foreach (ArchiveFileEntry entry in cloudFiles)
        {
            yield return entry;
        }
    }

    /// <summary>
    /// The direct children of <paramref name="fullPath"/> in a single listing. This is what the
    /// search walks: asking for the files and then, again, for the subfolders doubles the number
    /// of round trips into a cloud container.
    /// </summary>
    public ArchiveDirectoryContent ReadDirectory(string fullPath)
    {
        ArchiveDirectoryContent content = new();
        // A null or empty path yields an empty content, so the relative form of the root is never
        // listed by accident.
        if (string.IsNullOrEmpty(fullPath))
        {
            return content;
        }

        if (_obfuscated != null)
        {
            // Both calls read the same in-memory layout, so answering in two calls costs no round
            // trips.
            content.Files.AddRange(IndexedFiles(fullPath));
            content.Directories.AddRange(EnumerateDirectories(fullPath));
            return content;
        }

        if (_store == null)
        {
            try
            {
                // One enumeration of the file system entries returns both files and folders, which
                // saves a second pass over the folder.
                foreach (FileSystemInfo entry in new DirectoryInfo(fullPath).EnumerateFileSystemInfos())
                {
                    AddLocalEntry(content, entry);
                }
            }
            catch (Exception ex)
            {
                Logging.Internals.Log?.Error($"Listing '{fullPath}' failed", ex);
            }

            return content;
        }

        try
        {
            foreach (FileStoreEntry entry in _store.Enumerate(ToRelative(fullPath), false))
            {
                string entryPath = ToFullPath(entry.RelativePath);
                if (entry.IsDirectory)
                {
                    if (!IsHelperFolder(Path.GetFileName(entryPath.TrimEnd('\\', '/'))))
                    {
                        content.Directories.Add(entryPath);
                    }
                    continue;
                }

                // Same "unknown" handling as in the enumeration above: MinValue is passed through
                // rather than converted.
                DateTime lastWrite = entry.LastWriteTimeUtc == DateTime.MinValue ? DateTime.MinValue : entry.LastWriteTimeUtc.ToLocalTime();
                ArchiveFileEntry? decoded = Decode(entryPath, entry.Length, lastWrite);
                if (decoded != null)
                {
                    content.Files.Add(decoded);
                }
            }
        }
        catch (Exception ex)
        {
            Logging.Internals.Log?.Error($"Listing '{fullPath}' in the archive failed", ex);
        }

        return content;
    }

    /// <summary>
    /// A bad entry is caught here, so it drops only itself and not the rest of the folder's
    /// listing.
    /// </summary>
    private void AddLocalEntry(ArchiveDirectoryContent content, FileSystemInfo info)
    {
        try
        {
            if (info is DirectoryInfo directory)
            {
                if (!IsHelperFolder(directory.Name))
                {
                    content.Directories.Add(directory.FullName);
                }
                return;
            }

            if (info is FileInfo file)
            {
                ArchiveFileEntry? entry = Decode(file.FullName, file.Length, file.LastWriteTime);
                if (entry is not null)
                {
                    content.Files.Add(entry);
                }
            }
        }
        catch (Exception ex)
        {
            // An entry that cannot be read is skipped for this listing.
            Logging.Internals.Log?.Debug("Reading the entry '{0}' failed: {1}", info.FullName, ex.Message);
        }
    }

    /// <summary>
    /// Removes a file from the archive. Returns false when it could not be removed.
    /// </summary>
    public bool DeleteFile(string fullPath)
    {
        if (_obfuscated != null)
        {
            ArchiveIndexEntry? entry = _obfuscated.Presented(ToRelative(fullPath));
            // Removing through the mapping removes the presented version, not a raw storage
            // object. An unknown name returns false.
            return entry != null && _obfuscated.RemoveVersion(entry);
        }

        // The caller passes the plain name, so under a vault it is mapped back to the suffixed
        // name stored on disk.
        fullPath = OnDisk(fullPath);

        if (_store == null)
        {
            try
            {
                return FileEx.FileOps.Delete(fullPath);
            }
            catch
            {
                return false;
            }
        }

        try
        {
            _store.DeleteFile(ToRelative(fullPath));
            // Any call that does not throw counts as a successful removal.
            return true;
        }
        catch (Exception ex)
        {
            Logging.Internals.Log?.Debug("Deleting '{0}' in the archive failed: {1}", fullPath, ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Total and free capacity in bytes, or null when the archive's size is not known -
    /// offline medium, a container that could not be reached, or a quota the server does
    /// not answer for.
    /// </summary>
    public (long Total, long Free)? GetCapacity()
    {
        if (_store == null)
        {
            try
            {
                System.IO.DriveInfo? drive = FileEx.FileOps.GetDriveInfo(Root);
                // A drive reporting a total size of 0 is treated as unknown, just like a drive
                // that is not ready.
                return drive != null && drive.IsReady && drive.TotalSize > 0
                    ? (drive.TotalSize, drive.AvailableFreeSpace)
                    : (ValueTuple<long, long>?)null;
            }
            catch
            {
                return null;
            }
        }

        try
        {
            return _store.GetCapacity();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>Size and last write of a file in the archive, or null when it does not exist. Sizes are plain.</summary>
    public (long Length, DateTime LastWrite)? Stat(string fullPath)
    {
        if (_obfuscated != null)
        {
            ArchiveIndexEntry? live = _obfuscated.Presented(ToRelative(fullPath));
            // The mapping records the size and time itself, so the stored object is never looked
            // at.
            return live == null ? null : (LengthOf(live), LastWriteOf(live));
        }

        string path = OnDisk(fullPath);

        (long Length, DateTime LastWrite)? onDisk;
        if (_store == null)
        {
            try
            {
                FileInfo info = new(path);
                // The local time is used so that it matches what EnumerateFileEntries reports for
                // the same file.
                onDisk = !info.Exists ? null : (info.Length, info.LastWriteTime);
            }
            catch
            {
                return null;
            }
        }
        else
        {
            try
            {
                FileStoreEntry? entry = _store.GetEntry(ToRelative(path));
                if (entry == null || entry.IsDirectory)
                {
                    return null;
                }

                DateTime lastWrite = entry.LastWriteTimeUtc == DateTime.MinValue ? DateTime.MinValue : entry.LastWriteTimeUtc.ToLocalTime();
                onDisk = (entry.Length, lastWrite);
            }
            catch
            {
                return null;
            }
        }

        if (onDisk == null || _vault == null)
        {
            return onDisk;
        }

        // Only the length is translated. The last-write time of the encrypted copy is passed
        // through unchanged.
        return (PlainLength(onDisk.Value.Length), onDisk.Value.LastWrite);
    }

    /// <summary>Opens a file of the archive for reading. Callsite owns the disposal.</summary>
    public Stream OpenRead(string fullPath)
    {
        if (_obfuscated != null)
        {
            ArchiveIndexEntry? live = _obfuscated.Presented(ToRelative(fullPath));
            if (live == null)
            {
                throw new FileNotFoundException($"The backup holds no version under '{fullPath}'.", fullPath);
            }

            return _obfuscated.OpenRead(live);
        }

        string path = OnDisk(fullPath);
        // FileShare.ReadWrite lets the file be read while another writer still holds it open.
        Stream raw = _store == null
            ? new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)
            : _store.OpenRead(ToRelative(path));

        if (_vault == null)
        {
            return raw;
        }

        // Owned here and closed by the reader - the caller must not keep the raw stream.
        try
        {
            return new DecryptingStream(raw, _vault);
        }
        catch
        {
            // If the decrypting stream cannot be built, the raw stream would otherwise leak, so it
            // is disposed before the exception is rethrown.
            raw.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Closes a cloud archive's connection when this source owns it. A local archive owns no
    /// connection, so there is nothing to close.
    /// </summary>
    public void Dispose()
    {
        // A borrowed store is closed by whoever lent it. Closing it here would break that owner.
        if (!_ownsStore)
        {
            return;
        }

        try
        {
            _store?.Dispose();
        }
        catch (Exception ex)
        {
            Logging.Internals.Log?.Debug("Closing the archive failed: {0}", ex.Message);
        }
    }

    private IEnumerable<string> Enumerate(string fullPath, bool directories)
    {
        if (_store == null)
        {
            List<string> paths = [];
            try
            {
                // The results are materialised into a list, so an access error partway through
                // still returns the paths read so far instead of throwing inside the caller's
                // loop.
                foreach (string path in directories ? Directory.EnumerateDirectories(fullPath) : Directory.EnumerateFiles(fullPath))
                {
                    paths.Add(path);
                }
            }
            catch (Exception ex)
            {
                Logging.Internals.Log?.Error($"Listing '{fullPath}' failed", ex);
            }
            return paths;
        }

        List<string> cloudPaths = [];
        try
        {
            string relative = ToRelative(fullPath);
            foreach (FileStoreEntry entry in _store.Enumerate(relative, false))
            {
                if (entry.IsDirectory != directories)
                {
                    continue;
                }
                cloudPaths.Add(ToFullPath(entry.RelativePath));
            }
        }
        catch (Exception ex)
        {
            Logging.Internals.Log?.Error($"Listing '{fullPath}' in the archive failed", ex);
        }
        return cloudPaths;
    }

    private static bool IsHelperFolder(string folderName)
    {
        return RecoveryDeployment.IsProgramFolder(folderName) || ObfuscatedArchive.IsDataFolder(folderName);
    }

    private PresentedDirectory PresentedDirectoryOf(string fullPath)
    {
        // A folder missing from the layout reads as empty rather than as an error.
        if (!_obfuscated!.Layout().TryGetValue(ToRelative(fullPath), out PresentedDirectory? directory))
        {
            return new PresentedDirectory();
        }

        return directory;
    }

    private IEnumerable<ArchiveFileEntry> IndexedFiles(string fullPath)
    {
        string directory = ToRelative(fullPath);
        foreach (PresentedFile file in PresentedDirectoryOf(fullPath).Files)
        {
            yield return new ArchiveFileEntry(ToFullPath(Combine(directory, file.Name)), LengthOf(file.Entry), LastWriteOf(file.Entry));
        }
    }

    /// <summary>
    /// The length of an entry: the recorded size under a vault, the stored length otherwise.
    /// </summary>
    private long LengthOf(ArchiveIndexEntry entry)
    {
        // Under a vault the stored object holds ciphertext, so the recorded plain size is used
        // instead.
        return _vault != null ? entry.Size : _obfuscated!.StoredLengthOf(entry);
    }

    private static DateTime LastWriteOf(ArchiveIndexEntry entry)
    {
        return entry.SourceLastWriteUtc == default ? DateTime.MinValue : entry.SourceLastWriteUtc.ToLocalTime();
    }

    private static string Combine(string directory, string name)
    {
        // An empty directory means the root, so the name is used without a leading separator.
        return directory.Length == 0 ? name : directory.TrimEnd('\\') + "\\" + name;
    }

    private string OnDisk(string fullPath)
    {
        return _vault != null ? VaultFormat.AddSuffix(fullPath) : fullPath;
    }

    private long PlainLength(long cipherLength)
    {
        // A length that does not fit the vault's chunk layout is reported as is, rather than
        // failing the listing.
        return VaultFormat.TryPlainLength(cipherLength, _vault!.ChunkSize, out long length) ? length : cipherLength;
    }

    private ArchiveFileEntry? Decode(string fullPath, long length, DateTime lastWrite)
    {
        if (VaultStore.IsVaultMetadataPath(ToRelative(fullPath)))
        {
            return null;
        }

        return _vault == null
            ? new ArchiveFileEntry(fullPath, length, lastWrite)
            : new ArchiveFileEntry(VaultFormat.StripSuffix(fullPath), PlainLength(length), lastWrite);
    }

    private string ToRelative(string fullPath)
    {
        string path = fullPath ?? string.Empty;
        // The prefix is compared ignoring case, to match paths on Windows file systems. A path
        // outside the root is not cut and is only normalised. For example, root "D:\Arc" and
        // "d:\arc\x\y.txt" give "x\y.txt".
        if (Root.Length > 0 && path.Length >= Root.Length && path.StartsWith(Root, StringComparison.OrdinalIgnoreCase))
        {
            path = path[Root.Length..];
        }

        return path.Replace('/', '\\').Trim('\\');
    }

    private string ToFullPath(string relativePath)
    {
        // Store paths may use '/', so the relative path is normalised to '\' before it is joined
        // to the root. An empty relative path maps to the root itself.
        string relative = (relativePath ?? string.Empty).Replace('/', '\\').Trim('\\');
        if (relative.Length == 0)
        {
            return Root;
        }

        // Off Windows the separators become '/', so the file name of an entry reads as on Windows.
        return OperatingSystem.IsWindows() ? Root.TrimEnd('\\', '/') + "\\" + relative : FileEx.FileOps.PathCombine(Root, relative);
    }
}
