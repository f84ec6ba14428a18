namespace MelsaRa.AutoBackup.LibEngine.Sync
{
    /// <summary>
    /// One item of a run that was skipped or failed, as kept by <see cref="RunIssueLog"/> and
    /// copied into a <see cref="RunReport"/>.
    /// </summary>
    public sealed class RunIssue
    {
        public string PairName { get; set; } = "";
        public string RelativePath { get; set; } = "";
        public string FullPath { get; set; } = "";
        public long Bytes { get; set; }
        public RunIssueReason Reason { get; set; }
        public string Message { get; set; } = "";
        public bool Quiet { get; set; }
        /// <summary>
        /// For a lack of space: the bytes the item needed and the bytes that were free.
        /// </summary>
        public long RequiredBytes { get; set; }
        public long FreeBytes { get; set; }
    }
}
