using System;

using MelsaRa.AutoBackup.LibEngine;
using MelsaRa.AutoBackup.WinApp.UI.Main;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.Engines;
using MelsaRa.AutoBackup.LibEngine.Sync;
using MelsaRa.AutoBackup.LibEngine.Windows;
using MelsaRa.AutoBackup.WinApp.Properties;
using MelsaRa.Shared.Lib.Base.Logging;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using System.Windows;
using System.Threading.Tasks;

using Threading = System.Windows.Threading;

namespace MelsaRa.AutoBackup.WinApp.Logic;

/// <summary>
/// Timer-driven runner: while the UI is up, a timer wakes every few minutes, evaluates
/// every pair's schedule and runs the due pairs on a background thread. A run never
/// overlaps another; the soonest upcoming run is announced and armed to fire at its due time.
/// </summary>
public sealed class BackupAgent
{
    /// <summary>True while automatic backups must stand down (e.g. a system utility owns the backup location).</summary>
    private static volatile bool _suppressAutomatic;

    private static BackupAgent _instance;

    /// <summary>How often the agent wakes to evaluate the schedules.</summary>
    private static readonly TimeSpan CheckInterval = TimeSpan.FromMinutes(5);

    /// <summary>Upper bound for the startup delay.</summary>
    private static readonly TimeSpan StartupSettleMax = TimeSpan.FromMinutes(30);

    /// <summary>Device arrivals fire in bursts - one due-check per burst is enough.</summary>
    private static readonly TimeSpan ArrivalDebounce = TimeSpan.FromSeconds(4);

    /// <summary>See <see cref="_suppressAutomatic"/>. Setting it suspends the continuous-monitoring
    /// triggers and stops the armed timers; clearing it resumes the monitor and re-arms the next run.</summary>
    public static bool SuppressAutomatic
    {
        get => _suppressAutomatic;
        set
        {
            _suppressAutomatic = value;
            if (value)
            {
                // _instance is null until a BackupAgent has been constructed. Setting the flag
                // before then only stores the value, and Start later honours it through the checks
                // on SuppressAutomatic.
                _instance?.Monitor.SuspendAll();
                _instance?.OnInteractiveRunStarted();
            }
            else
            {
                _instance?.Monitor.ResumeAll();
                _instance?.ArmNextOnUIThread();
            }
        }
    }

    /// <summary>Stops the arm and settle timers and clears the pending-run announcement, so no
    /// automatic run fires while automation is suppressed. Marshals itself to the UI thread.</summary>
    private void OnInteractiveRunStarted()
    {
        // Timers are owned by the UI thread. Off that thread, the call is reposted and returns at
        // once, so the timers stop asynchronously.
        if (MarshalToUI(OnInteractiveRunStarted)) return;
        _armTimer.Stop();
        _settleTimer.Stop();
        PendingRun.Instance.Clear();
    }

    /// <summary>Re-arms the next run; the timers belong to the UI thread, so this marshals itself.</summary>
    private void ArmNextOnUIThread()
    {
        if (MarshalToUI(ArmNextOnUIThread)) return;
        ArmNext();
    }

    /// <summary>False on the UI thread (or with no application object); otherwise posts the action
    /// to the UI dispatcher and returns true.</summary>
    private static bool MarshalToUI(System.Action action)
    {
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        // Without an Application, the action runs on the calling thread. That keeps the agent
        // usable where no dispatcher exists.
        if (dispatcher is null || dispatcher.CheckAccess()) return false;
        dispatcher.BeginInvoke(action);
        return true;
    }

    /// <summary>Is a run in flight?</summary>
    public bool IsBusy => _busy;

    /// <summary>True while the agent's run is in progress.</summary>
    public static bool AutomaticRunActive => _instance?._busy ?? false;

    /// <summary>Watches continuous pairs and raises their triggers.</summary>
    public PairChangeMonitor Monitor { get; }
    /// <summary>When the last device arrival was acted upon (one check per burst, not one per event).</summary>
    private DateTime _lastArrival = DateTime.MinValue;

    /// <summary>Pairs whose missing destination has already been reported.</summary>
    private readonly HashSet<System.Guid> _destinationMissingNotified = new HashSet<System.Guid>();

    private readonly Threading.DispatcherTimer _timer;
    /// <summary>Fires at the soonest announced due time. Started in ArmNext(); stopped when automation is suppressed and on Stop().</summary>
    private readonly Threading.DispatcherTimer _armTimer;
    private readonly TrayNotifyHandler _notify;
    private volatile bool _busy;
    private volatile SyncEngine _currentEngine;
    private volatile bool _cancelRequested;
    private bool _powerPauseNotified;
    private bool _idleWaitNotified;

