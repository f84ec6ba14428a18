/*
 * Lists the kinds of change reported for a tracked file or folder.
 */
namespace MelsaRa.Sync.ChangeTracking
{
    public enum ChangeKind
    {
        Unchanged,
        Created,
        Modified,
        Deleted,
        Moved
    }
}
