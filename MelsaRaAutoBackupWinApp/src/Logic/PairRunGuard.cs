using System;
using System.Collections.Generic;

namespace MelsaRa.AutoBackup.WinApp.Logic;

/// <summary>
/// Marks a pair as being run, so that the agent and an interactive run never work on the same
/// pair at the same time.
/// </summary>
public sealed class PairRunGuard : IDisposable
{
    private static readonly HashSet<Guid> _held = new();

    private readonly Guid _pairId;
    private bool _released;

    private PairRunGuard(Guid pairId) => _pairId = pairId;

    /// <summary>
    /// Takes the pair for the caller; null when another run already holds it. Disposing the
    /// returned guard releases the pair.
    /// </summary>
    public static PairRunGuard? TryAcquire(Guid pairId)
    {
        lock (_held)
        {
            return _held.Add(pairId) ? new PairRunGuard(pairId) : null;
        }
    }

    public void Dispose()
    {
        lock (_held)
        {
            if (_released) return;
            _released = true;
            _held.Remove(_pairId);
        }
    }
}