    public BackupAgent(TrayNotifyHandler notify = null)
    {
        _notify = notify;
        _timer = new() { Interval = CheckInterval };
        // Each tick re-applies the sleep setting before checking the pairs. ArmNext follows so
        // that a run started by the check clears the announcement, and ArmNext runs again when
        // that run ends.
        _timer.Tick += (s, e) => { MainWindow.ApplyIdleSleepSetting(); CheckDuePairs(respectPowerPolicy: true); ArmNext(); };
        Monitor = new PairChangeMonitor();
        Monitor.PairTriggered += OnContinuousTrigger;
        _armTimer = new();
        _armTimer.Tick += (s, e) =>
        {
            _armTimer.Stop();
            // The announced time has come: clear the announcement and run what is due.
            PendingRun.Instance.Clear();
            CheckDuePairs(respectPowerPolicy: true);
            ArmNext();
        };

        _settleTimer = new();
        _settleTimer.Tick += (s, e) =>
        {
            _settleTimer.Stop();
            // The startup delay has passed: the startup announcement is done, run what is due.
            if (PendingRun.Instance.IsStartup) PendingRun.Instance.Clear();
            CheckDuePairs(respectPowerPolicy: true);
            ArmNext();
        };
        PendingRun.Instance.SkipRequested += ArmNext;
        PendingRun.Instance.RunNowRequested += OnRunNowRequested;
        // Only the most recently constructed agent is reached by the static members.
        _instance = this;
    }

    /// <summary>The monitor knows only the pairs it watches - pair changes elsewhere (the settings
    /// window) call this after a save/remove.</summary>
    public static void ResyncMonitor()
    {
        _instance?.Monitor.Resync();
        _instance?.ArmNext();
    }

    /// <summary>How long after the app opens the startup run waits - 1 minute by default, at most
    /// <see cref="StartupSettleMax"/>. 0 (or any non-positive value) runs it at once.</summary>
    private static TimeSpan StartupSettle
    {
        get
        {
            var m = AppConfig.Settings?.StartupDelayMinutes ?? 1;
            if (m <= 0) return TimeSpan.Zero;
            var settle = TimeSpan.FromMinutes(m);
            // Example: a setting of 45 minutes gives 30 minutes, a setting of 10 gives 10, and
            // unset settings give 1.
            return settle > StartupSettleMax ? StartupSettleMax : settle;
        }
    }

    /// <summary>How long the user must have been away from keyboard and mouse before automatic runs
    /// start (5 minutes by default). Zero when running only while idle is off.</summary>
    private static TimeSpan IdleRequirement
    {
        get
        {
            if (!(AppConfig.Settings?.RunOnlyWhenIdle ?? false)) return TimeSpan.Zero;
            var m = AppConfig.Settings?.IdleThresholdMinutes ?? 5;
            // With the idle rule on, 0 or a negative threshold means no wait, and IsIdleEnough
            // then passes at once.
            return m > 0 ? TimeSpan.FromMinutes(m) : TimeSpan.Zero;
        }
    }

    /// <summary>The missed-run catch-up window: 0 = none, a negative value = unlimited, unset = the calculator's default.</summary>
    private static TimeSpan MissedRunCatchUp
        => AppConfig.Settings?.MissedRunCatchUpHours is int h
            ? (h == 0 ? TimeSpan.Zero : (h > 0 ? TimeSpan.FromHours(h) : TimeSpan.MaxValue))
            : ScheduleCalculator.DefaultMissedRunCatchUp;

    /// <summary>Applies the missed-run policy: a pair whose missed slot is not to be caught up
    /// is deferred to the slot the schedule calculator returns. Does nothing when the window is 0.</summary>
    private static void DeferMissedRuns()
    {
        var window = MissedRunCatchUp;
        // A window of 0 means missed slots are always caught up, so nothing is deferred.
        // TimeSpan.MaxValue, which comes from a negative setting, is handed to the calculator like
        // any other window.
        if (window == TimeSpan.Zero) return;

        DateTime now = DateTime.Now;
        var deferred = false;
        foreach (var pair in AppConfig.Settings?.Pairs ?? new SyncPairCollection())
        {
            if (pair is null || !pair.Enabled || pair.Schedule is null || !pair.Schedule.Enabled) continue;
            DateTime? newestMissed;
            try { newestMissed = ScheduleCalculator.MissedSlotDeferral(pair.Schedule, pair.DateLastRun, now, window); }
            catch { continue; }   // a schedule that cannot be computed is skipped
            if (newestMissed is null) continue;

            pair.Schedule.DeferUntil(newestMissed.Value, Scheduling.SkipCause.MissedSlot);
            deferred = true;
            Internals.Log?.Info("Pair '{0}' missed a scheduled slot while the program was not running - the next automatic run is the slot at {1}", pair.Name ?? string.Empty, newestMissed.Value.ToString("g"));
        }
        // The settings are saved once after the loop, and only when at least one pair was
        // deferred.
        if (deferred) AppConfig.Save(true);
    }

