using System;
using System.Collections.Generic;
using System.Linq;

namespace MelsaRa.AutoBackup.LibEngine.Sync
{
    /// <summary>
    /// One thing a run planned or did differently from what matched, kept for the summary and the
    /// report instead of only being counted and logged.
    /// </summary>
    public sealed class RunReportEntry
    {
        public string RelativePath { get; set; } = "";
        public string FullPath { get; set; } = "";
        public long Bytes { get; set; }
        public RunIssueReason Reason { get; set; }
        public string Message { get; set; } = "";
        public bool Quiet { get; set; }
        /// <summary>
        /// The applications holding a locked file, separated by commas; filled in by
        /// <see cref="RunReport.ResolveLockingApps"/>.
        /// </summary>
        public string LockedBy { get; set; } = "";
    }

    /// <summary>
    /// Everything one run planned or did differently from what matched, in a form that can be
    /// <see cref="RunReportStore.Save">saved</see>, listed and opened again later, both while the
    /// run is still going (<see cref="IsLive"/>) and once it has finished.
    /// </summary>
    public sealed class RunReport
    {
        /// <summary>
        /// Written into every saved report; kept at 1 so files saved by this shape can be told
        /// apart from any later layout.
        /// </summary>
        public int Version { get; set; } = 1;

        public RunReportKind Kind { get; set; }

        public Guid PairId { get; set; }
        public string PairName { get; set; } = "";
        public List<string> Sources { get; } = new List<string>();
        public string Destination { get; set; } = "";

        /// <summary>
        /// How the run ended.
        /// </summary>
        public BusinessLogic.SyncPair.LastRunOutcomeEnum Outcome { get; set; }

        public DateTime Started { get; set; }
        /// <summary>
        /// When the run finished; also part of the report's file name.
        /// </summary>
        public DateTime Finished { get; set; }

        /// <summary>
        /// How many items the passes were to handle.
        /// </summary>
        public long PlannedCount { get; set; }
        /// <summary>
        /// The bytes those passes carried.
        /// </summary>
        public long PlannedBytes { get; set; }

        /// <summary>
        /// The number of things that went differently, which is what was counted while the run was
        /// going; together with <see cref="IsTruncated"/> it can say how many were not kept, where
        /// counting the entries of a loaded file could not.
        /// </summary>
        public int IssueCount { get; set; }
        /// <summary>
        /// Summed by AddIssue over the entries actually added, so it covers only what was kept,
        /// unlike IssueCount, which comes from the live count.
        /// </summary>
        public long IssueBytes { get; set; }
        public bool IsTruncated { get; set; }

        /// <summary>
        /// Not serialized: a report loaded back from disk always reads as finished, whatever it was
        /// when saved.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsLive { get; set; }

        /// <summary>
        /// How many deletions could not be sent to the Recycle Bin and were deleted permanently
        /// instead, with the error and an example for the banner.
        /// </summary>
        public int RecycleFallbackCount { get; set; }
        public string RecycleFallbackError { get; set; } = "";
        public string RecycleFallbackExample { get; set; } = "";

        /// <summary>
        /// How much space had to be reclaimed to finish and what was done about it, when the run had
        /// to free some.
        /// </summary>
        public SpaceReclaimNotice SpaceReclaim { get; set; }

        /// <summary>
        /// Applications that were holding at least one of the locked files, found once after the run
        /// and shared by all of them.
        /// </summary>
        public List<string> LockingApplications { get; } = new List<string>();

        public List<RunReportEntry> Entries { get; } = new List<RunReportEntry>();

        /// <summary>
        /// Goes by IssueCount rather than Entries, so a report whose entries were all dropped by
        /// the cap still counts as having issues.
        /// </summary>
        public bool HasIssues => IssueCount > 0;

        public IEnumerable<RunReportEntry> EntriesOf(RunIssueReason reason) =>
            Entries.Where(e => e.Reason == reason);

        /// <summary>
        /// A null issue is ignored. IssueCount is not touched here; the caller sets it from the
        /// run's own total, which can exceed the entries kept.
        /// </summary>
        public void AddIssue(RunIssue issue)
        {
            if (issue == null)
                return;
            Entries.Add(new RunReportEntry
            {
                RelativePath = issue.RelativePath,
                FullPath = issue.FullPath,
                Bytes = issue.Bytes,
                Reason = issue.Reason,
                Message = issue.Message,
                Quiet = issue.Quiet,
            });
            IssueBytes += issue.Bytes;
        }

        /// <summary>
        /// Asks what holds the files that were locked, all of them in one go, and records the
        /// applications on each entry and for the whole report.
        /// </summary>
        public void ResolveLockingApps()
        {
            // One lookup for every locked path at once; entries whose path is missing from the
            // answer keep an empty LockedBy.
            Dictionary<string, string> apps = LockingApps.Resolve(EntriesOf(RunIssueReason.Locked).Select(e => e.FullPath));
            foreach (RunReportEntry entry in Entries)
            {
                if (entry.Reason != RunIssueReason.Locked || !apps.TryGetValue(entry.FullPath, out string names))
                    continue;
                entry.LockedBy = names;
                // The names are split on exactly ", ", so the joined string must use that
                // separator; empty pieces are skipped and each name is listed once, in first-seen
                // order.
                foreach (string name in names.Split(new[] { ", " }, StringSplitOptions.None))
                    if (name.Length > 0 && !LockingApplications.Contains(name))
                        LockingApplications.Add(name);
            }
        }
    }
}
