using System;
using MelsaRa.Shared.Lib.Base.Logging;

#nullable enable
namespace MelsaRa.AutoBackup.LibEngine.Engines;

/// <summary>
/// Zeitplan eines Paares: Rhythmus, Stunde, Tag, Intervall und Ruhezeit
/// sowie der Zustand einer Aussetzung.
/// </summary>
public class Scheduling : System.ICloneable
{
    public enum RecurrencePattern
    {
        /// <summary>
        /// Member order gives the numeric values, which matters if the value is stored as a number.
        /// </summary>
        Daily, Weekly, Monthly, Hourly, Continuous
    }

    /// <summary>
    /// Art einer Aussetzung: vom Benutzer ausgelöst oder wegen eines
    /// verpassten Termins.
    /// </summary>
    public enum SkipCause
    {
        User,
        MissedSlot,
    }
    public Scheduling.RecurrencePattern Recurrence { get; set; } = RecurrencePattern.Weekly;
    public int Hour { get; set; } = 18;
    /// <summary>
    /// Zero-based: for Weekly, 0 is Monday; for Monthly, 0 is the 1st.
    /// </summary>
    public int Day { get; set; } = 0;            // day of week or day of month to run on
    public int IntervalMinutes { get; set; } = 60;

    /// <summary>
    /// Ruhezeit eines Dauerlaufs in Sekunden; 0 bedeutet den Standardwert
    /// je nach Art des Abgleichs.
    /// </summary>
    public int DebounceSeconds { get; set; } = 0;

    /// <summary>
    /// Not used by the schedule calculation in this class or in ScheduleCalculator.
    /// </summary>
    public int MaxDebounceDeferrals { get; set; } = 3;

    /// <summary>
    /// Standardruhezeit einer einseitigen Nachsicherung, wenn
    /// <see cref="DebounceSeconds"/> keinen Wert enthält.
    /// </summary>
    public const int DefaultDebounceSecondsBackup = 60;

    /// <summary>
    /// Standardruhezeit eines zweiseitigen Abgleichs, wenn
    /// <see cref="DebounceSeconds"/> keinen Wert enthält.
    /// </summary>
    public const int DefaultDebounceSecondsTwoWay = 300;

    /// <summary>
    /// Wurde eine Einstellung geändert?
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public bool Changed { get; set; }

    public DateTime? LastRun { get; set; }
    /// <summary>
    /// Used by IsPairDue only for a pair that has never run and has no interval cadence.
    /// </summary>
    public DateTime? NextRun { get; set; }
    public DateTime? SkipUntil { get; set; }

    /// <summary>
    /// Art der aktuellen Aussetzung
    /// </summary>
    public SkipCause SkipReason { get; set; } = SkipCause.User;

    /// <summary>
    /// Setzt die Ausführung bis zum angegebenen Zeitpunkt aus.
    /// </summary>
    public void DeferUntil(DateTime until, SkipCause cause)
    {
        // Overwrites any earlier deferral without comparing times; ScheduleDeferral does the
        // forward-only check.
        SkipUntil = until;
        SkipReason = cause;
    }

    /// <summary>
    /// Hebt die Aussetzung auf.
    /// </summary>
    public void ClearDeferral()
    {
        SkipUntil = null;
        // SkipReason goes back to its default, User, so it carries no meaning while SkipUntil is
        // null.
        SkipReason = SkipCause.User;
    }
    /// <summary>
    /// Ist eine automatische Ausführung für das Scheduling aktiviert?
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Obsolete setting; always returns 0, assigned values are discarded.
    /// </summary>
    public long RunEveryNSeconds { get => 0; set { } }

    /// <summary>Laufzeitkennzeichen, wird nicht gespeichert.</summary>
    [System.Xml.Serialization.XmlIgnore]
    public bool Migrated { get; set; }

    /// <summary>
    /// Legacy flag, no longer written to the configuration file.
    /// </summary>
    public bool ShouldSerializeRunEveryNSeconds() => false;

    /// <summary>
    /// LastRun is not written to the configuration file.
    /// </summary>
    public bool ShouldSerializeLastRun() => false;

    #region Field
    // Mindestanzahl geänderter Dateien.
    private long _MinFilesChanged = 100;
    #endregion




    /// <summary>
    /// Backup should only run if a minimum number of files have changed.
    /// If they are there the backup will run
    /// </summary>
    public long MinFilesChanged
    {
        get
        {
            return _MinFilesChanged;
        }
        set
        {
            // Changed is only set when the value really differs, so writing the same value leaves
            // it unchanged.
            if (_MinFilesChanged != value)
            {
                _MinFilesChanged = value;
                Changed = true;
            }
        }
    }

    /// <summary>
    /// true, whilst the backup currently executing (StartBackup task). Since the timer is sometimes
    /// called at weird times, multiple backups might start up.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public bool IsBackupRunning { get; private set; }


    /// <summary>
    /// Start backup
    /// </summary>
    public void StartBackup()
    {
        // This only sets a flag; it does not check whether a backup is already running, so callers
        // must test IsBackupRunning first.
        IsBackupRunning = true;
    }

    /// <summary>
    /// Backup finished
    /// </summary>
    public void FinishBackup()
    {
        if (IsBackupRunning)
            IsBackupRunning = false;
    }






    /// <summary>
    /// Shallow copy of the schedule.
    /// </summary>
    public object Clone() => MemberwiseClone();
}