    /// <summary>Fires once the startup delay has passed.</summary>
    private readonly Threading.DispatcherTimer _settleTimer;

    /// <summary>Applies the missed-run policy, starts the check timer and the monitor, arms the next run and the startup run.</summary>
    public void Start()
    {
        DeferMissedRuns();
        _timer.Start();
        Monitor.Resync();
        ArmNext();
        ArmStartupRun();
    }

    /// <summary>Without a startup delay the due pairs are checked at once; otherwise the settle timer is
    /// armed and, unless switched off, the pairs due now are announced for the end of the delay.</summary>
    private void ArmStartupRun()
    {
        var settle = StartupSettle;
        // With no delay, the check happens synchronously inside Start. ArmNext is called again
        // afterwards because the first ArmNext ran before anything had been checked.
        if (settle <= TimeSpan.Zero) { CheckDuePairs(respectPowerPolicy: true); ArmNext(); return; }

        var now = DateTime.Now;
        _settleTimer.Stop();
        _settleTimer.Interval = settle;
        _settleTimer.Start();

        // Only an explicit false turns the announcement off; unset settings still announce. The
        // settle timer is armed in either case.
        if (AppConfig.Settings?.AnnounceStartupRun is false) return;

        var startupDue = (AppConfig.Settings?.Pairs ?? new SyncPairCollection()).Where(p => p is not null && p.Enabled && p.Schedule is not null && p.Schedule.Enabled && IsPairDueLive(p, now)).ToList();
        if (startupDue.Count is 0) return;
        PendingRun.Instance.AnnounceStartup(startupDue, now + settle);
    }

    /// <summary>After the system resumes: applies the missed-run policy again, checks the due pairs and re-arms.</summary>
    public void OnResume()
    {
        DeferMissedRuns();
        EvaluateNow();
        ArmNext();
    }

    /// <summary>Checks the due pairs now instead of on the next timer tick, honouring the power and idle policy.</summary>
    public void EvaluateNow() => CheckDuePairs(respectPowerPolicy: true);

    /// <summary>A device just attached - one due-check shortly after the arrival (without the power and
    /// idle policy), debounced across arrival bursts.</summary>
    public void OnDeviceArrival()
    {
        var now = DateTime.Now;
        // Arrivals inside four seconds of the last one acted upon are dropped. The three-second
        // delay below then gives the new volume time to mount before destinations are checked.
        if (now - _lastArrival < ArrivalDebounce) return;
        _lastArrival = now;

        var once = new Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
        // A device arrival ignores the power and idle policy. Plugging in a backup drive counts as
        // the user asking for the run.
        once.Tick += (s, e) => { once.Stop(); CheckDuePairs(respectPowerPolicy: false); };
        once.Start();
    }

    /// <summary>Stops the agent without waiting for a run to finish - the timers stop and the monitor is disposed, so nothing fires after shutdown.</summary>
    public void Stop()
    {
        _timer.Stop();
        _armTimer.Stop();
        _settleTimer.Stop();
        PendingRun.Instance.Clear();
        Monitor.Dispose();
    }

    // ---- automatic next-run ---------------------------------------------------

