using System;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;

#nullable enable
namespace MelsaRa.AutoBackup.LibEngine.Engines;

/// <summary>
/// Berechnung des Fälligkeitszeitpunkts für die automatischen Läufe.
/// </summary>
public static class ScheduleCalculator
{
    /// <summary>
    /// Ein reiner Dauerlauf (<see cref="Scheduling.RecurrencePattern.Continuous"/>)
    /// hat keinen Kalenderzeitpunkt, zu dem er fällig wird. Liegt sein letzter
    /// Lauf länger als <see cref="ContinuousSafetyNet"/> zurück, wird er
    /// dennoch als fällig erkannt, damit ein ausgebliebener Dauerlauf nicht
    /// dauerhaft ausbleibt.
    /// </summary>
    public static readonly TimeSpan ContinuousSafetyNet = TimeSpan.FromHours(24);

    /// <summary>
    /// Wartezeit, um die ein abgebrochener Dauerlauf zurückgestellt wird
    /// (<see cref="CancelDeferralUntil"/>).
    /// </summary>
    public static readonly TimeSpan ContinuousFallbackInterval = TimeSpan.FromHours(1);

    /// <summary>
    /// Standard-Aufholzeitraum für verpasste Ausführungen.
    /// </summary>
    public static readonly TimeSpan DefaultMissedRunCatchUp = TimeSpan.FromHours(12);

    /// <summary>
    /// Mindestabstand eines geplanten Termins vom Bezugszeitpunkt.
    /// </summary>
    public static readonly TimeSpan MinimumLeadTime = TimeSpan.FromMinutes(5);

    /// <summary>Standardintervall in Minuten, wenn keines angegeben ist.</summary>
    public const int DefaultIntervalMinutes = 60;

    /// <summary>
    /// Anteil der Periode, der zwischen letztem Lauf und nächster
    /// Intervallstelle mindestens liegen muss.
    /// </summary>
    public const double MinimumGapFactor = 0.5;

    /// <summary>
    /// Ist der Rhythmus eine intervallgebundene Wiederholung (stündlich),
    /// deren nächster Termin sich aus dem letzten Lauf ableitet.
    /// </summary>
    public static bool IsIntervalCadence(Scheduling? s)
    {
        return s != null && s.Recurrence == Scheduling.RecurrencePattern.Hourly;
    }

    /// <summary>
    /// Ist der Rhythmus der dauerhafte Lauf
    /// (<see cref="Scheduling.RecurrencePattern.Continuous"/>). Es gibt
    /// keinen Kalenderzeitpunkt.
    /// </summary>
    public static bool IsContinuous(Scheduling? s)
    {
        return s != null && s.Recurrence == Scheduling.RecurrencePattern.Continuous;
    }

    /// <summary>
    /// Wirksame Ruhezeit eines Dauerlaufs: die in der Konfiguration
    /// genannte Sekundenzahl, oder, wenn keine angegeben ist, der
    /// Standardwert je nach Zieltyp (<see cref="Scheduling.DefaultDebounceSecondsBackup"/>
    /// für eine einseitige oder
    /// <see cref="Scheduling.DefaultDebounceSecondsTwoWay"/> für einen
    /// zweiseitigen Abgleich).
    /// </summary>
    public static TimeSpan EffectiveDebounce(Scheduling s, bool isTwoWay)
    {
        var seconds = s.DebounceSeconds > 0
            ? s.DebounceSeconds
            : isTwoWay ? Scheduling.DefaultDebounceSecondsTwoWay : Scheduling.DefaultDebounceSecondsBackup;
        return TimeSpan.FromSeconds(seconds);
    }

