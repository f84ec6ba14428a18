namespace MelsaRa.AutoBackup.LibEngine.Sync
{
    /// <summary>
    /// How much space had to be reclaimed for a run to finish, and what was done about it, for the
    /// warning kept with the run and its report.
    /// </summary>
    public sealed class SpaceReclaimNotice
    {
        /// <summary>
        /// The pair whose run needed the space.
        /// </summary>
        public string PairName { get; set; } = "";
        /// <summary>
        /// Size figures in bytes; Deleted and Protected are file counts, and Skipped records that
        /// no space was reclaimed.
        /// </summary>
        public long DeficitBytes { get; set; }
        public long AvailableBytes { get; set; }
        public int Deleted { get; set; }
        public long FreedBytes { get; set; }
        public int Protected { get; set; }
        public bool Skipped { get; set; }
    }
}
