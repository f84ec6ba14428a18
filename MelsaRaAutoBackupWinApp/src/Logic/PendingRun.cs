using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.Engines;
using MelsaRa.AutoBackup.WinApp.Properties;
using MelsaRa.Shared.Lib.Base.Logging;

namespace MelsaRa.AutoBackup.WinApp.Logic;

/// <summary>
/// The announcement of the automatic run that starts next: which pair(s), when, and whether it is
/// the startup run. The agent announces and clears it; the tray and the pair list show it and may
/// skip it or start it at once.
/// </summary>
public sealed class PendingRun : INotifyPropertyChanged
{
    public static PendingRun Instance { get; } = new PendingRun();

    /// <summary>Runs further away than this are not announced.</summary>
    public static TimeSpan LeadTime { get; } = ScheduleCalculator.MinimumLeadTime;

    private List<SyncPair> _pairs = new();

    private PendingRun()
    {
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>Raised after the announced run was skipped, so the next one can be armed.</summary>
    public event Action? SkipRequested;

    /// <summary>Raised when the announced run is to start at once, with its pairs.</summary>
    public event Action<IReadOnlyList<SyncPair>>? RunNowRequested;

    /// <summary>True while a run is announced.</summary>
    public bool IsPending => _pairs.Count > 0;

    /// <summary>True when the announced run is the one after the program start.</summary>
    public bool IsStartup { get; private set; }

    /// <summary>When the announced run starts.</summary>
    public DateTime DueAt { get; private set; }

    /// <summary>The (first) pair of the announced run; Guid.Empty when nothing is announced.</summary>
    public Guid PairId => IsPending ? _pairs[0].ID : Guid.Empty;

    /// <summary>The pairs of the announced run.</summary>
    public IReadOnlyList<SyncPair> Pairs => _pairs;

    /// <summary>Whether the announced run can be skipped: only scheduled pairs can be deferred.</summary>
    public bool CanSkip => IsPending && _pairs.Any(p => p.Schedule is { Enabled: true });

    /// <summary>"Backup starts shortly" / "Sync starts shortly", with the start time.</summary>
    public string HeadlineText => !IsPending ? string.Empty
        : string.Format(CultureInfo.CurrentCulture,
            _pairs[0].IsBackupMode ? Resources.Pending_BackupStartsShortly : Resources.Pending_SyncStartsShortly,
            DueAt.ToString("t", CultureInfo.CurrentCulture));

    /// <summary>Announces the scheduled run of <paramref name="pair"/> at <paramref name="due"/>.</summary>
    public void Announce(SyncPair pair, DateTime due)
    {
        if (pair is null) { Clear(); return; }
        Set(new List<SyncPair> { pair }, due, startup: false);
    }

    /// <summary>Announces the startup run of <paramref name="pairs"/> at <paramref name="due"/>.</summary>
    public void AnnounceStartup(IEnumerable<SyncPair> pairs, DateTime due)
        => Set((pairs ?? Enumerable.Empty<SyncPair>()).Where(p => p is not null).ToList(), due, startup: true);

    /// <summary>Withdraws the announcement.</summary>
    public void Clear() => Set(new List<SyncPair>(), default, startup: false);

    /// <summary>
    /// Skips the announced run: each pair's schedule is deferred to its next slot after the
    /// announced time. Returns the first skipped pair, or null when there was nothing to skip.
    /// </summary>
    public SyncPair? Skip()
    {
        if (!CanSkip) return null;

        SyncPair? first = null;
        foreach (var pair in _pairs)
        {
            var until = ScheduleCalculator.SkipTarget(pair.Schedule, DueAt);
            if (until is null) continue;
            pair.Schedule.DeferUntil(until.Value, Scheduling.SkipCause.User);
            first ??= pair;
            Internals.Log?.Info("Pair '{0}': the run due at {1} was skipped - next at {2}", pair.Name ?? string.Empty, DueAt.ToString("g"), until.Value.ToString("g"));
        }
        if (first is null) return null;

        AppConfig.Save(true);
        Clear();
        SkipRequested?.Invoke();
        return first;
    }

    /// <summary>Starts the announced run at once.</summary>
    public void RunNow()
    {
        if (!IsPending) return;
        var pairs = _pairs.ToList();
        Clear();
        RunNowRequested?.Invoke(pairs);
    }

    private void Set(List<SyncPair> pairs, DateTime due, bool startup)
    {
        bool changed = pairs.Count != _pairs.Count || !pairs.SequenceEqual(_pairs) || due != DueAt || startup != IsStartup;
        _pairs = pairs;
        DueAt = due;
        IsStartup = startup;
        if (!changed) return;
        foreach (var name in new[] { nameof(IsPending), nameof(IsStartup), nameof(DueAt), nameof(PairId), nameof(CanSkip), nameof(HeadlineText) })
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
