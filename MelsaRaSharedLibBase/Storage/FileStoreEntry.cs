namespace MelsaRa.Shared.Lib.Base.Storage
{
    /// <summary>One file or folder in a store listing.</summary>
    public sealed class FileStoreEntry
    {
        public FileStoreEntry(string relativePath, bool isDirectory, long length, DateTime lastWriteTimeUtc)
        {
            RelativePath = relativePath;
            IsDirectory = isDirectory;
            Length = length;
            LastWriteTimeUtc = lastWriteTimeUtc;
        }

        public string RelativePath { get; }
        public bool IsDirectory { get; }
        public long Length { get; }
        public DateTime LastWriteTimeUtc { get; }
    }
}
