using System;

namespace MelsaRa.Sync.ChangeTracking
{
    /// <summary>
    /// One file or folder of a snapshot or of the recorded baseline.
    /// </summary>
    public sealed class TrackedFile
    {
        public TrackedFile(string relativePath, bool isFolder, long length, DateTime lastWriteTimeUtc)
        {
            RelativePath = relativePath;
            IsFolder = isFolder;
            Length = length;
            LastWriteTimeUtc = lastWriteTimeUtc;
        }

        public string RelativePath { get; }
        public bool IsFolder { get; }
        public long Length { get; }
        public DateTime LastWriteTimeUtc { get; }

        /// <summary>Uppercase hex content hash, when one was computed.</summary>
        public string ContentHash { get; set; }

        /// <summary>File-system identity, captured when move detection is on.</summary>
        public FileIdentity? Identity { get; set; }
    }
}