    /// <summary>
    /// Ist seit dem letzten Lauf ein neuer Termin fällig?
    /// </summary>
    public static bool IsDue(Scheduling s, DateTime lastRun, DateTime now)
    {
        if (s == null || !s.Enabled) return false;
        if (IsSkipped(s, now)) return false;

        if (IsContinuous(s))
        {
            // Ein Dauerlauf hat keinen Kalenderzeitpunkt; das Sicherungsnetz
            // <see cref="ContinuousSafetyNet"/> fängt einen ausgebliebenen Lauf auf.
            if (lastRun == default) return true;
            // The debounce setting plays no part here; a continuous pair becomes due by calendar
            // only once a full day passes without a run.
            return now - lastRun >= ContinuousSafetyNet;
        }

        if (IsIntervalCadence(s))
        {
            // Interval and continuous cadences run at once if they have never run, while calendar
            // cadences below never count as due in that case; IsPairDue handles them through the
            // stored NextRun.
            if (lastRun == default) return true;
            return now >= NextIntervalSlotAfter(s, lastRun);
        }

        if (lastRun == default) return false;
        // Due once the first calendar slot after the last run has passed, so several missed slots
        // still produce only one run.
        return NextCalendarBoundaryAfter(s, lastRun) <= now;
    }

    /// <summary>
    /// Ist das <b>Paar</b> seit dem letzten Lauf fällig?
    ///
    /// Ist ein Paar mit Kalenderrhythmus (weder Intervall noch Dauerlauf) <b>nie gelaufen</b>,
    /// wird es fällig, sobald sein gespeicherter <see cref="Scheduling.NextRun"/>
    /// erreicht ist; ohne diesen Termin ist es nicht fällig. Sonst gilt
    /// <see cref="IsDue"/>.
    /// </summary>
    public static bool IsPairDue(Scheduling s, DateTime lastRun, DateTime now)
    {
        if (s == null || !s.Enabled) return false;
        if (IsSkipped(s, now)) return false;

        // The NextRun shortcut applies only to never-run calendar pairs; interval and continuous
        // pairs fall through to IsDue, which runs them immediately.
        if (!IsIntervalCadence(s) && !IsContinuous(s))
        {
            if (lastRun == default)
            {
                if (s.NextRun.HasValue)
                {
                    // Der erste Lauf liegt erst dann an, wenn der gespeicherte
                    // Termin erreicht ist.
                    return now >= s.NextRun.Value;
                }
                return false;
            }
            // Ein Paar, das bereits gelaufen ist, wird an seinem Rhythmus
            // gemessen.
        }
        return IsDue(s, lastRun, now);
    }
    /// <summary>
    /// Nächste Ausführung; <c>null</c> bei fehlendem oder abgeschaltetem
    /// Zeitplan. Während einer Aussetzung wird deren Grenze gemeldet; ein
    /// bereits überschrittener Termin wird als <paramref name="now"/> gemeldet.
    /// </summary>
    public static DateTime? NextRun(Scheduling s, DateTime lastRun, DateTime now)
    {
        if (s == null || !s.Enabled) return null;
        // Returns SkipUntil even when the next regular slot would come later.
        if (IsSkipped(s, now)) return s.SkipUntil;

        if (IsContinuous(s))
        {
            if (lastRun == default) return now;

            DateTime next = lastRun + ContinuousSafetyNet;
            // An overdue time is reported as now, so callers never see a time in the past.
            return next < now ? now : next;
        }

        if (IsIntervalCadence(s))
        {
            if (lastRun == default) return now;
            DateTime slot = NextIntervalSlotAfter(s, lastRun);
            return slot < now ? now : slot;
        }

        // An overdue calendar slot is reported as now; a never-run schedule reports the next
        // boundary after now.
        if (lastRun != default && NextCalendarBoundaryAfter(s, lastRun) <= now)
            return now;
        return NextCalendarBoundaryAfter(s, lastRun == default ? now : lastRun);
    }

    /// <summary>
    /// Ist eine Ausführung gerade ausgesetzt?
    /// </summary>
    public static bool IsSkipped(Scheduling? s, DateTime now)
    {
        // SkipUntil is exclusive: at exactly SkipUntil the schedule is no longer skipped.
        return s?.SkipUntil != null && now < s.SkipUntil.Value;
    }

    /// <summary>
    /// Zeitpunkt, bis zu dem eine ausgesetzte Ausführung aus Sicht des
    /// Rhythmus reicht: bei einem intervallgebundenen Rhythmus die nächste
    /// Intervallstelle, bei einem kalenderfesten der nächste Kalendertermin.
    /// Für einen Dauerlauf oder einen abgeschalteten Zeitplan <c>null</c>.
    /// </summary>
    public static DateTime? SkipTarget(Scheduling? s, DateTime skipped)
    {
        if (s == null || !s.Enabled || IsContinuous(s)) return null;
        if (IsIntervalCadence(s)) return NextIntervalSlotAfter(s, skipped);
        return NextCalendarBoundaryAfter(s, skipped);
    }