    /// <summary>Looks at every enabled pair's schedule, finds the soonest upcoming run and - when it is
    /// within the lead time - announces it and arms a timer so the run starts at the announced time.
    /// Otherwise the announcement is cleared.</summary>
    private void ArmNext()
    {
        // A pending startup announcement is left as it is.
        if (PendingRun.Instance.IsStartup && PendingRun.Instance.IsPending) return;

        _armTimer.Stop();
        // Any path that stops this timer must either clear the announcement or re-arm, so a stale
        // announcement never outlives its timer. Here the run in hand, or the lifted suppression,
        // calls ArmNext again.
        if (_busy || SuppressAutomatic) { PendingRun.Instance.Clear(); return; } // a run is in hand; ArmNext runs again at its end
        var now = DateTime.Now;
        DateTime? soonest = null;
        SyncPair soonestPair = null;
        // Continuous pairs have no clock time - the monitor runs them on change.
        foreach (var pair in AppConfig.Settings?.Pairs ?? new SyncPairCollection())
        {
            if (pair is null || !pair.Enabled || pair.Schedule is null || !pair.Schedule.Enabled) continue;
            if (ScheduleCalculator.IsContinuous(pair.Schedule)) continue;
            DateTime? next;
            try { next = ScheduleCalculator.NextRun(pair.Schedule, pair.DateLastRun, now); }
            catch { continue; }    // a schedule that cannot be computed is skipped
            // A slot at or before now is left to CheckDuePairs, which runs whatever is overdue.
            // Arming a zero wait for it would fire the timer repeatedly without anything changing.
            if (next is null || next <= now) continue;
            if (soonest == null || next < soonest) { soonest = next; soonestPair = pair; }
        }

        // Runs further out than PendingRun.LeadTime are not announced. The five-minute check timer
        // reaches them later and ArmNext is called again then.
        if (soonest is null || soonestPair is null || soonest.Value - now > PendingRun.LeadTime) { PendingRun.Instance.Clear(); return; }

        PendingRun.Instance.Announce(soonestPair, soonest.Value);
        var wait = soonest.Value - now;
        // A due time only milliseconds away still gets a one-second interval. That keeps the timer
        // from firing before the slot, and IsPairDue would then find nothing due and the slot
        // would be announced again.
        _armTimer.Interval = wait < TimeSpan.FromSeconds(1) ? TimeSpan.FromSeconds(1) : wait;
        _armTimer.Start();
    }

    /// <summary>'Run now' on an announcement - just those pairs, through the same run path the timer uses.</summary>
    private void OnRunNowRequested(System.Collections.Generic.IReadOnlyList<SyncPair> pairs)
    {
        if (pairs is null || pairs.Count == 0 || _busy || SuppressAutomatic) return;
        _armTimer.Stop();
        // _busy is set on the calling thread before the task starts. A second trigger arriving in
        // the meantime then sees the agent busy, and two batches never overlap.
        _busy = true;
        var batch = new List<SyncPair>(pairs);
        System.Threading.Tasks.Task.Run(() => RunDue(batch, notify: true));
    }

    // ---- due evaluation --------------------------------------------------------

    /// <summary>Evaluates all pairs: clears expired deferrals, seeds the next run of never-run pairs,
    /// reports due pairs whose destination is missing and runs the due pairs on a background thread.
    /// With <paramref name="respectPowerPolicy"/> the check stands down on battery and while the user is not idle.</summary>
    private void CheckDuePairs(bool respectPowerPolicy)
    {
        if (_busy || SuppressAutomatic) return;
        var paused = PowerPause.Refresh();
        // The power notice is re-armed as soon as power is fine again, even on paths that ignore
        // the policy.
        if (!paused) _powerPauseNotified = false;
        if (respectPowerPolicy && paused)
        {
            NotifyPowerPauseIfDue(DateTime.Now);
            return;
        }
        if (respectPowerPolicy && !IsIdleEnough())
        {
            NotifyIdleWaitIfDue(DateTime.Now);
            return;
        }
        // Reaching this line means the idle gate passed or was bypassed. The waiting state shown
        // to the user is cleared and the notice may be sent again next time.
        _idleWaitNotified = false;
        IdleWait.Publish(false, 0);

        var now = DateTime.Now;
        var pairs = AppConfig.Settings?.Pairs ?? new SyncPairCollection();
        Monitor.Resync();
        var changed = false;
        foreach (var pair in pairs)
        {
            if (pair is null || pair.Schedule is null) continue;
            // A deferral that has expired is cleared even for disabled pairs. This keeps stale
            // SkipUntil values from lingering until the pair is enabled again.
            if (pair.Schedule.SkipUntil is DateTime skipUntil && now >= skipUntil)
            {
                pair.Schedule.ClearDeferral();
                changed = true;
            }
            // A never-run clock schedule gets a stored first slot so it is not due immediately.
            // Interval and continuous schedules are excluded and stay due from their first check.
            if (pair.Enabled && pair.Schedule.Enabled
                && !ScheduleCalculator.IsIntervalCadence(pair.Schedule) && !ScheduleCalculator.IsContinuous(pair.Schedule)
                && pair.DateLastRun == default && pair.Schedule.NextRun is null)
            {
                pair.Schedule.NextRun = ScheduleCalculator.NextRun(pair.Schedule, default(DateTime), now);
                changed = true;
            }
        }
        if (changed) AppConfig.Save(true);

        var due = new List<SyncPair>();
        var missing = new List<SyncPair>();
        var missingVolumes = new Dictionary<System.Guid, DestinationVolumeResult>();
        foreach (var pair in pairs.Where(p => p is not null && p.Enabled && p.Schedule is not null && p.Schedule.Enabled))
        {
            // Every enabled pair's destination is checked, due or not. A pair whose destination
            // has come back has its missing notice reset, so a later absence is reported again.
            var destination = DestinationAvailable(pair);
            if (!destination.IsOk)
            {
                if (IsPairDueLive(pair, now))
                {
                    missing.Add(pair);
                    missingVolumes[pair.ID] = destination;
                }
            }
            else
            {
                _destinationMissingNotified.Remove(pair.ID);
                if (IsPairDueLive(pair, now)) due.Add(pair);
            }
        }
        foreach (var pair in missing)
            NotifyDestinationMissing(pair, missingVolumes.TryGetValue(pair.ID, out var volume) ? volume : null);

        if (due.Count == 0) return;
        // Same ordering as the other entry points: the flag goes up before Task.Run. RunDue lowers
        // it only in its finally block.
        _busy = true;
        Task.Run(() => RunDue(due, notify: true));
    }

