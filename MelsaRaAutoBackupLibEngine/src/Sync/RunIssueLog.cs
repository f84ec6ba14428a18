using System;
using System.Collections.Generic;

namespace MelsaRa.AutoBackup.LibEngine.Sync
{
    /// <summary>
    /// Everything a run planned or did differently from what matched, in a bounded log that each
    /// pass of the run writes into and the summary (and the report, which keeps the entries) reads
    /// back, with the counts and byte totals accumulated independently of the cap.
    /// </summary>
    public sealed class RunIssueLog
    {
        /// <summary>
        /// Caps only the kept items; counts and byte totals go on past it.
        /// </summary>
        public const int MaxItems = 1000;

        private readonly List<RunIssue> _items = new List<RunIssue>();
        private readonly Dictionary<RunIssueReason, int> _counts = new Dictionary<RunIssueReason, int>();
        private readonly Dictionary<RunIssueReason, long> _bytes = new Dictionary<RunIssueReason, long>();
        private readonly object _gate = new object();

        /// <summary>
        /// The live list, with no lock; readers that may race with Add should use Snapshot.
        /// </summary>
        public IReadOnlyList<RunIssue> Items => _items;

        /// <summary>
        /// A private copy of the items: the live log is written to by passes that may still be
        /// running on other worker tasks while the saved report is still being written, and any
        /// exception at all would end the whole pass over that report; a stale copy only makes
        /// the report lag one refresh behind, which nothing depends on.
        /// </summary>
        public IReadOnlyList<RunIssue> Snapshot()
        {
            lock (_gate)
                return _items.ToArray();
        }

        /// <summary>
        /// Everything that went wrong, including whatever the <see cref="MaxItems"/> cap dropped.
        /// </summary>
        public int TotalCount { get; private set; }
        /// <summary>
        /// The bytes of everything that went wrong, including whatever the cap dropped.
        /// </summary>
        public long TotalBytes { get; private set; }

        public bool HasAny => TotalCount > 0;

        /// <summary>
        /// Whether the cap dropped any items, decided by the count kept besides the items.
        /// </summary>
        public bool IsTruncated => TotalCount > _items.Count;

        public void Add(RunIssue issue)
        {
            if (issue == null)
                return;
            lock (_gate)
            {
                TotalCount++;
                TotalBytes += issue.Bytes;
                _counts[issue.Reason] = _counts.TryGetValue(issue.Reason, out int count) ? count + 1 : 1;
                _bytes[issue.Reason] = (_bytes.TryGetValue(issue.Reason, out long bytes) ? bytes : 0) + issue.Bytes;
                // Once 1000 items are kept, later ones are counted and sized but their details are
                // dropped.
                if (_items.Count < MaxItems)
                {
                    _items.Add(issue);
                }
            }
        }

        public int CountOf(RunIssueReason reason)
        {
            lock (_gate)
                return _counts.TryGetValue(reason, out int c) ? c : 0;
        }

        public long BytesOf(RunIssueReason reason)
        {
            lock (_gate)
                return _bytes.TryGetValue(reason, out long b) ? b : 0;
        }

        /// <summary>
        /// The biggest one-file shortfall among the kept items of the given reason.
        /// </summary>
        public long LargestShortfall(RunIssueReason reason = RunIssueReason.NoSpaceToDownload)
        {
            long largest = 0;
            lock (_gate)
            {
                foreach (RunIssue item in _items)
                {
                    if (item.Reason == reason)
                    {
                        // Only kept items are looked at, so a larger shortfall dropped by the cap
                        // is missed; 0 when none is positive.
                        long shortfall = item.RequiredBytes - item.FreeBytes;
                        if (shortfall > largest)
                            largest = shortfall;
                    }
                }
            }
            return largest;
        }

        /// <summary>
        /// Starts over from a clean log: the items, the counts and the byte totals.
        /// </summary>
        public void Clear()
        {
            lock (_gate)
            {
                _items.Clear();
                _counts.Clear();
                _bytes.Clear();
                TotalCount = 0;
                TotalBytes = 0;
            }
        }
    }
}
