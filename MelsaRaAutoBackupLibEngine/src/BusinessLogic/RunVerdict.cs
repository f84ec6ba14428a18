using System;
using System.Collections.Generic;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;

/// <summary>
/// Classifies the verdict of a verify-run.
///
/// A verify-run only proves the comparison once every pair has been
/// recorded as an outcome of this run. A corrupt or missing run-state file
/// leaves the pair sections empty, and Verdict treats "not Success" as
/// passing - so a scan that found nothing would otherwise read as green.
/// </summary>
public static class RunVerdict
{
    /// <summary>True when the pair was run during the verify-run started at runStarted
    /// and that run failed.</summary>
    public static bool Failed(SyncPair pair, DateTime runStarted)
        => pair != null && RecordedSince(pair, runStarted) && pair.LastRunOutcome == SyncPair.LastRunOutcomeEnum.Failed;

    /// <summary>The first pair that failed during the verify-run started at runStarted,
    /// or null when none did.</summary>
    public static SyncPair FirstFailed(IEnumerable<SyncPair> pairs, DateTime runStarted)
    {
        // A null sequence is treated as empty, so the answer is null rather than an exception.
        foreach (var pair in pairs ?? Array.Empty<SyncPair>())
        {
            // Pairs are tested in the given order, so the first failure in enumeration order is
            // returned; null entries never match.
            if (Failed(pair, runStarted))
                return pair;
        }

        // Null also covers a run where no pair was recorded since runStarted, so null alone does
        // not prove every pair was checked.
        return null;
    }

    /// <summary>True when the pair was actually run during the verify-run whose engine
    /// started at runStarted, sharing that run's clock - rather than merely carrying an
    /// outcome from an earlier run.</summary>
    public static bool RecordedSince(SyncPair pair, DateTime runStarted)
        => pair != null && pair.LastRunEnd >= runStarted;
}
