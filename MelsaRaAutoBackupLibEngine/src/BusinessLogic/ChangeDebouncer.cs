using System;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;

/// <summary>
/// Bündelt einen Strom von Änderungs-Ereignissen zu höchstens einem Auslöser.
///
/// <para>
/// Jede Änderung zieht ein ruhiges Fenster neu auf; fällig ist die Sicherung, sobald das
/// Fenster ohne weitere Änderung verstrichen ist. Das fixe Ende - erste Änderung plus das
/// Fenster mal (Anzahl Verschiebungen + 1) - sorgt dafür, dass ein endloser Datenstrom
/// trotzdem irgendwann eine Sicherung auslöst.
/// </para>
///
/// <para>
/// Bewusst eine reine Zeitlogik ohne Timer und ohne Dateizugriff: Ereignisse und Bewertungen
/// bekommen ihren Zeitpunkt von aussen.
/// </para>
/// </summary>
public sealed class ChangeDebouncer
{
    /// <summary>
    /// Must be positive: with a zero window a change would be due the moment it arrives, and the
    /// cap would collapse onto the first change.
    /// </summary>
    private readonly TimeSpan _quietWindow;
    /// <summary>
    /// Zero is allowed and means no deferral at all: the cap equals first change plus one window,
    /// e.g. 30 s window and 3 deferrals gives a cap 120 s after the first change.
    /// </summary>
    private readonly int _maxDeferrals;

    /// <summary>
    /// All fields below are read and written only under _lock, because events and evaluations
    /// arrive on different threads.
    /// </summary>
    private bool _pending;
    private DateTime _firstChange;
    private DateTime _lastChange;

    // Eine erzwungene Fälligkeit (Watcher-Überlauf): die eigentliche Änderung ist
    // verloren, und wer Ruhe verlangt, bekäme sie nie. Der nächste Bewertungszeitpunkt
    // liegt deshalb direkt bei der letzten Änderung.
    private bool _forced;

    private readonly object _lock = new object();

    public ChangeDebouncer(TimeSpan quietWindow, int maxDeferrals)
    {
        if (quietWindow <= TimeSpan.Zero) throw new ArgumentOutOfRangeException(nameof(quietWindow));
        if (maxDeferrals < 0) throw new ArgumentOutOfRangeException(nameof(maxDeferrals));
        _quietWindow = quietWindow;
        _maxDeferrals = maxDeferrals;
    }

    /// <summary>Eine Änderung ist eingetroffen; setzt das ruhige Fenster ab diesem Zeitpunkt neu zurück.</summary>
    public void NotifyChange(DateTime now)
    {
        lock (_lock)
        {
            // Only the first change of a burst fixes _firstChange; later ones move just
            // _lastChange, so the cap stays anchored while the quiet end keeps sliding.
            if (!_pending)
            {
                _pending = true;
                _firstChange = now;
            }

            _lastChange = now;
        }
    }

    /// <summary>
    /// Ein Auslöser, der nicht mehr aufgeschoben werden kann (Watcher-Überlauf): ab jetzt gilt
    /// "fällig", unabhängig vom ruhigen Fenster.
    /// </summary>
    public void ForceDue(DateTime now)
    {
        lock (_lock)
        {
            // Der Überlauf steht für beliebig viele verlorene Ereignisse: Auch ohne anstehende
            // Änderung wird deshalb ein Lauf fällig.
            if (!_pending)
            {
                _pending = true;
                _firstChange = now;
                _lastChange = now;
            }

            _forced = true;
        }
    }

    /// <summary>Ob eine Änderung ansteht, die noch nicht zu einer Sicherung geführt hat.</summary>
    public bool IsPending
    {
        get { lock (_lock) return _pending; }
    }

    /// <summary>
    /// Der nächste Zeitpunkt, zu dem eine Bewertung etwas ändern kann: <c>null</c>, wenn nichts
    /// ansteht.
    /// </summary>
    public DateTime? NextEvaluationAt
    {
        get
        {
            lock (_lock)
            {
                if (!_pending) return null;
                // When forced, _lastChange is already in the past or now, so the caller evaluates
                // immediately instead of waiting for a window.
                return _forced ? (DateTime?)_lastChange : FireAt();
            }
        }
    }

    /// <summary>
    /// Fragt, ob <paramref name="now"/> der Zeitpunkt ist, die Sicherung tatsächlich zu starten.
    /// Liegt <paramref name="now"/> sowohl vor dem Ende des ruhigen Fensters als auch vor dem Deckel
    /// aus <see cref="_maxDeferrals"/>, kommt <c>false</c>.
    /// </summary>
    public bool ShouldFire(DateTime now)
    {
        lock (_lock)
        {
            if (!_pending) return false;
            if (_forced) return true;
            return now >= FireAt();
        }
    }

    /// <summary>Nach einem Lauf wieder leer - die nächste Änderung startet wieder ein ganzes Fenster.</summary>
    public void Reset()
    {
        lock (_lock)
        {
            // The timestamps are left stale on purpose: they are only read while _pending is true,
            // and the next NotifyChange or ForceDue overwrites both.
            _pending = false;
            _forced = false;
        }
    }

    private DateTime FireAt()
    {
        DateTime quiet = _lastChange + _quietWindow;
        // Example: window 10 s, maxDeferrals 2, first change at 0 s: cap at 30 s. Ticks are
        // multiplied in long; only an extreme window times deferral count could overflow.
        DateTime cap = _firstChange + TimeSpan.FromTicks(_quietWindow.Ticks * (_maxDeferrals + 1));

        // With steady changes every 5 s the quiet end keeps moving (last+10 s) but the cap at 30 s
        // wins, so a continuous stream still fires.
        return quiet < cap ? quiet : cap; // der frühere Zeitpunkt gewinnt
    }
}
