namespace MelsaRa.AutoBackup.LibEngine.Sync;

/// <summary>
/// Members have no explicit values. New members go after Move so the existing numbers stay the
/// same.
/// </summary>
public enum SyncOp
{
    Skip,
    Copy,
    Overwrite,
    VersionCopy,
    Delete,
    DeleteFolder,
    Conflict,

    /// <summary>
    /// Move the file to a new path on the destination side, preserving contents.
    /// <see cref="SyncAction.DestinationPath"/> holds the old path, <see cref="SyncAction.Path"/>
    /// the new one, <see cref="SyncAction.Bytes"/> the size. No bytes traverse the link.
    /// </summary>
    Move,

    /// <summary>
    /// Nothing to do: the destination already holds this file unchanged.
    /// </summary>
    SkipIdentical,
}
