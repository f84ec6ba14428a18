using System;
using System.Collections.Generic;
using System.Linq;

namespace MelsaRa.AutoBackup.LibEngine.Sync
{
    /// <summary>
    /// A single change a run would make to the other side.
    /// </summary>
    public class SyncAction
    {
        public string RelativePath { get; set; } = "";
        /// <summary>
        /// Empty for every action other than a move or rename.
        /// </summary>
        public string FromRelativePath { get; set; } = ""; // only for renames/moves
        public SyncOp Op { get; set; }
        public SyncSide Direction { get; set; }
        public string SourceFullPath { get; set; }
        public string TargetFullPath { get; set; }
        public long Bytes { get; set; }

        /// <summary>
        /// An alternative path to read from; empty when there is none.
        /// </summary>
        public string FallbackSourceFullPath { get; set; } = "";

        /// <summary>
        /// True when the source file is an online-only cloud placeholder.
        /// </summary>
        public bool SourceIsOnlineOnly { get; set; }

        public string Note { get; set; } = "";

        /// <summary>
        /// How a deletion of this action disposes of the file.
        /// </summary>
        public BusinessLogic.SyncPair.DeletionDisposalEnum Disposal { get; set; }

        /// <summary>
        /// For a <see cref="SyncOp.VersionCopy"/>: where the copy of the file as it was on the other
        /// side is kept, plus its length.
        /// </summary>
        public string KeepBothCopyFullPath { get; set; } = "";
        public long KeepBothCopyLength { get; set; }

        public SyncAction() { }

        public SyncAction(SyncOp op, SyncSide direction, string relativePath, string source, string target, long bytes)
        {
            Op = op;
            Direction = direction;
            RelativePath = relativePath ?? "";
            SourceFullPath = source;
            TargetFullPath = target;
            Bytes = bytes;
        }
    }
    /// <summary>
    /// The complete set of changes a pair would apply to make the target match its source.
    /// </summary>
    public class SyncPlan
    {
        public List<SyncAction> Actions { get; } = new List<SyncAction>();

        public int CountCopy => Actions.Count(a => a.Op == SyncOp.Copy);
        /// <summary>
        /// Version copies and conflicts count as overwrites because they also replace the contents
        /// on the other side.
        /// </summary>
        public int CountOverwrite =>
            Actions.Count(a => a.Op == SyncOp.Overwrite || a.Op == SyncOp.VersionCopy || a.Op == SyncOp.Conflict);
        public int CountDelete => Actions.Count(a => a.Op == SyncOp.Delete || a.Op == SyncOp.DeleteFolder);
        public int CountMove => Actions.Count(a => a.Op == SyncOp.Move);

        /// <summary>
        /// Only deletions count as destructive here; overwrites do not.
        /// </summary>
        public int CountDestructive => CountDelete;

        public long BytesToCopy => Actions.Where(IsCopy).Sum(a => a.Bytes);

        /// <summary>
        /// The actions that write file contents to the other side.
        /// </summary>
        public static bool IsCopy(SyncAction action) =>
            action != null && (action.Op == SyncOp.Copy || action.Op == SyncOp.Overwrite
                || action.Op == SyncOp.VersionCopy || action.Op == SyncOp.Conflict);

        /// <summary>
        /// Number of actions whose source file is an online-only cloud placeholder.
        /// </summary>
        public int CloudFilesToDownload => Actions.Count(a => a.SourceIsOnlineOnly && IsCopy(a));

        /// <summary>
        /// Total size in bytes of the downloads flagged by <see cref="CloudFilesToDownload"/>.
        /// </summary>
        public long CloudBytesToDownload => Actions.Where(a => a.SourceIsOnlineOnly && IsCopy(a)).Sum(a => a.Bytes);
        public bool HasDestructiveActions => CountDestructive > 0;
        public bool IsEmpty => Actions.Count == 0;

        /// <summary>
        /// Marks the copy actions whose source was listed as online-only and moves them behind the
        /// plain copies; returns how many were marked.
        /// </summary>
        public int MarkCloudDownloads(ICollection<string> onlineOnlySources)
        {
            // No list, an empty list or an empty plan leaves the plan and its order alone and
            // returns 0.
            if (Actions.Count == 0 || onlineOnlySources == null || onlineOnlySources.Count == 0)
                return 0;
            int marked = 0;
            foreach (SyncAction a in Actions)
            {
                // The match is on the exact full source path, with whatever comparison the given
                // collection uses.
                if (a.SourceFullPath != null && IsCopy(a) && onlineOnlySources.Contains(a.SourceFullPath))
                {
                    a.SourceIsOnlineOnly = true;
                    marked++;
                }
            }
            if (marked == 0)
                return 0;
            // List.Sort is unstable, so make the reorder explicit to keep the folder walk order
            // inside each group (and therefore the report): plain copies first, downloads last.
            var reordered = Actions.OrderBy(a => a.SourceIsOnlineOnly && IsCopy(a) ? 1 : 0).ToList();
            // Clear and AddRange reuse the same list, since Actions is get-only and callers may
            // hold it.
            Actions.Clear();
            Actions.AddRange(reordered);
            return marked;
        }
    }
}
