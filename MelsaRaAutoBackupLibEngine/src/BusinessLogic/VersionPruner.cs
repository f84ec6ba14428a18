using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Logging = MelsaRa.Shared.Lib.Base.Logging;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;

/// <summary>
/// Removes old versions (time-stamped artifacts, see <see cref="PairArchiveReader.MakeArtifactName"/>) from a
/// destination: every version past the age limit or beyond the count limit per file, then - while the
/// destination is short of its free-space reserve - the oldest remaining ones. The newest version of a file
/// and versions younger than <see cref="RecentVersionAge"/> are never removed for space.
/// </summary>
public static class VersionPruner
{
    /// <summary>Versions younger than this are protected from removal for space.</summary>
    public static readonly TimeSpan RecentVersionAge = TimeSpan.FromDays(1);

    public enum PruneStage
    {
        /// <summary>Walking the destination for versions; Done counts entries checked.</summary>
        Searching,
        /// <summary>Removing versions past the limits; Done of Total versions.</summary>
        Versions,
        /// <summary>Removing versions for space; Done of Total bytes.</summary>
        Space,
    }

    public readonly record struct PruneProgress(PruneStage Stage, long Done, long Total, string? Folder);

    public sealed class PruneResult
    {
        public int Deleted { get; set; }
        public long ReclaimedBytes { get; set; }
        public long CheckedEntries { get; set; }
        public long FoundVersions { get; set; }

        /// <summary>The destination was short of its reserve; the Reclaim* figures say what was done.</summary>
        public bool ReclaimNeeded { get; set; }
        public long ReclaimDeficitBytes { get; set; }
        public long ReclaimAvailableBytes { get; set; }
        public int ReclaimDeleted { get; set; }
        public long ReclaimFreedBytes { get; set; }
        public int ReclaimProtected { get; set; }

        /// <summary>Removing every unprotected version would not have covered the deficit, so none was removed for space.</summary>
        public bool ReclaimSkipped { get; set; }
    }

    private sealed record Version(string FullPath, DateTime Stamp, long Length);

    /// <param name="root">The destination folder.</param>
    /// <param name="now">The time the age limit counts from.</param>
    /// <param name="reserveBytes">Free space to keep; 0 for none.</param>
    /// <param name="freeSpace">Reads the current free space; null when unknown (no removal for space).</param>
    /// <param name="maxAgeDays">Versions older than this many days go; 0 for no age limit.</param>
    /// <param name="maxVersions">Versions per file to keep; 0 for no count limit.</param>
    /// <param name="isLiveFile">True for a file that only looks like a version (a source file of that name); null: none.</param>
    public static PruneResult Prune(string root, DateTime now, long reserveBytes, Func<long>? freeSpace, Func<bool> isCancelled,
                                    int maxAgeDays, int maxVersions, ArchiveSource archive, Func<string, bool>? isLiveFile,
                                    Action<PruneProgress>? progress)
    {
        var result = new PruneResult();
        isCancelled ??= () => false;
        var groups = new Dictionary<string, List<Version>>(StringComparer.OrdinalIgnoreCase);
        Collect(root, archive, groups, result, isCancelled, isLiveFile, progress);
        if (isCancelled()) return result;

        // Newest first in every group.
        foreach (List<Version> list in groups.Values) list.Sort((a, b) => b.Stamp.CompareTo(a.Stamp));

        var expired = new List<Version>();
        var remaining = new List<(Version Version, bool Newest)>();
        foreach (List<Version> list in groups.Values)
        {
            for (int i = 0; i < list.Count; i++)
            {
                Version v = list[i];
                bool tooOld = maxAgeDays > 0 && v.Stamp < now.AddDays(-maxAgeDays);
                bool tooMany = maxVersions > 0 && i >= maxVersions;
                if (tooOld || tooMany) expired.Add(v);
                else remaining.Add((v, i == 0));
            }
        }

        for (int i = 0; i < expired.Count; i++)
        {
            if (isCancelled()) return result;
            progress?.Invoke(new PruneProgress(PruneStage.Versions, i, expired.Count, Path.GetDirectoryName(expired[i].FullPath)));
            if (Delete(archive, expired[i]))
            {
                result.Deleted++;
                result.ReclaimedBytes += expired[i].Length;
            }
        }

        if (reserveBytes <= 0 || freeSpace == null || isCancelled()) return result;
        long free = freeSpace();
        if (free >= reserveBytes) return result;

        result.ReclaimNeeded = true;
        result.ReclaimDeficitBytes = reserveBytes - free;
        var candidates = new List<Version>();
        foreach (var (version, newest) in remaining)
        {
            if (newest || now - version.Stamp < RecentVersionAge) result.ReclaimProtected++;
            else candidates.Add(version);
        }
        result.ReclaimAvailableBytes = candidates.Sum(v => v.Length);
        if (result.ReclaimAvailableBytes < result.ReclaimDeficitBytes)
        {
            result.ReclaimSkipped = true;
            return result;
        }

        // Oldest first until the deficit is covered.
        foreach (Version v in candidates.OrderBy(v => v.Stamp))
        {
            if (isCancelled() || result.ReclaimFreedBytes >= result.ReclaimDeficitBytes) break;
            progress?.Invoke(new PruneProgress(PruneStage.Space, result.ReclaimFreedBytes, result.ReclaimDeficitBytes, Path.GetDirectoryName(v.FullPath)));
            if (Delete(archive, v))
            {
                result.ReclaimDeleted++;
                result.ReclaimFreedBytes += v.Length;
                result.Deleted++;
                result.ReclaimedBytes += v.Length;
            }
        }
        return result;
    }

    private static void Collect(string root, ArchiveSource archive, Dictionary<string, List<Version>> groups, PruneResult result,
                                Func<bool> isCancelled, Func<string, bool>? isLiveFile, Action<PruneProgress>? progress)
    {
        var pending = new Stack<string>();
        if (archive.DirectoryExists(root)) pending.Push(root);
        while (pending.Count > 0)
        {
            if (isCancelled()) return;
            string folder = pending.Pop();
            ArchiveDirectoryContent content = archive.ReadDirectory(folder);
            foreach (string sub in content.Directories) pending.Push(sub);
            foreach (ArchiveFileEntry file in content.Files)
            {
                result.CheckedEntries++;
                string name = Path.GetFileName(file.FullPath);
                if (!PairArchiveReader.TryParseArtifact(name, out string logicalName, out DateTime stamp)) continue;
                if (isLiveFile != null && isLiveFile(file.FullPath)) continue;
                string key = Path.Combine(folder, logicalName);
                if (!groups.TryGetValue(key, out List<Version>? list)) groups[key] = list = new List<Version>();
                list.Add(new Version(file.FullPath, stamp, file.Length));
                result.FoundVersions++;
            }
            progress?.Invoke(new PruneProgress(PruneStage.Searching, result.CheckedEntries, 0, folder));
        }
    }

    private static bool Delete(ArchiveSource archive, Version version)
    {
        bool deleted = archive.DeleteFile(version.FullPath);
        if (!deleted) Logging.Internals.Log?.Debug("The old version '{0}' could not be removed", version.FullPath);
        return deleted;
    }
}
