using System;
using System.Collections.Generic;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;

/// <summary>
/// Maps a completed command-line run to a process exit code, so the outcome of
/// the run is visible to the scheduler and to anything else driving the EXE.
///
/// A run that resolved a pair but did not perform the job is not Success,
/// whether the unfinished work was an unverified copy or a folder that could not
/// be backed up. The codes lead back to the engine's own reason strings, which
/// name the cause in full.
/// </summary>
public static class CommandLineExitCode
{
    /// <summary>
    /// Also returned when no pair was recorded since runStarted, since unrecorded pairs are skipped
    /// rather than counted against the run.
    /// </summary>
    public const int Success = 0;

    /// <summary>The run did not complete: it failed before it finished, or it was
    /// cancelled.</summary>
    public const int Failed = 1;

    /// <summary>The run completed but one or more pairs did not copy fully and
    /// verified - the engine named the work that did not carry through in the pairs'
    /// reason strings.</summary>
    public const int CompletedWithProblems = 2;

    /// <summary>No configured pair answers to the requested name.</summary>
    public const int PairNotFound = 3;

    /// <summary>More than one configured pair shares the requested name.</summary>
    public const int AmbiguousPairName = 4;

    /// <summary>The named pair exists but is disabled, so the run did nothing.</summary>
    public const int PairDisabled = 5;

    public static int ForRun(bool completed, IEnumerable<SyncPair> pairs, DateTime runStarted)
    {
        // An incomplete run is Failed before any pair is looked at, whatever the pairs record.
        if (!completed)
            return Failed;

        var didNotCarryThrough = false;
        // A null sequence is treated as empty and yields Success for a completed run.
        foreach (var pair in pairs ?? Array.Empty<SyncPair>())
        {
            // Outcomes left from an earlier run are ignored, so a stale Failed cannot turn this
            // run red.
            if (pair == null || !RunVerdict.RecordedSince(pair, runStarted))
                continue;

            // Outcomes not listed here leave the code unchanged.
            switch (pair.LastRunOutcome)
            {
                case SyncPair.LastRunOutcomeEnum.Failed:
                case SyncPair.LastRunOutcomeEnum.Cancelled:
                    // Failed or Cancelled outranks the problem outcomes: the loop stops at the
                    // first one, even after a problem pair was already seen.
                    return Failed;
                case SyncPair.LastRunOutcomeEnum.CompletedWithErrors:
                case SyncPair.LastRunOutcomeEnum.CompletedWithSkipped:
                case SyncPair.LastRunOutcomeEnum.CompletedWithWarnings:
                    // Only noted, because a later Failed or Cancelled pair must still win.
                    didNotCarryThrough = true;
                    break;
            }
        }

        return didNotCarryThrough ? CompletedWithProblems : Success;
    }
}
