using System;
using System.IO;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;

/// <summary>
/// The change-reaction decision of the manager, as acting logic without the Timer.
///
/// <para>
/// The class holds the state of this decision - debouncer, active run, deferred change -
/// and gets its facts (time, suspend condition, ignored folders) from outside, so that it can
/// be tested without timers.
/// </para>
///
/// <para>
/// While a run is active or everything is suspended, changes are <em>deferred</em>: they do not
/// feed the debouncer, but are handed to it once the run completes or the suspension is lifted.
/// </para>
/// </summary>
public sealed class ContinuousChangeGate
{
    public ContinuousChangeGate(ChangeDebouncer debouncer)
    {
        Debouncer = debouncer ?? throw new ArgumentNullException(nameof(debouncer));
    }

    /// <summary>May be replaced through <see cref="ReplaceDebouncer"/> while the manager runs.</summary>
    public ChangeDebouncer Debouncer { get; private set; }

    /// <summary>
    /// Subtree below which changes do not feed the debouncer at all.
    /// </summary>
    public string IgnoreSubtree { get; set; }

    /// <summary>
    /// The manager's own data folder: changes below it do not feed the debouncer, so that
    /// the program's own writes do not trigger backups.
    /// </summary>
    public string OwnDataFolder { get; set; }

    /// <summary>A backup run is active.</summary>
    public bool RunActive { get; private set; }

    /// <summary>A change arrived during a run or suspension and has not been handed to the debouncer yet.</summary>
    public bool HasDeferredChange { get; private set; }

    /// <summary>
    /// Does the change behind a file path count as feeding the debouncer at all - purely the path
    /// decision, without any further state: changes below the ignored subtree or the own data
    /// folder, and the backup's own archive artifacts, do not count.
    /// </summary>
    public static bool IsRelevantChange(string fullPath, string ignoreSubtree, string ownDataFolder)
    {
        if (string.IsNullOrEmpty(fullPath)) return false;
        // Path exclusions come first so that events from the own data folder never reach the
        // artifact name parse.
        if (ignoreSubtree != null && IsUnderOrEqual(fullPath, ignoreSubtree)) return false;
        if (ownDataFolder != null && IsUnderOrEqual(fullPath, ownDataFolder)) return false;

        // Only the file name is parsed; an archive artifact anywhere in the tree is ignored, not
        // just inside the own data folder.
        if (PairArchiveReader.TryParseArtifact(Path.GetFileName(fullPath), out string _, out DateTime _)) return false;

        return true;
    }

    /// <summary>
    /// Change arrived: starts the window or defers it. Returns whether the debouncer was fed.
    /// </summary>
    public bool OnChange(string fullPath, DateTime now, bool suspendedAll)
    {
        if (!IsRelevantChange(fullPath, IgnoreSubtree, OwnDataFolder)) return false;

        // A deferred change is a single flag: many changes during a run collapse into one
        // NotifyChange when released.
        if (suspendedAll || RunActive)
        {
            HasDeferredChange = true;
            return false;
        }

        Debouncer.NotifyChange(now);
        return true;
    }

    /// <summary>
    /// Change stream has errored (<see cref="FileSystemWatcher.Error"/>): events may have been
    /// lost, so the debouncer is made due at once.
    /// </summary>
    public bool OnWatcherError(DateTime now, bool suspendedAll)
    {
        // A lost event during a run is deferred like a normal change and released as a plain
        // NotifyChange, not as a forced one.
        if (suspendedAll || RunActive)
        {
            HasDeferredChange = true;
            return false;
        }

        Debouncer.ForceDue(now);
        return true;
    }

    /// <summary>A run starts: pending and deferred changes are covered by it.</summary>
    public void OnRunStarted()
    {
        RunActive = true;
        HasDeferredChange = false;
        // Reset here clears a forced state as well, since the run starting now covers whatever the
        // overflow lost.
        Debouncer.Reset();
    }

    /// <summary>Run completed. Returns whether the deferred change was just reinstated in the debouncer.</summary>
    public bool OnRunCompleted(DateTime now, bool suspendedAll)
    {
        // RunActive is cleared before releasing, otherwise ReleaseDeferred would refuse to hand
        // the change over.
        RunActive = false;
        return ReleaseDeferred(now, suspendedAll);
    }

    /// <summary>Suspension lifted: hands a deferred change to the debouncer.</summary>
    public bool OnResumeAll(DateTime now) => ReleaseDeferred(now, suspendedAll: false);

    /// <summary>
    /// Whether a run should start now: not suspended, no run active, and the debouncer is due.
    /// </summary>
    public bool ShouldFire(DateTime now, bool suspendedAll)
        => !suspendedAll && !RunActive && Debouncer.ShouldFire(now);

    /// <summary>Exchanges the debouncer for one with an edited window. The run state is carried over
    /// unchanged; a change pending in the old debouncer makes the new one due at once.</summary>
    public void ReplaceDebouncer(ChangeDebouncer next, DateTime now)
    {
        if (next == null) throw new ArgumentNullException(nameof(next));

        // Read before the swap; the old debouncer's timestamps are not carried over, so the new
        // one is forced due at now instead.
        bool wasPending = Debouncer.IsPending;
        Debouncer = next;

        if (wasPending) next.ForceDue(now);
    }

    /// <param name="suspendedAll">True: keep the deferred change for the resume.</param>
    private bool ReleaseDeferred(DateTime now, bool suspendedAll)
    {
        // A deferred change survives while still suspended and is released later by OnResumeAll.
        if (suspendedAll || RunActive || !HasDeferredChange) return false;

        HasDeferredChange = false;
        Debouncer.NotifyChange(now);
        return true;
    }

    private static bool IsUnderOrEqual(string path, string root)
    {
        if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(root)) return false;

        string r = root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        // A root made only of separators trims to empty and is treated as no root, never as
        // matching everything.
        if (r.Length == 0) return false;
        // The separator check below stops "C:\Data2" from counting as under "C:\Data".
        if (!path.StartsWith(r, StringComparison.OrdinalIgnoreCase)) return false;

        return path.Length == r.Length
            || path[r.Length] == Path.DirectorySeparatorChar
            || path[r.Length] == Path.AltDirectorySeparatorChar;
    }
}
