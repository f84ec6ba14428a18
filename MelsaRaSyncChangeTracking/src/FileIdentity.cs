namespace MelsaRa.Sync.ChangeTracking
{
    /// <summary>
    /// Identity of a file that survives a rename or move on the same volume: the volume serial
    /// and file index on Windows, the device and inode number on Linux.
    /// </summary>
    public readonly record struct FileIdentity(ulong VolumeSerial, ulong FileIndex)
    {
        public bool IsValid => FileIndex != 0;
    }
}