    /// <summary>Runs all enabled backup pairs now.</summary>
    public void RunBackupPairsNow()
    {
        if (_busy || SuppressAutomatic) return;
        var backupPairs = (AppConfig.Settings?.Pairs ?? new SyncPairCollection()).Where(p => p is not null && p.Enabled && p.IsBackupMode).ToList();
        if (backupPairs.Count == 0) return;
        _busy = true;
        Task.Run(() => RunDue(backupPairs));
    }

    /// <summary>Cancels the current run: the engine stops at its next boundary.</summary>
    public void CancelCurrentRun()
    {
        _cancelRequested = true;
        try { _currentEngine?.Cancel(true); } catch { }
    }

    /// <summary>Continues a batch that was interrupted by a system event, running the pairs still left.</summary>
    private void CatchUp(BatchContinuation continuation)
    {
        // A catch-up that arrives while another run is busy or suppressed is dropped, not queued.
        if (continuation is null || _busy || SuppressAutomatic) return;

        // PairsToRun derives the remainder from what the batch recorded as completed.
        var due = continuation.PairsToRun().ToList();
        if (due.Count == 0)
        {
            // PairsToRun can come back empty, for example when the pair was run again before the
            // catch-up.
            Internals.Log?.Info("Nothing left to continue for the interrupted job of pair '{0}' - it has run since", continuation.Interrupted.Name);
            return;
        }

        Internals.Log?.Info("Catching up on the interrupted job for pair '{0}' ({1} pair(s) in total)", continuation.Interrupted.Name, due.Count);
        _busy = true;
        Task.Run(() => RunDue(due, notify: false, catchUpPair: continuation.Interrupted.ID));
    }

