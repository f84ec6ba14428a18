using System;
using System.Collections.Generic;
using System.Linq;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;

/// <summary>
/// The backup engine's single run and its sleep/resume memory, kept together.
///
/// One engine runs at a time, so a run in progress occupies one slot. The run, the
/// start that continues it and its pairs are registered together and cleared together
/// when the run ends. The resume hand-off of <see cref="StopForSystem"/> keeps the
/// stopped run's start and pairs for one more start.
/// </summary>
public sealed class SleepResumeSlot<TRun> where TRun : class
{
    /// <summary>The engine's run in progress, or null when it is idle.</summary>
    public TRun Current { get; private set; }

    /// <summary>What is needed to start Current over as though it had just been started,
    /// from its first pair. A missing value does not forbid a start; it forbids the
    /// resume hand-off, which has nothing to hand off to.</summary>
    public Action ContinueRun { get; private set; }

    /// <summary>The pairs behind Current - their outcomes are the record of what a
    /// stopped run had done. Meaningful only while Current is set; a missing value holds
    /// a run Register was never given, and that run has nothing to resume.</summary>
    public IReadOnlyList<SyncPair> Pairs { get; private set; } = NoPairs;

    public bool HasPendingResume => _pendingResume != null;

    /// <summary>Start a run, taking over from any run still believed to be in progress.</summary>
    public void Register(TRun run, Action continueRun, IEnumerable<SyncPair> pairs)
    {
        if (run == null)
            throw new ArgumentNullException(nameof(run));

        Current = run;
        ContinueRun = continueRun;
        // Nulls are dropped and the list is copied, so later changes to the caller's sequence do
        // not reach Pairs.
        Pairs = pairs?.Where(p => p != null).ToList() ?? new List<SyncPair>();
    }

    /// <summary>Record that a run has ended on its own. A run that has been moved to or
    /// stopped since is not this one, and the slot is left to that run.</summary>
    public bool Unregister(TRun run)
    {
        // Reference equality is used, so a run that ended after another Register took over the
        // slot leaves that newer run untouched.
        if (run == null || !ReferenceEquals(Current, run))
            return false;

        Current = null;
        ContinueRun = null;
        Pairs = NoPairs;

        return true;
    }

    /// <summary>Record that the system stopped the current run for suspension. Returns
    /// the run to stop, or null when there is none.
    ///
    /// When the run has a start to continue it, that start and the run's pairs are kept
    /// for the resume hand-off.</summary>
    public TRun StopForSystem()
    {
        var run = Current;

        if (run == null)
            return null;

        // Recorded even without ContinueRun, so WasStoppedBySystem holds for a run that cannot be
        // resumed.
        _stoppedBySystem = run;

        // The pairs are copied, so a later Register does not change what the resume
        // hands back.
        if (ContinueRun != null)
        {
            _pendingResume = ContinueRun;
            // Snapshot taken here because Pairs is replaced by the next Register or Unregister.
            _pendingPairs = Pairs.ToList();
        }

        return run;
    }

    public bool WasStoppedBySystem(TRun run)
        => run != null && ReferenceEquals(_stoppedBySystem, run);

    /// <summary>Take the resume hand-off recorded by StopForSystem, clearing it so the
    /// system's resume notification - or a later one - cannot replay the run by accident.
    /// The start handed back is the one recorded when the system stopped the run, not
    /// one registered since.</summary>
    public bool TryTakePendingResume(out Action continueRun, out List<SyncPair> pairs)
    {
        continueRun = _pendingResume;
        pairs = _pendingPairs;

        // With nothing pending, pairs comes back as a new empty list, never null.
        if (_pendingResume == null)
        {
            pairs = new List<SyncPair>();

            return false;
        }

        _pendingResume = null;
        _pendingPairs = new List<SyncPair>();

        // The stopped marker survives only while that run still occupies the slot; otherwise
        // taking the resume clears it.
        if (_stoppedBySystem != null && !ReferenceEquals(_stoppedBySystem, Current))
            _stoppedBySystem = null;

        return true;
    }

    private static readonly IReadOnlyList<SyncPair> NoPairs = Array.Empty<SyncPair>();

    private TRun _stoppedBySystem;
    private Action _pendingResume;
    private List<SyncPair> _pendingPairs = new();
}
