namespace MelsaRa.Sync.ChangeTracking
{
    /// <summary>
    /// Switches for move detection: by file identity, and by content hash when identities do not match.
    /// </summary>
    public sealed class ChangeTrackerOptions
    {
        public bool DetectMoves { get; init; }
        public bool UseContentHashFallback { get; init; }
    }
}