    /// <summary>Runs the due pairs as one serial batch (called on a background thread), with a tray
    /// message at the start and the end when <paramref name="notify"/> is set.</summary>
    private void RunDue(List<SyncPair> due, bool notify = true, System.Guid catchUpPair = default)
    {
        var ran = 0;
        long files = 0, bytes = 0;
        SyncPair failedPair = null, errorPair = null, warningPair = null, skippedPair = null;
        SyncPair fullPair = null;
        var failedMessage = string.Empty;
        var warningSource = string.Empty;
        long skippedShortfall = 0;
        long fullShortfall = 0;
        var interrupted = false;
        var handled = new HashSet<System.Guid>();

        if (notify) NotifyRunStarted(due);

        _cancelRequested = false;
        BackupStatus.Instance.BeginRun(RunKindOf(due.FirstOrDefault()), due.FirstOrDefault(), CancelCurrentRun, background: true, pairs: due, reveal: null);
        // RunDue runs on a worker thread while PendingRun is cleared through the UI dispatcher.
        // The announcement is therefore gone shortly after the batch starts, not synchronously.
        System.Windows.Application.Current?.Dispatcher.BeginInvoke(() => PendingRun.Instance.Clear());
        try
        {
            // The stop predicate is read between pairs. A suppression set mid-batch therefore ends
            // the batch after the current pair, just as a user cancel does.
            PairBatch.Run(due, () => SuppressAutomatic || _cancelRequested, (pair, continuation) =>
            {
                // A pair that is already being run elsewhere is left to that run.
                using var runGuard = PairRunGuard.TryAcquire(pair.ID);
                // When another run already holds the pair, it is still recorded as handled so
                // DeferCancelled leaves it alone. It also reports success, so the batch does not
                // count it as a failure.
                if (runGuard is null)
                {
                    handled.Add(pair.ID);
                    return PairRunEnd.Done;
                }
                handled.Add(pair.ID);
                BackupStatus.Instance.SetCurrentPair(pair);
                // Must stay paired with OnPairRunCompleted in the finally block below. Otherwise a
                // thrown run would leave the pair's own change triggers muted.
                Monitor.OnPairRunStarted(pair.ID);           // a run's own writes must not re-trigger this pair
                var cancelled = false;
                try
                {
                    // RetryPendingOnly is set only for the interrupted pair of a catch-up batch;
                    // the other pairs of that batch run in full. With the default Guid, no
                    // configured pair is treated as a catch-up.
                    var engine = new SyncEngine { IsPreview = false, RetryPendingOnly = pair.ID == catchUpPair };
                    engine.SetParameter(pair);
                    engine.ReportIOErrorCallback = _ => SyncEngine.MissingDriveResult.Cancel; // unattended: no one to answer
                    engine.ProgressCallback = BackupStatus.Instance.ReportProgress;
                    _currentEngine = engine;
                    engine.VaultKeySource = new CachedVaultKeySource(new VaultKeyCache(AppConfig.VaultKeyCacheDirectory));
                    RunInterruptionWatch.Register(engine, () => CatchUp(continuation), new[] { pair });
                    bool succeeded;
                    var started = DateTime.Now;
                    try
                    {
                        succeeded = engine.RunSync();
                    }
                    finally
                    {
                        // This is read before Unregister so the system-stop state is still known.
                        // If the order were swapped, an interruption would be reported as a plain
                        // failure and no catch-up would be distinguishable.
                        cancelled = RunInterruptionWatch.WasStoppedBySystem(engine);
                        RunInterruptionWatch.Unregister(engine);
                    }
                    // The first pair whose destination lacked room is reported once per run.
                    if (fullPair is null && engine.Issues.CountOf(RunIssueReason.DestinationFull) > 0)
                    {
                        fullPair = pair;
                        fullShortfall = engine.Issues.LargestShortfall(RunIssueReason.DestinationFull);
                    }
                    if (!succeeded)
                    {
                        interrupted = true;
                        // A system stop ends the pair as Interrupted, which lets the continuation
                        // recorded by the batch be picked up later by CatchUp. Any other failed
                        // run ends as Failed.
                        return cancelled ? PairRunEnd.Interrupted : PairRunEnd.Failed;
                    }

                    if (RunVerdict.Failed(pair, started))
                    {
                        if (failedPair is null)
                        {
                            failedPair = pair;
                            failedMessage = pair.LastRunError ?? string.Empty;
                        }
                        if (cancelled) interrupted = true;
                        // A run the engine finished but judged failed still returns Success, so
                        // the batch moves on to the next pair. Only the first failure is kept for
                        // the finish message.
                        return cancelled ? PairRunEnd.Interrupted : PairRunEnd.Done;
                    }

                    ran++;
                    var done = engine.RunResult.Files[FileObject.CopyResult.Success];
                    files += done.Count;
                    bytes += done.Length;
                    if (pair.LastRunOutcome == SyncPair.LastRunOutcomeEnum.CompletedWithErrors
                        && !RunErrorSummary.IsTransient(pair)
                        && errorPair is null) errorPair = pair;
                    if (pair.LastRunOutcome == SyncPair.LastRunOutcomeEnum.CompletedWithWarnings && warningPair is null) { warningPair = pair; warningSource = RunNotifications.FirstSkippedSource(engine.Issues, pair); }
                    if (pair.LastRunOutcome == SyncPair.LastRunOutcomeEnum.CompletedWithSkipped && skippedPair is null) { skippedPair = pair; skippedShortfall = engine.Issues.LargestShortfall(RunIssueReason.DestinationFull); }
                    if (cancelled) interrupted = true;
                    return cancelled ? PairRunEnd.Interrupted : PairRunEnd.Done;
                }
                catch (Exception ex)
                {
                    Internals.Log?.Error("BackupAgent run", ex);
                    if (failedPair is null)
                    {
                        failedPair = pair;
                        failedMessage = ex.Message;
                    }
                    // An exception in one pair is logged and reported as that pair's failure, but
                    // the batch continues. It never propagates out of the worker thread.
                    return cancelled ? PairRunEnd.Interrupted : PairRunEnd.Done;
                }
                finally
                {
                    _currentEngine = null;
                    Monitor.OnPairRunCompleted(pair.ID);
                }
            }, CurrentPair);
        }
        finally
        {
            // After a user cancel, the pairs that never started are moved on to their next slot.
            if (_cancelRequested) DeferCancelled(due, handled);
            _busy = false;
            BackupStatus.Instance.EndRun(_cancelRequested);
            // ArmNext touches DispatcherTimers, so it is posted to the UI thread instead of being
            // called from this worker thread.
            System.Windows.Application.Current?.Dispatcher.BeginInvoke(ArmNext);
        }

        if (!notify)
        {
            // Without the finish message, a destination that lacked room is still reported.
            if (fullPair is not null) Notify(RunNotifications.DestinationFull(fullPair, fullShortfall));
            return;
        }

        Notify(RunNotifications.Finished(new RunOutcome
        {
            Pairs = due, Ran = ran, Files = files, Bytes = bytes,
            FailedPair = failedPair, FailedMessage = failedMessage, ErrorPair = errorPair, WarningPair = warningPair, WarningSource = warningSource, SkippedPair = skippedPair, SkippedShortfall = skippedShortfall, FullPair = fullPair, FullShortfall = fullShortfall,
            Interrupted = interrupted, Cancelled = _cancelRequested
        }));
    }

