namespace MelsaRa.Sync.ChangeTracking
{
    /// <summary>
    /// One detected change of a replica. A Moved entry carries the path it came from.
    /// </summary>
    public sealed class ChangeEntry
    {
        public ChangeKind Kind { get; set; }
        public string RelativePath { get; set; }
        public string MoveFromRelativePath { get; set; }
        public bool IsFolder { get; set; }
        public long Length { get; set; }
    }
}
