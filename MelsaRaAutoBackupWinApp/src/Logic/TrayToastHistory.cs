using System;
using System.Collections.Generic;
using System.Linq;

namespace MelsaRa.AutoBackup.WinApp.Logic;

/// <summary>
/// Remembers which toasts were shown, in the order they appeared, so that a
/// click can be answered with where it should lead.
/// </summary>
internal sealed class TrayToastHistory
{
    // At most this many closed toasts are remembered, and none older than
    // ParkedLifetime.
    private const int MaxParked = 20;

    /// <summary>
    /// Entries are dropped by when they were shown, not when they closed.
    /// </summary>
    private static readonly TimeSpan ParkedLifetime = TimeSpan.FromHours(12);

    private Entry? _onScreen;
    private readonly System.Func<DateTime> _now;
    private readonly List<Entry> _parked = [];

    public TrayToastHistory() : this(() => DateTime.Now) { }

    internal TrayToastHistory(System.Func<DateTime> now)
    {
        // The clock is injectable so pruning by age can be driven by a fixed time; null falls back
        // to the local clock.
        _now = now ?? (() => DateTime.Now);
    }

    private sealed class Entry
    {
        public DateTime ShownAt { get; init; }
        public NotifyTarget Target { get; init; } = NotifyTarget.Home;
    }

    /// <summary>
    /// A new toast appeared. Whatever was on screen is remembered as closed.
    /// </summary>
    public void Shown(NotifyTarget target)
    {
        Park();
        // A null target is replaced by Home, so a click never returns null.
        _onScreen = new Entry { Target = target ?? NotifyTarget.Home, ShownAt = _now() };
    }

    /// <summary>
    /// The one on screen closed. It is remembered, so that a later click can
    /// still be answered.
    /// </summary>
    public void Closed() => Park();

    /// <summary>
    /// A toast was clicked. Answers with the target of the one on screen, or
    /// with the one the remembered toasts agree on, and forgets them all: a
    /// toast is a thing said once.
    /// </summary>
    public NotifyTarget Clicked()
    {
        NotifyTarget target;
        if (_onScreen is not null)
        {
            target = _onScreen.Target;
        }
        else
        {
            // Prune before agreeing so expired toasts do not sway where the click leads.
            Prune();
            target = Agree([.. (_parked.Select(e => e.Target))]);
        }

        _onScreen = null;
        // Everything is forgotten after a click, so a second click with nothing shown leads Home.
        _parked.Clear();
        return target;
    }

    /// <summary>True while a toast is on screen and nobody has closed it.</summary>
    public bool IsOnScreen => _onScreen is not null;

    /// <summary>How many closed toasts are still remembered.</summary>
    public int ParkedCount { get { Prune(); return _parked.Count; } }

    /// <summary>
    /// Where a click leads when it could not be attributed to one toast. If
    /// every candidate is about the same pair, the latest one; if not, "Home".
    /// </summary>
    internal static NotifyTarget Agree(IReadOnlyList<NotifyTarget> candidates)
    {
        if (candidates is null || candidates.Count == 0)
            return NotifyTarget.Home;

        if (candidates.Count == 1)
            return candidates[0];

        var pair = candidates[0].PairId;
        // One differing pair among the remembered toasts is enough to send the click Home.
        if (!candidates.All(t => t.PairId == pair))
            return NotifyTarget.Home;

        // The latest one closed is the tie-break.
        return candidates[candidates.Count - 1];
    }

    private void Park()
    {
        if (_onScreen is not null)
            _parked.Add(_onScreen);

        _onScreen = null;
        Prune();
    }

    private void Prune()
    {
        var cutoff = _now() - ParkedLifetime;
        _parked.RemoveAll(e => e.ShownAt < cutoff);

        // Oldest first: entries are appended in order, so index 0 is the earliest parked.
        while (_parked.Count > MaxParked)
            _parked.RemoveAt(0);
    }
}