    /// <summary>Defers the pairs of a cancelled batch that were not handled yet, and saves when any changed.</summary>
    private static void DeferCancelled(List<SyncPair> due, HashSet<System.Guid> handled)
    {
        var changed = false;
        foreach (var pair in due)
        {
            if (pair is null || handled.Contains(pair.ID)) continue;   // already handled by the batch
            // The pair is re-read from the settings by ID, so the deferral is saved on the
            // configured object. The copy held in the batch list may no longer be that object.
            var current = CurrentPair(pair.ID);   // re-read from settings
            if (current is null) continue;
            if (ScheduleDeferral.AfterUserCancel(current, DateTime.Now) is not null) changed = true;
        }
        if (changed)
        {
            // A failed save is logged and swallowed here, because this runs inside RunDue's
            // finally block and must not keep _busy from being cleared.
            try { AppConfig.Save(true); }
            catch (Exception ex) { Internals.Log?.Error("Deferring the cancelled pairs", ex); }
        }
    }

    /// <summary>Re-reads the pair from the saved settings by ID.</summary>
    private static SyncPair CurrentPair(System.Guid id) => PairBatch.FindConfigured(AppConfig.Settings?.Pairs, id);

    /// <summary>Run kind of the batch: Sync only for a sync pair, Backup otherwise.</summary>
    private static RunKind RunKindOf(SyncPair pair) => pair is null || pair.IsBackupMode ? RunKind.Backup : RunKind.Sync;

    /// <summary>Every tray notification the agent sends goes through here, delivered on the UI thread.</summary>
    private void Notify(string text, NotifyLevel level, NotifyKind kind, NotifyTarget target = null)
    {
        if (_notify is null || string.IsNullOrEmpty(text)) return;
        System.Windows.Application.Current?.Dispatcher.BeginInvoke(() => _notify(Resources.Agent_Notify_Title, text, level, kind, target));
    }

    /// <summary>Sends a prepared tray message.</summary>
    private void Notify(TrayMessage message)
    {
        if (message is null) return;
        Notify(message.Text, message.Level, message.Kind, message.Target);
    }

    /// <summary>Start notice for a batch of automatic runs.</summary>
    private void NotifyRunStarted(List<SyncPair> due)
    {
        var message = RunNotifications.Started(due);
        if (message is null) return;

        Notify(message);
    }

    /// <summary>Reports a missing destination once per pair until the destination is available again.</summary>
    private void NotifyDestinationMissing(SyncPair pair, DestinationVolumeResult volume = null)
    {
        // HashSet.Add returns false for a pair that was already reported. That is how the notice
        // is sent only once per absence.
        if (pair is null || !_destinationMissingNotified.Add(pair.ID)) return;
        Notify(RunNotifications.DestinationMissing(pair, volume, NotifyKind.Deferred));
    }

