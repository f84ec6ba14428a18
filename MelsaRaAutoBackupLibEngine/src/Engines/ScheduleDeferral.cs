using System;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.Shared.Lib.Base.Logging;
using Logging = MelsaRa.Shared.Lib.Base.Logging;

#nullable enable
namespace MelsaRa.AutoBackup.LibEngine.Engines;

/// <summary>
/// Zurückstellen des nächsten automatischen Laufs eines Paares nach einem
/// Abbruch.
/// </summary>
public static class ScheduleDeferral
{
    /// <summary>
    /// Stellt den nächsten automatischen Lauf nach einem Abbruch durch den
    /// Benutzer bis <see cref="ScheduleCalculator.CancelDeferralUntil"/>
    /// zurück. Eine bereits gleich weit oder später gesetzte Grenze bleibt
    /// unverändert und wird geliefert.
    /// </summary>
    public static DateTime? AfterUserCancel(SyncPair? pair, DateTime cancelledAt)
    {
        Scheduling? s = pair?.Schedule;
        if (s == null)
            return null;

        DateTime? target = ScheduleCalculator.CancelDeferralUntil(s, cancelledAt);
        if (target is null)
            return null;

        // The deferral only moves forward; an existing later SkipUntil, whatever its cause, is
        // kept and its cause is left as it was.
        if (s.SkipUntil is null || s.SkipUntil.Value < target.Value)
        {
            // Changes the schedule object in place; saving it is left to the caller.
            s.DeferUntil(target.Value, Scheduling.SkipCause.User);
            // pair is not null here because s was read through it.
            Logging.Internals.Log?.Info("Pair '{0}' was cancelled - the next automatic run is deferred to {1}", pair!.Name ?? string.Empty, target.Value.ToString("g"));
            return target;
        }
        return s.SkipUntil;
    }
}
