using System.Collections.Generic;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;

namespace MelsaRa.AutoBackup.WinApp.Logic;

/// <summary>
/// What one engine reports about a whole batch - the totals, which pairs ended with a failure,
/// an error, a warning, a skip or a full destination, and why the batch stopped.
/// </summary>
internal sealed class RunOutcome
{
    /// <summary>The pairs handed to the engine, in the order the engine runs them.</summary>
    public IReadOnlyList<SyncPair> Pairs { get; set; } = new List<SyncPair>();

    /// <summary>The number of pairs the engine ran.</summary>
    public int Ran { get; set; }

    /// <summary>Files copied across the whole batch.</summary>
    public long Files { get; set; }

    /// <summary>Bytes moved across the whole batch.</summary>
    public long Bytes { get; set; }

    /// <summary>The pair that failed and stopped the batch, or null when no pair failed.</summary>
    public SyncPair? FailedPair { get; set; }

    /// <summary>The failure message of the pair that stopped the batch, or empty when none failed.</summary>
    public string FailedMessage { get; set; } = string.Empty;

    /// <summary>The pair that ended with an error, or null when none did.</summary>
    public SyncPair? ErrorPair { get; set; }

    /// <summary>The pair that ended with a warning, or null when none did.</summary>
    public SyncPair? WarningPair { get; set; }

    /// <summary>The pair that was skipped, or null when none was.</summary>
    public SyncPair? SkippedPair { get; set; }

    /// <summary>The shortfall reported for <see cref="SkippedPair"/>.</summary>
    public long SkippedShortfall { get; set; }

    /// <summary>The pair whose destination drive was out of space, or null when no pair was.</summary>
    public SyncPair? FullPair { get; set; }

    /// <summary>How many bytes the destination drive of <see cref="FullPair"/> was short.</summary>
    public long FullShortfall { get; set; }

    /// <summary>True when the owner cancelled the running job.</summary>
    public bool Cancelled { get; set; }

    /// <summary>True when the running job was interrupted.</summary>
    public bool Interrupted { get; set; }

    /// <summary>The source behind <see cref="WarningPair"/>, or empty when the warning is the
    /// pair's own.</summary>
    public string WarningSource { get; set; } = string.Empty;
}
