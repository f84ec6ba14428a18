using System.Collections.Generic;

namespace MelsaRa.Sync.ChangeTracking
{
    /// <summary>
    /// Result of <see cref="ChangeTracker.DetectChanges"/> for one replica.
    /// </summary>
    public sealed class ReplicaChanges
    {
        public ReplicaChanges(bool hadHistory, IReadOnlyList<ChangeEntry> items)
        {
            HadHistory = hadHistory;
            Items = items;
        }

        /// <summary>True when the baseline held recorded entries for the replica before this detection.</summary>
        public bool HadHistory { get; }

        public IReadOnlyList<ChangeEntry> Items { get; }
    }
}