    /// <summary>A continuous pair's source changed - run it now, under the same gates as the timer
    /// path: not busy, not suppressed, not paused on power, idle enough and destination present.</summary>
    private void OnContinuousTrigger(System.Guid pairId)
    {
        if (_busy || SuppressAutomatic) return;
        if (PowerPause.Refresh()) return;               // battery/saver: same policy as the schedule path
        if (!IsIdleEnough()) return;
        var pair = (AppConfig.Settings?.Pairs ?? new SyncPairCollection()).FirstOrDefault(p => p is not null && p.ID == pairId);
        if (pair is null || !pair.Enabled || pair.Schedule is not { Enabled: true }) return;   // stale trigger
        if (!ScheduleCalculator.IsContinuous(pair.Schedule)) return;
        var destination = DestinationAvailable(pair);
        if (!destination.IsOk)
        {
            if (destination.State == DestinationVolumeState.NotConnected) NotifyDestinationMissing(pair, destination);
            return;
        }
        _busy = true;
        Task.Run(() => RunDue(new() { pair }, notify: false));   // no tray notes for continuous runs
    }

    /// <summary>Is the pair due now? A continuous pair whose watcher is not healthy falls back to a
    /// fixed interval since its last run.</summary>
    private bool IsPairDueLive(SyncPair pair, DateTime now)
    {
        // Only pairs that have run at least once fall back to the interval. A never-run continuous
        // pair with a broken watcher goes through ScheduleCalculator.IsPairDue.
        if (ScheduleCalculator.IsContinuous(pair.Schedule)
            && pair.DateLastRun != default
            && !Monitor.IsWatcherHealthy(pair.ID))
            return now - pair.DateLastRun >= ScheduleCalculator.ContinuousFallbackInterval;
        return IsPairDue(pair, now);
    }

    /// <summary>Is the pair due by its schedule?</summary>
    public static bool IsPairDue(SyncPair pair, DateTime now)
    {
        if (pair is null) return false;
        return ScheduleCalculator.IsPairDue(pair.Schedule, pair.DateLastRun, now);
    }

    /// <summary>Checks the pair's destination; a failing check is logged and reported as not available.</summary>
    private static DestinationVolumeResult DestinationAvailable(SyncPair pair)
    {
        try
        {
            return DestinationVolumeGuard.Check(pair, true);
        }
        catch (Exception ex)
        {
            Internals.Log?.Error("DestinationAvailable", ex);
            // A failed check counts as not connected. The pair is reported as missing when due
            // and is not run.
            return new DestinationVolumeResult { State = DestinationVolumeState.NotConnected };
        }
    }

    /// <summary>Tells once that due runs are paused on battery or battery saver.</summary>
    private void NotifyPowerPauseIfDue(DateTime now)
    {
        if (_powerPauseNotified) return;
        if (!(AppConfig.Settings?.Pairs ?? new SyncPairCollection()).Any(p => p is not null && p.Enabled && p.Schedule is not null && p.Schedule.Enabled && IsPairDueLive(p, now))) return;
        _powerPauseNotified = true;
        Notify(PowerPause.Instance.Reason == PowerPauseReason.BatterySaver ? Resources.Agent_Notify_PausedBatterySaver : Resources.Agent_Notify_PausedOnBattery, NotifyLevel.Info, NotifyKind.Deferred, NotifyTarget.Home);
    }

    /// <summary>True when no idle time is required or the user has been idle long enough.</summary>
    private static bool IsIdleEnough()
    {
        var requirement = IdleRequirement;
        return requirement <= TimeSpan.Zero || UserIdle.IsIdleFor(requirement);
    }

    /// <summary>Publishes the idle wait state and tells once that due runs wait for the user to be idle.</summary>
    private void NotifyIdleWaitIfDue(DateTime now)
    {
        var anyDue = (AppConfig.Settings?.Pairs ?? new SyncPairCollection()).Any(p => p is not null && p.Enabled && p.Schedule is not null && p.Schedule.Enabled && IsPairDueLive(p, now));
        // Example: a threshold of 5 gives 5 minutes. IdleRequirement is 0 when the idle rule is
        // off, but this method is reached only while waiting for idle.
        var minutes = (int)Math.Round(IdleRequirement.TotalMinutes);
        IdleWait.Publish(anyDue, minutes);
        if (!anyDue || _idleWaitNotified) return;
        _idleWaitNotified = true;
        Notify(string.Format(CultureInfo.CurrentCulture, Resources.Agent_Notify_WaitingForIdle, minutes.ToString("N0", CultureInfo.CurrentCulture)), NotifyLevel.Info, NotifyKind.Deferred, NotifyTarget.Home);
    }

    /// <summary>Checks the due pairs of the running agent now.</summary>
    public static void ReevaluateNow()
    {
        _instance?.EvaluateNow();
    }
}
