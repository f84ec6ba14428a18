using System.Collections.Generic;
using System.Linq;
using MelsaRa.AutoBackup.LibEngine.Sync;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;

/// <summary>Live count of a run's failed files by reason, for the progress display.</summary>
public sealed class RunErrorTally
{
    private readonly object _gate = new();
    private readonly Dictionary<RunIssueReason, int> _counts = new();

    /// <summary>Counts one failure of <paramref name="reason"/>.</summary>
    public void Note(RunIssueReason reason, string relativePath, string message)
    {
        lock (_gate)
        {
            _counts.TryGetValue(reason, out int count);
            _counts[reason] = count + 1;
        }
    }

    public int CountOf(RunIssueReason reason)
    {
        lock (_gate) return _counts.TryGetValue(reason, out int count) ? count : 0;
    }

    /// <summary>The reasons seen, most frequent first.</summary>
    public IReadOnlyList<RunIssueReason> ReasonsByCount()
    {
        lock (_gate) return _counts.OrderByDescending(p => p.Value).ThenBy(p => p.Key).Select(p => p.Key).ToList();
    }
}
