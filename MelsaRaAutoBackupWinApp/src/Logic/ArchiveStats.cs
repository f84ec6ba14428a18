using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.Configuration;

namespace MelsaRa.AutoBackup.WinApp.Logic;

/// <summary>
/// Cached totals of a pair's version archive, kept on the configured <see cref="SyncPair"/>.
/// </summary>
/// <remarks>
/// The persisted totals answer without reading the archive. A pair whose totals are still missing
/// fills them in once from a background read of its archive, and the configuration is saved.
/// </remarks>
public static class ArchiveStats
{
    /// <summary>
    /// Guards <see cref="_inFlight"/>.
    /// </summary>
    private static readonly object _gate = new();

    /// <summary>
    /// Pair IDs with a background read under way; a second request for the same pair returns early
    /// until the continuation removes the ID.
    /// </summary>
    private static readonly HashSet<Guid> _inFlight = [];

    /// <summary>
    /// A snapshot of the totals read from the archive. Zero in a field means "not known", so Apply
    /// never records it.
    /// </summary>
    private readonly struct Totals(int versions, long files, long bytes)
    {
        public static Totals Unknown => new(0, 0, 0);

        public int Versions { get; } = versions;

        public long Files { get; } = files;

        public long Bytes { get; } = bytes;
    }

    /// <summary>
    /// True when the pair has a target and has run, but one of its archive totals is not recorded yet.
    /// </summary>
    public static bool NeedsBackfill(SyncPair pair)
        => pair != null
        && !string.IsNullOrEmpty(pair.Right)
        && pair.DateLastRun > DateTime.MinValue
        && (pair.ArchiveVersionCount <= 0 || pair.ArchiveBytes <= 0 || pair.ArchiveFileCount <= 0);

    /// <summary>
    /// Reads the pair's archive on a background thread and applies the result on the captured (UI)
    /// thread, saves the configuration when totals were recorded, then lets
    /// <paramref name="onCompleted"/> refresh the overview. A pair is read by at most one pass at a time.
    /// </summary>
    public static void BackfillAsync(SyncPair pair, Action onCompleted)
    {
        if (pair == null)
        {
            return;
        }

        lock (_gate)
        {
            if (!_inFlight.Add(pair.ID))
            {
                return; // already being read
            }
        }

        // Taken before the task starts so the background read uses the target as it was when
        // asked, not a later edit of the pair.
        var archiveRoot = pair.Right;

        Task.Run(() =>
        {
            try
            {
                var root = PairArchiveReader.BuildTree(archiveRoot, PairArchiveReader.Latest, out var runTimes, null);

                // The run times the reader returns do not include the latest version, so one is
                // added: three earlier runs give four versions.
                return new Totals(runTimes.Count + 1, root.ChildrenCount, root.ChildrenLength);
            }
            catch
            {
                // All zeros here means Apply records nothing, so the pair stays eligible for
                // another backfill later.
                return Totals.Unknown; // an archive that cannot be read is simply not cached
            }
        }).ContinueWith(
            (t) =>
            {
                // The ID is released before Apply and the save, so a failure there cannot leave
                // the pair locked out of later passes.
                lock (_gate)
                {
                    _inFlight.Remove(pair.ID);
                }

                if (!t.IsFaulted && Apply(pair, t.Result))
                {
                    try
                    {
                        // A failed save is ignored; the totals stay in memory and are written with
                        // the next successful save.
                        AppConfig.Save(true);
                    }
                    catch
                    {
                    }
                }

                // Runs on every completion, including when nothing was recorded, so the overview
                // can always refresh.
                onCompleted?.Invoke();
            },
            TaskScheduler.FromCurrentSynchronizationContext());
    }

    /// <summary>
    /// Records only the totals the pair does not have yet; returns whether any was recorded.
    /// </summary>
    private static bool Apply(SyncPair pair, Totals totals)
    {
        var apply = false;

        // A total is only set when it is missing, so values already kept on the pair are never
        // overwritten by a backfill read.
        if (pair.ArchiveVersionCount <= 0 && totals.Versions > 0)
        {
            pair.ArchiveVersionCount = totals.Versions;
            apply = true;
        }

        if (pair.ArchiveFileCount <= 0 && totals.Files > 0)
        {
            pair.ArchiveFileCount = totals.Files;
            apply = true;
        }

        if (pair.ArchiveBytes <= 0 && totals.Bytes > 0)
        {
            pair.ArchiveBytes = totals.Bytes;
            apply = true;
        }

        if (apply)
        {
            // The timestamp moves only when at least one total was actually recorded.
            pair.ArchiveTotalsAsOf = DateTime.Now;
        }

        return apply;
    }
}