    /// <summary>
    /// Zeitpunkt, bis zu dem der nächste automatische Lauf nach einem Abbruch
    /// zurückgestellt wird: bei einem Dauerlauf um
    /// <see cref="ContinuousFallbackInterval"/>, sonst bis
    /// <see cref="SkipTarget"/>.
    /// </summary>
    public static DateTime? CancelDeferralUntil(Scheduling? s, DateTime cancelledAt)
    {
        if (s == null || !s.Enabled) return null;
        if (IsContinuous(s))
            return cancelledAt + ContinuousFallbackInterval;
        return SkipTarget(s, cancelledAt);
    }

    /// <summary>
    /// Für einen intervallgebundenen Rhythmus, dessen Termin nach dem letzten
    /// Lauf bereits verstrichen ist: die nächste Rasterstelle, mindestens
    /// <see cref="MinimumLeadTime"/> nach <paramref name="now"/>.
    ///
    /// <paramref name="catchUpAfter"/> deckelt die Aufholung: liegt der letzte
    /// Lauf mindestens so lange zurück, wird <c>null</c> geliefert, ebenso bei
    /// einem nie gelaufenen, ausgesetzten oder nicht fälligen Zeitplan.
    /// </summary>
    public static DateTime? MissedSlotDeferral(Scheduling? s, DateTime lastRun, DateTime now, TimeSpan catchUpAfter)
    {
        if (s == null || !s.Enabled) return null;
        if (!IsIntervalCadence(s)) return null;
        if (lastRun == default) return null;
        if (IsSkipped(s, now)) return null;

        DateTime slot = NextIntervalSlotAfter(s, lastRun);
        if (now < slot) return null;
        // A catchUpAfter of zero or less turns off the cap, so every missed slot is then deferred
        // instead of run.
        if (catchUpAfter > TimeSpan.Zero && now - lastRun >= catchUpAfter) return null;

        return NextGridSlotAfter(s, now);
    }

    /// <summary>
    /// Intervalllänge aus der Konfiguration, ersatzweise
    /// <see cref="DefaultIntervalMinutes"/>.
    /// </summary>
    private static TimeSpan IntervalOf(Scheduling s)
    {
        return TimeSpan.FromMinutes(s.IntervalMinutes > 0 ? s.IntervalMinutes : DefaultIntervalMinutes);
    }

    /// <summary>
    /// Erste Stelle auf dem Tagesraster der Periode, die mehr als
    /// <see cref="MinimumGapFactor"/> Perioden nach dem Bezugszeitpunkt liegt.
    /// </summary>
    private static DateTime NextIntervalSlotAfter(Scheduling s, DateTime reference)
    {
        TimeSpan period = IntervalOf(s);
        // For example, a 60-minute period and a last run at 10:20 gives earliest 10:50, so the
        // slot is 11:00; a run at 10:40 gives earliest 11:10, so the slot is 12:00.
        DateTime earliest = reference + TimeSpan.FromTicks((long)(period.Ticks * MinimumGapFactor));
        DateTime day = reference.Date;
        // Slots are counted from midnight of the reference day, so a period that does not divide
        // 24 hours leaves a shifted grid on the next day.
        DateTime slot = day.AddTicks(((earliest - reference.Date).Ticks / period.Ticks) * period.Ticks);
        // Strict comparison: a slot that falls exactly on earliest is skipped.
        while (slot <= earliest)
            slot = slot.AddTicks(period.Ticks);
        return slot;
    }

    /// <summary>
    /// Nächste volle Stunde nach <paramref name="now"/>, jedoch nie weniger als
    /// <see cref="MinimumLeadTime"/> entfernt.
    /// </summary>
    public static DateTime NextFullHourAfter(DateTime now)
    {
        // Date plus Hour+1 moves into the next day correctly at 23:xx; for example, 10:57 gives
        // 11:00, which is under 5 minutes away, so 12:00 is returned.
        DateTime nextHour = now.Date.AddHours(now.Hour + 1);
        if (nextHour - now < MinimumLeadTime)
            nextHour = nextHour.AddHours(1);
        return nextHour;
    }

