using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.Shared.Lib.Base.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MelsaRa.AutoBackup.LibEngine.Configuration;

/// <summary>
/// Folds the configuration on disk into the one a save is about to write - so that the save preserves what some other
/// process changed since this one loaded, instead of writing back a picture of the file that is already out of date.
///
/// What is merged:
/// - Pairs: a pair that only exists on disk is adopted, unless this process deleted it (its ID is among the removed ones).
/// - Pairs on both sides: the more recently edited definition wins.
/// - Run state of a pair: the more recent run wins - the run bookkeeping as a whole (when, how it ended) and the
///   scheduler's position (next due, skip).
/// - Activity log: both histories are kept; entries are deduplicated on timestamp, kind and text, and the newest ones are
///   kept up to the capacity the log has.
/// </summary>
internal static class ConfigMerge
{
    /// <summary>
    /// Both settings must exist; with either one null nothing is merged and the save writes the
    /// in-memory state unchanged.
    /// </summary>
    public static void Apply(Settings? inMemory, Settings? onDisk, ICollection<Guid>? removedPairIds)
    {
        if (inMemory == null || onDisk == null) return;

        // Pairs before activity; the two steps touch separate lists, so the order has no other
        // effect.
        MergePairs(inMemory, onDisk, removedPairIds);
        MergeActivity(inMemory, onDisk);
    }

    private static void MergePairs(Settings inMemory, Settings onDisk, ICollection<Guid>? removedPairIds)
    {
        if (inMemory.Pairs == null) return;
        // An empty list on disk adds nothing, and pairs only this process has are kept either way.
        if (onDisk.Pairs == null || onDisk.Pairs.Count == 0) return;

        var ourPairs = new Dictionary<Guid, SyncPair>();
        foreach (var pair in inMemory.Pairs)
            if (pair != null) ourPairs[pair.ID] = pair;

        foreach (var theirs in onDisk.Pairs)
        {
            if (theirs == null) continue;

            if (ourPairs.TryGetValue(theirs.ID, out var ours))
            {
                // A known pair is merged in place and never added twice.
                MergePair(inMemory.Pairs, ours, theirs);
                continue;
            }

            // A pair we do not know. If this process deleted it, leave it out; otherwise someone else added it - keep it.
            if (removedPairIds != null && removedPairIds.Contains(theirs.ID)) continue;

            inMemory.Pairs.Add(theirs);
            Internals.Log?.Info("Configuration merge: adopting pair '{0}' - another process created it.", theirs.Name ?? string.Empty);
        }
    }

    private static void MergePair(SyncPairCollection pairs, SyncPair ours, SyncPair theirs)
    {
        // On equal edit times our definition stays; the disk version must be strictly newer.
        bool theirDefinitionIsNewer = theirs.DateLastModified > ours.DateLastModified;
        bool theirRunIsNewer = RunStamp(theirs) > RunStamp(ours);

        if (theirDefinitionIsNewer)
        {
            // Their definition replaces ours, but when our run is as new or newer its run state is
            // first copied onto their object, so neither the edit nor our run is lost.
            if (!theirRunIsNewer) CopyRunState(ours, theirs);

            // The replacement keeps the pair's position in the list.
            int i = pairs.IndexOf(ours);
            if (i >= 0) pairs[i] = theirs;

            Internals.Log?.Info("Configuration merge: pair '{0}' was edited elsewhere - taking that version.", theirs.Name ?? string.Empty);
            return;
        }

        // Neither definition nor run is newer on disk: ours is written as is.
        if (!theirRunIsNewer) return;

        CopyRunState(theirs, ours);

        Internals.Log?.Info("Configuration merge: pair '{0}' ran in another process - keeping that run state (last run {1}).",
           ours.Name ?? string.Empty, RunStamp(ours).ToString("g"));
    }

    /// <summary>The time stamp telling how recently a pair ran: the later of its last start and last end.</summary>
    private static DateTime RunStamp(SyncPair pair)
        => pair.LastRunEnd > pair.DateLastRun ? pair.LastRunEnd : pair.DateLastRun;

    /// <summary>Copies the run state of one version of the pair to the other - when it ran and what was recorded for that run.</summary>
    private static void CopyRunState(SyncPair from, SyncPair to)
    {
        // The whole run record is copied together so that start, end, outcome and counts always
        // describe the same run.
        to.DateLastRun = from.DateLastRun;
        to.LastRunEnd = from.LastRunEnd;

        to.LastRunOutcome = from.LastRunOutcome;
        to.LastRunError = from.LastRunError;
        to.LastRunErrorCount = from.LastRunErrorCount;
        to.LastRunErrorReason = from.LastRunErrorReason;
        to.LastRunErrorExample = from.LastRunErrorExample;
        to.LastRunLockedCount = from.LastRunLockedCount;
        to.LastRunGoneCount = from.LastRunGoneCount;
        to.LastRunSkippedCount = from.LastRunSkippedCount;
        to.LastRunSkippedBytes = from.LastRunSkippedBytes;

        to.ArchiveFileCount = from.ArchiveFileCount;
        to.ArchiveBytes = from.ArchiveBytes;
        to.ArchiveVersionCount = from.ArchiveVersionCount;
        to.ArchiveTotalsAsOf = from.ArchiveTotalsAsOf;

        to.DestinationVolume = from.DestinationVolume;
        to.SourceVolume = from.SourceVolume;

        // The schedule position is copied only when both versions have a schedule; otherwise it
        // keeps its own.
        if (from.Schedule != null && to.Schedule != null)
        {
            to.Schedule.NextRun = from.Schedule.NextRun;
            to.Schedule.SkipUntil = from.Schedule.SkipUntil;
            to.Schedule.SkipReason = from.Schedule.SkipReason;
        }
    }

    private static void MergeActivity(Settings inMemory, Settings onDisk)
    {
        // Nothing on disk to add: our log stays exactly as it is, including its order.
        if (onDisk.ActivityLog == null || onDisk.ActivityLog.Count <= 0) return;
        var entries = inMemory.ActivityLog ?? (inMemory.ActivityLog = []);
        // Ordinal keys, so entries that differ only in case or culture are kept apart.
        var known = new HashSet<string>(StringComparer.Ordinal);
        foreach (var entry in entries)
            if (entry != null) known.Add(KeyOf(entry));

        bool changed = false;
        foreach (var entry in onDisk.ActivityLog)
        {
            // HashSet.Add returns false for a key already seen, which also drops duplicates within
            // the disk log itself.
            if (entry == null || !known.Add(KeyOf(entry))) continue;

            entries.Add(entry);
            changed = true;
        }

        // Re-sorting and trimming happen only when something was added.
        if (!changed) return;

        // The log is kept newest-first and capped at its capacity.
        var merged = entries
           .OrderByDescending(e => e.When)
           .Take(Settings.MaxActivityEntriesForMerge)
           .ToList();

        // The list object is refilled rather than replaced, so the reference held by Settings
        // stays valid.
        entries.Clear();
        entries.AddRange(merged);
    }

    /// <summary>
    /// Identifies an entry by its time stamp, kind and text.
    /// </summary>
    private static string KeyOf(ActivityEntry entry)
        => entry.When.Ticks.ToString(CultureInfo.InvariantCulture) + "\0" + entry.Kind + "\0" + entry.Text;
}
