namespace MelsaRa.Shared.Lib.Base.Storage
{
    /// <summary>
    /// A backup destination reached through relative paths (local folder, or a remote store).
    /// </summary>
    public interface IFileStore : IDisposable
    {
        bool PreservesTimestamps { get; }
        bool HasRealDirectories { get; }

        void EnsureAvailable(CancellationToken cancellationToken = default);
        bool FileExists(string relativePath, CancellationToken cancellationToken = default);
        bool DirectoryExists(string relativePath, CancellationToken cancellationToken = default);
        void CreateDirectory(string relativePath, CancellationToken cancellationToken = default);
        FileStoreEntry? GetEntry(string relativePath, CancellationToken cancellationToken = default);
        IEnumerable<FileStoreEntry> Enumerate(string relativePath, bool recursive, CancellationToken cancellationToken = default);
        void WriteFile(string localSourcePath, string relativeTargetPath, bool overwrite, FileStoreProgress? onProgress = null, CancellationToken cancellationToken = default);
        void WriteBytes(string relativePath, byte[] content, CancellationToken cancellationToken = default);
        Stream OpenRead(string relativePath, CancellationToken cancellationToken = default);
        void DeleteFile(string relativePath, CancellationToken cancellationToken = default);
        void DeleteDirectory(string relativePath, bool recursive, CancellationToken cancellationToken = default);
        void Move(string relativeSourcePath, string relativeTargetPath, CancellationToken cancellationToken = default);
        (long totalBytes, long availableBytes)? GetCapacity(CancellationToken cancellationToken = default);
    }
}