    /// <summary>
    /// Erste Stelle auf dem Tagesraster der Periode, die mindestens
    /// <see cref="MinimumLeadTime"/> nach <paramref name="after"/> liegt.
    /// </summary>
    private static DateTime NextGridSlotAfter(Scheduling s, DateTime after)
    {
        TimeSpan period = IntervalOf(s);
        DateTime earliest = after + MinimumLeadTime;
        DateTime day = after.Date;
        // Rounds down from after itself, not from earliest; the loop then steps forward by whole
        // periods until the lead time is met.
        DateTime slot = day.AddTicks(((after - after.Date).Ticks / period.Ticks) * period.Ticks);
        while (slot < earliest)
            slot = slot.AddTicks(period.Ticks);
        return slot;
    }

    /// <summary>
    /// Nächster Kalendertermin (täglich, wöchentlich oder monatlich zur
    /// eingestellten Stunde) nach dem Bezugszeitpunkt.
    /// </summary>
    private static DateTime NextCalendarBoundaryAfter(Scheduling s, DateTime reference)
    {
        // Hour is clamped to 0..23 so AddHours and the DateTime constructor never get an
        // out-of-range value.
        int hour = Math.Max(0, Math.Min(23, s.Hour));
        switch (s.Recurrence)
        {
            case Scheduling.RecurrencePattern.Weekly:
            {
                DayOfWeek target = ToDayOfWeek(s.Day);
                DateTime candidate = reference.Date.AddHours(hour);
                // At most eight candidates are tried, today plus seven days, which always includes
                // the target weekday at a time later than reference.
                for (int i = 0; i <= 7; i++)
                {
                    if (candidate.DayOfWeek == target && candidate > reference)
                        return candidate;
                    candidate = reference.Date.AddDays(i + 1).AddHours(hour);
                }
                return candidate;
            }
            case Scheduling.RecurrencePattern.Monthly:
            {
                // Termin für den Monat des Bezugszeitpunkts; liegt er nicht
                // danach, gilt der Folgemonat.
                int mday = Math.Max(1, Math.Min(31, s.Day + 1));
                DateTime candidate = MonthlyCandidate(reference.Year, reference.Month, mday, hour);
                if (candidate <= reference)
                {
                    int nextYear = reference.Month == 12 ? reference.Year + 1 : reference.Year;
                    int nextMonth = reference.Month == 12 ? 1 : reference.Month + 1;
                    candidate = MonthlyCandidate(nextYear, nextMonth, mday, hour);
                }
                return candidate;
            }
            default:
            {
                DateTime candidate = reference.Date.AddHours(hour);
                // If today's hour is at or before the reference, the next day's hour is used.
                if (candidate <= reference)
                    candidate = candidate.AddDays(1);
                return candidate;
            }
        }
    }

    /// <summary>
    /// Fälligkeitszeitpunkt des monatlichen Termins innerhalb eines Monats;
    /// gibt es den gewählten Monatstag im Monat nicht (etwa der 31.
    /// im Februar), fällt der Termin auf den letzten Tag des Monats zurück.
    /// </summary>
    private static DateTime MonthlyCandidate(int year, int month, int dayOfMonth, int hour)
    {
        int lastDay = System.DateTime.DaysInMonth(year, month);
        int clampedDay = Math.Min(dayOfMonth, lastDay);
        return new DateTime(year, month, clampedDay, hour, 0, 0);
    }

    /// <summary>Zuordnung des im Zeitplan gespeicherten Wochentages.</summary>
    private static DayOfWeek ToDayOfWeek(int day)
    {
        switch (day)
        {
            // Day 0 is Monday; any value outside 0..5, including negative ones, maps to Sunday.
            case 0: return DayOfWeek.Monday;
            case 1: return DayOfWeek.Tuesday;
            case 2: return DayOfWeek.Wednesday;
            case 3: return DayOfWeek.Thursday;
            case 4: return DayOfWeek.Friday;
            case 5: return DayOfWeek.Saturday;
            default: return DayOfWeek.Sunday;
        }
    }
}
