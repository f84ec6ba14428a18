/*
 * Names a sync direction between two sides; None, value 0, is the default.
 */
namespace MelsaRa.AutoBackup.LibEngine.Sync;

public enum SyncSide
{
    None,
    LeftToRight,
    RightToLeft,
}
