using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.Windows;
using Windows.Networking.Connectivity;
using static MelsaRa.Shared.Lib.Base.Logging.Internals;

namespace MelsaRa.AutoBackup.WinApp.Logic;

/// <summary>
/// Watches the things that can take the disk or the connection away from a running job -
/// the computer going to sleep or shutting down, a destination or source drive being
/// disconnected, the connection turning out to be metered, and the computer switching to
/// battery - and stops, pauses or holds the job and says what happened, instead of leaving
/// the owner to work out why the job stopped.
///
/// A job stopped because the computer went to sleep is carried on by itself after a short
/// delay once the computer is back, instead of being left to the next scheduled time.
/// </summary>
internal static class RunInterruptionWatch
{
    /// <summary>
    /// How long to wait after power returns before the interrupted job is continued by itself,
    /// so the disk is accessible and the network is back before the job starts again.
    /// </summary>
    private static readonly TimeSpan ResumeDelay = TimeSpan.FromSeconds(20);

    /// <summary>
    /// How long a drive change must have stayed quiet before it is evaluated.
    ///
    /// Windows reports one change per volume that appears or leaves, and a drive often has
    /// several volumes, so one plug or unplug produces a burst of messages. Waiting for the
    /// changes to stop means the drives are judged once, on where they settled.
    /// </summary>
    private static readonly TimeSpan VolumeSettleDelay = TimeSpan.FromMilliseconds(1500);

    /// <summary>
    /// How long a change of connection must have stayed unchanged before the connection cost is
    /// judged, because Windows can report a connection in stages as it is set up and raise the
    /// event again with the cost it settled on.
    /// </summary>
    private static readonly TimeSpan NetworkSettleDelay = TimeSpan.FromSeconds(4);

    /// <summary>Periodic re-check while a continuation waits for another job to finish.</summary>
    private static readonly TimeSpan IdleWaitTick = TimeSpan.FromSeconds(2);

    /// <summary>How many re-checks a continuation after a drive hold waits for another job.</summary>
    private const int IdleWaitMaxTicks = 30;

    /// <summary>
    /// How many re-checks an interrupted job may wait for the other job to finish before the wait
    /// is given up.
    /// </summary>
    private const int IdleWaitMaxTicksForOtherRun = 1800;

    /// <summary>Why the running job was stopped clean.</summary>
    private enum StopCause { None, System, DriveGone }

    private static readonly object _gate = new();

    private static StopCause _stoppedBy = StopCause.None;
    private static bool _started;
    private static DispatcherTimer? _resumeTimer;
    private static DispatcherTimer? _volumeSettleTimer;
    private static DispatcherTimer? _networkSettleTimer;

    /// <summary>
    /// The job that is running, with the pairs it runs and how to continue it after the computer
    /// went down.
    /// </summary>
    private static readonly SleepResumeSlot<Engine> _slot = new();

    /// <summary>
    /// Shows a message to the owner in the tray. Set once at start-up; left empty, the event is
    /// only logged.
    /// </summary>
    public static TrayNotifyHandler? Notify { get; set; }

    /// <summary>The drive roots of the running pairs' local source folders that existed when the run began.</summary>
    private static HashSet<string> _sourceRootsAtStart = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Whether the running batch has been asked about a metered connection, so it is asked once.</summary>
    private static bool _meteredAsked;

    /// <summary>Whether the running batch has been asked about battery power, so it is asked once.</summary>
    private static bool _batteryAsked;

    /// <summary>Whether the connection was metered when the running batch began. A batch that began
    /// on such a connection is not asked about it again in mid-run.</summary>
    private static bool _meteredWhenRunBegan;

    /// <summary>Whether the computer was on battery when the running batch began. A batch that began
    /// on battery is not asked about it again in mid-run.</summary>
    private static bool _onBatteryWhenRunBegan;

    /// <summary>Registers the handlers. Called once at start-up.</summary>
    public static void Start()
    {
        // Repeated calls do nothing, so each handler is attached only once.
        if (_started) { return; }
        _started = true;

        SystemEvents.PowerModeChanged += OnPowerModeChanged;
        SystemEvents.SessionEnding += OnSessionEnding;
        // A failure here leaves power and session watching in place. Only metered-connection
        // checks are lost.
        try { NetworkInformation.NetworkStatusChanged += OnNetworkStatusChanged; }
        catch (Exception ex) { Log?.Debug("Network status changes cannot be watched: {0}", ex.Message); }
    }

    /// <summary>Detaches the handlers. Called when the process is leaving.</summary>
    public static void Stop()
    {
        if (!_started) { return; }
        _started = false;
        SystemEvents.PowerModeChanged -= OnPowerModeChanged;
        SystemEvents.SessionEnding -= OnSessionEnding;
        // Detaching is attempted even if attaching failed at start.
        try { NetworkInformation.NetworkStatusChanged -= OnNetworkStatusChanged; } catch { /* not registered */ }
    }

    /// <summary>
    /// Records what is running, and how to continue it. Called as a batch starts.
    /// </summary>
    /// <param name="engine">The running engine.</param>
    /// <param name="continueRun">How to start it again.</param>
    /// <param name="pairs">The pairs the batch runs. Drive changes and the connection cost are
    /// judged against these, not against all configured pairs.</param>
    public static void Register(Engine engine, Action continueRun, IEnumerable<SyncPair>? pairs = null)
    {
        // Null entries are dropped and a missing list becomes an empty one, so the loops below and
        // the slot never see a null pair.
        List<SyncPair> runPairs = ((IEnumerable<SyncPair?>?)pairs)?.Where(p => p is not null).ToList()!
            ?? new List<SyncPair>();

        // Both readings are taken before the gate is locked, so these calls never run while the
        // lock is held.
        bool meteredNow = NetworkCost.IsMetered();
        bool onBatteryNow = PowerPause.IsPausedNow();
        HashSet<string> sourceRootsNow = new(StringComparer.OrdinalIgnoreCase);
        foreach (SyncPair pair in runPairs)
        {
            foreach (string root in LocalSourceRoots(pair))
            {
                // Only roots that exist now are recorded. A drive that was already absent when the
                // batch began is never later reported as disconnected.
                try { if (Directory.Exists(root)) { sourceRootsNow.Add(root); } }
                catch { /* an unusable root cannot be watched - the others can */ }
            }
        }

        // All per-batch flags are reset together under the gate, so a watcher thread never sees
        // the new engine mixed with the last batch's answers.
        lock (_gate) // keeps the stopped state from changing while the watch reads it
        {
            _slot.Register(engine, continueRun, runPairs);
            _stoppedBy = StopCause.None;
            _sourceRootsAtStart = sourceRootsNow;
            // The batch keeps that answer for as long as it runs - the question is asked once.
            _meteredAsked = false;
            _meteredWhenRunBegan = meteredNow;
            _batteryAsked = false;
            _onBatteryWhenRunBegan = onBatteryNow;
        }

        // A new batch for these pairs supersedes any hold left over for them.
        OnUi(() =>
        {
            // This runs on the UI thread because InterruptedRun is only touched there. It is
            // queued rather than awaited when Register is called from another thread.
            foreach (SyncPair pair in runPairs)
            {
                InterruptedRun.Instance.Supersede(pair.ID);
            }
        });
    }

    /// <summary>Forgets the running job. Called when a batch ends, however it ended.</summary>
    public static void Unregister(Engine engine)
    {
        bool wasAsked;
        lock (_gate)
        {
            // Only the registered engine clears the slot; a later batch may already have registered.
            if (!_slot.Unregister(engine))
            {
                return;
            }

            // Read under the gate before it is released. After that a new batch may register and
            // reset both flags.
            wasAsked = _meteredAsked || _batteryAsked;
        }

        if (wasAsked)
        {
            OnUi(() =>
            {
                // The batch the owner was asked about has ended, so a hold on its paused run is cleared.
                if (InterruptedRun.Instance.IsInterrupted && InterruptedRun.Instance.HoldsAPausedRun)
                {
                    InterruptedRun.Instance.Clear();
                }
            });
        }
    }

    /// <summary>
    /// The computer is going to sleep, has come back, or its power supply changed.
    /// </summary>
    private static void OnPowerModeChanged(object? sender, PowerModeChangedEventArgs e)
    {
        switch (e.Mode)
        {
            case PowerModes.Suspend:
                StopForSystem("the computer is going to sleep");
                break;

            case PowerModes.Resume:
                ScheduleResume();
                break;

            case PowerModes.StatusChange:
                // Power status changes arrive off the UI thread. EvaluatePowerSupply and the tray
                // question need the dispatcher.
                OnUi(() =>
                {
                    BackupAgent.ReevaluateNow();
                    // Returning to AC clears a battery hold; switching to battery pauses and asks.
                    EvaluatePowerSupply();
                });
                break;
        }
    }

    /// <summary>
    /// Windows itself is coming down - shutdown, restart or sign-out. A job running then would be
    /// killed mid-write, so it is stopped clean.
    /// </summary>
    private static void OnSessionEnding(object? sender, SessionEndingEventArgs e)
    {
        StopForSystem("Windows is shutting down or signing out");
    }

    private static void StopForSystem(string why)
    {
        Engine? engine;
        lock (_gate)
        {
            // A null engine means there is nothing to stop. The cause is then left untouched.
            engine = _slot.StopForSystem();
            if (engine is null) { return; }
            // Setting the cause makes the drive, connection and battery checks skip this batch
            // while it winds down.
            _stoppedBy = StopCause.System;
        }

        // The engine is stopped outside the gate, so its calls cannot block other threads waiting
        // on the lock.
        StopCleanly(engine, why);
    }

    /// <summary>
    /// Whether the given engine was the one a system event stopped, and so should be carried on
    /// by itself.
    /// </summary>
    public static bool WasStoppedBySystem(Engine engine)
    {
        lock (_gate)
        {
            return _slot.WasStoppedBySystem(engine);
        }
    }

    private static void StopCleanly(Engine engine, string why)
    {
        try
        {
            Log?.Info("Stopping the running job cleanly: {0}", why);
            // Continue comes before Cancel. A job paused for a metered connection or battery is
            // released first, so the cancel can take effect instead of waiting behind the pause.
            engine.Continue();
            engine.Cancel(false);
        }
        catch (Exception ex)
        {
            Log?.Warning("The running job could not be stopped: {0}", ex.Message);
        }
    }

    /// <summary>
    /// Schedules the continuation after the wake-up delay, so the disk and the network are back
    /// before it starts.
    /// </summary>
    private static void ScheduleResume()
    {
        bool any;
        lock (_gate)
        {
            any = _slot.HasPendingResume;
        }

        // Without a job stopped by sleep, waking schedules nothing.
        if (!any) { return; }

        Application? app = Application.Current;
        if (app is null) { return; }

        app.Dispatcher.BeginInvoke(new Action(() =>
        {
            // A second wake-up before the delay ends restarts the 20-second wait. It does not
            // stack a second continuation.
            _resumeTimer?.Stop();
            // A new timer is made on each wake-up, and its handler closes over the field rather
            // than the instance.
            _resumeTimer = new DispatcherTimer { Interval = ResumeDelay };
            _resumeTimer.Tick += (s, e) =>
            {
                // The timer is one-shot. It is stopped and dropped before the job is carried on.
                _resumeTimer?.Stop();
                _resumeTimer = null;
                ResumeNow();
            };
            _resumeTimer.Start();
        }));
    }

    /// <summary>
    /// Takes the pending continuation, once, and carries it on. When another job is running, the
    /// continuation waits for it to finish, checking up to <see cref="IdleWaitMaxTicksForOtherRun"/>
    /// times before the wait is given up.
    /// </summary>
    private static void ResumeNow()
    {
        List<SyncPair> pairs;
        Action resume;
        lock (_gate)
        {
            // The continuation is taken out of the slot. A later wake-up or tick finds nothing and
            // cannot start the job twice.
            if (!_slot.TryTakePendingResume(out resume, out pairs)) { return; }
        }

        if (RunConflict.Active)
        {
            // Another batch is running now; the stopped job is carried on once it has finished.
            Log?.Info("Another job is running - continuing the stopped job once it has finished");
            // The continuation is copied to a local variable before being captured by the wait.
            Action heldResume = resume;
            // 1800 checks at 2 seconds each is 3600 seconds, so the stopped job waits up to about
            // an hour for the other batch.
            ResumeWhenIdle(() => ContinueAfterWake(heldResume, pairs), IdleWaitMaxTicksForOtherRun);
            return;
        }

        ContinueAfterWake(resume, pairs);
    }

    /// <summary>
    /// Carries a job stopped by the sleep on now the computer is back up, unless a reason to hold
    /// it remains: a metered connection the job would use raises a question whose "continue"
    /// carries the job on, and battery power tells the owner that the job is deferred.
    /// </summary>
    private static void ContinueAfterWake(Action continueRun, List<SyncPair> pairs)
    {
        // The connection is judged before the power supply. A job that is both metered and on
        // battery raises only the metered question.
        if (NetworkCost.IsMetered() && AnyUsesNetwork(pairs))
        {
            // On a metered connection a job is held only while it uses the network - one from a
            // local source to a local destination is carried on.
            Log?.Info("Not continuing by itself: the connection is metered");
            InterruptedRun.Instance.Announce(
                InterruptionReason.MeteredConnection,
                pairs.FirstOrDefault(),
                string.Empty,
                canContinue: true,
                continueRun: () => ResumeWhenIdle(continueRun, IdleWaitMaxTicksForOtherRun),
                postponeRun: null);
            return;
        }

        // Power is checked only when the connection did not already hold the job.
        if (PowerPause.Refresh())
        {
            Log?.Info("Not continuing by itself: the computer runs on battery power");
            Notify?.Invoke(
                Properties.Resources.Agent_Notify_Title,
                Properties.Resources.Resume_PausedOnBattery,
                NotifyLevel.Info,
                NotifyKind.Deferred,
                NotifyTarget.Home);
            return;
        }

        try
        {
            Log?.Info("Continuing the job that was stopped when the computer went to sleep");
            // The owner is told before the job starts again.
            Notify?.Invoke(
                Properties.Resources.Agent_Notify_Title,
                Properties.Resources.Resume_Continuing,
                NotifyLevel.Info,
                NotifyKind.RunActivity,
                NotifyTarget.Progress(pairs.FirstOrDefault()));
            // Failures here are logged and swallowed. They must not escape into a dispatcher timer
            // tick.
            continueRun();
        }
        catch (Exception ex)
        {
            Log?.Error("Continuing after wake-up failed", ex);
        }
    }

    /// <summary>
    /// A drive changed while a job is running.
    /// </summary>
    public static void OnDeviceChanged()
    {
        // Settled, and evaluated once - an unplugged drive with several volumes produces a burst
        // of messages.
        if (_volumeSettleTimer is null)
        {
            // The timer and its handler are created once and reused for every burst.
            _volumeSettleTimer = new DispatcherTimer { Interval = VolumeSettleDelay };
            _volumeSettleTimer.Tick += (s, e) =>
            {
                _volumeSettleTimer?.Stop();
                EvaluateVolumes();
            };
        }

        // Stopping and restarting the timer pushes the check back. For example, five messages 300
        // ms apart are judged once, 1.5 s after the last one.
        _volumeSettleTimer.Stop();
        _volumeSettleTimer.Start();
    }

    private static void EvaluateVolumes()
    {
        try
        {
            // While a job is held because its drive was disconnected, a drive change only tells
            // whether that drive is back; the held job is not judged again.
            if (InterruptedRun.Instance.IsInterrupted &&
                InterruptedRun.Instance.Reason == InterruptionReason.DriveDisconnected)
            {
                // The pair is looked up in the configured pairs. If it has been removed, the hold
                // stays as it is.
                SyncPair? heldPair = FindPair(InterruptedRun.Instance.PairId);
                if (heldPair is not null && !IsGone(heldPair, out _))
                {
                    Log?.Info("The drive of pair '{0}' is back - continuing the interrupted job",
                        heldPair.Name);
                    InterruptedRun.Instance.NoteCauseCleared(InterruptionReason.DriveDisconnected);
                }

                return;
            }

            Engine? engine;
            List<SyncPair> pairs;
            Action? resume;
            lock (_gate)
            {
                engine = _slot.Current;
                // The pairs are copied so they can be walked after the gate is released.
                pairs = _slot.Pairs.ToList();
                resume = _slot.ContinueRun;
                // The check comes after the copies are taken so the lock is released quickly. It
                // returns when nothing runs or the job is already stopping for another cause.
                if (engine is null || _stoppedBy != StopCause.None) { return; }
            }

            foreach (SyncPair pair in pairs)
            {
                if (IsGone(pair, out string name))
                {
                    StopForMissingDrive(engine, pair, name, resume);
                    // One disconnected drive is enough to stop the batch. Only the first affected
                    // pair is named.
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            Log?.Warning("Evaluating the drive change failed: {0}", ex.Message);
        }
    }

    private static void StopForMissingDrive(Engine engine, SyncPair pair, string driveName, Action? continueRun)
    {
        lock (_gate)
        {
            // The cause is recorded before the stop, so a connection or battery check running
            // meanwhile leaves this job alone.
            _stoppedBy = StopCause.DriveGone;
        }

        StopCleanly(engine, $"the drive '{driveName}' of pair '{pair.Name}' was disconnected");

        // After a drive hold the wait for another job is short: 30 checks at 2 seconds, about a
        // minute.
        Action? resume = continueRun is null ? null : () => ResumeWhenIdle(continueRun, IdleWaitMaxTicks);
        InterruptedRun.Instance.Announce(
            InterruptionReason.DriveDisconnected, pair, driveName, canContinue: false, continueRun: resume, postponeRun: null);
    }

    /// <summary>
    /// Whether a pair has lost the drive its job depends on: its destination volume, or the drive
    /// of one of its local source folders that existed when the run began.
    /// </summary>
    private static bool IsGone(SyncPair? pair, out string name)
    {
        name = string.Empty;
        if (pair is null) { return false; }

        DestinationVolumeResult check = DestinationVolumeGuard.Peek(pair);
        if (!check.IsOk)
        {
            // The expected volume's display name is preferred. Failing that, the destination path
            // is used.
            name = check.Expected?.DisplayName ?? pair.Right ?? string.Empty;
            return true;
        }

        HashSet<string> sourceRoots;
        lock (_gate)
        {
            // Register replaces this set whole and never changes it in place, so the reference
            // taken here can be read after the lock is released.
            sourceRoots = _sourceRootsAtStart;
        }

        foreach (string root in LocalSourceRoots(pair))
        {
            // Roots that were absent when the batch began are not judged.
            if (!sourceRoots.Contains(root)) { continue; }

            bool exists;
            try { exists = Directory.Exists(root); }
            catch { continue; } // an unreadable root is not a disconnected one - leave that to the engine

            if (!exists)
            {
                name = root;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The drive roots of a pair's local source folders.
    /// </summary>
    /// <remarks>
    /// A network share is a UNC path and cannot be told from a missing local drive by its root,
    /// so shares are skipped - a share dropping mid-job is left to the run itself to notice.
    /// </remarks>
    private static IEnumerable<string> LocalSourceRoots(SyncPair pair)
    {
        foreach (PairSource source in pair.SourceFolders ?? new List<PairSource>())
        {
            string path = source?.Path ?? string.Empty;
            // The prefix test skips every path that begins with two backslashes, including
            // extended-length local paths.
            if (path.Length == 0 || path.StartsWith(@"\\", StringComparison.Ordinal)) { continue; }

            string root;
            try { root = Path.GetPathRoot(path) ?? string.Empty; }
            catch { continue; } // an unusable folder path is the run's to report - the others can

            // A relative path has an empty root and is skipped.
            if (root.Length > 0) { yield return root; }
        }
    }

    private static void OnNetworkStatusChanged(object? sender)
    {
        // The WinRT event can be raised off the UI thread. The settle timer must be created on the
        // dispatcher.
        OnUi(ScheduleNetworkCheck);
    }

    /// <summary>
    /// Settles the change, then asks.
    /// </summary>
    private static void ScheduleNetworkCheck()
    {
        // Settled, and the question asked once - Windows can report intermediate connection
        // states right after a change, so the verdict comes a few seconds after the last one.
        if (_networkSettleTimer is null)
        {
            // The timer is created once and reused for every change of connection.
            _networkSettleTimer = new DispatcherTimer { Interval = NetworkSettleDelay };
            _networkSettleTimer.Tick += (s, e) =>
            {
                _networkSettleTimer?.Stop();
                EvaluateConnectionCost();
            };
        }

        _networkSettleTimer.Stop();
        _networkSettleTimer.Start();
    }

    /// <summary>
    /// The connection changed. If it now costs for data, a running job that uses the network is
    /// paused and the owner is asked rather than having the job carry on.
    /// </summary>
    private static void EvaluateConnectionCost()
    {
        // The hold is cleared even while no job runs, so a waiting question does not outlive its
        // cause.
        if (!NetworkCost.IsMetered())
        {
            // No longer costing for data - a hold for that reason no longer applies.
            InterruptedRun.Instance.NoteCauseCleared(InterruptionReason.MeteredConnection);
            return;
        }

        Engine? engine;
        List<SyncPair> pairs;
        lock (_gate)
        {
            engine = _slot.Current;
            pairs = _slot.Pairs.ToList();
            if (engine is null) { return; }
            if (_stoppedBy != StopCause.None) { return; } // it is stopping for another reason
            // The question is asked at most once per batch. It is never asked when the batch began
            // on a metered connection.
            if (_meteredWhenRunBegan || _meteredAsked) { return; } // already asked, or began metered
        }

        // A job that does not use the network is not affected by what the connection costs.
        SyncPair? pair = pairs.FirstOrDefault(UsesNetwork);
        if (pair is null)
        {
            Log?.Info("The connection is metered now, but this job does not use the network - carrying on");
            // No question is asked and no flag is set, so a later change of connection is judged
            // again.
            return;
        }

        lock (_gate)
        {
            // The gate was released while the pairs were inspected, so the flag is checked again.
            // Only one of two racing checks goes on to ask.
            if (_meteredAsked) { return; }
            _meteredAsked = true;
        }

        Log?.Info("The connection has become metered - pausing pair '{0}' and asking", pair.Name);
        // The job is paused, not cancelled, so "continue" can carry it on from where it stopped.
        try { engine.RequestPause(); }
        catch (Exception ex) { Log?.Warning("The running job could not be paused: {0}", ex.Message); }

        Engine held = engine;
        // "Continue" lets the paused job carry on; "cancel" ends it.
        InterruptedRun.Instance.Announce(
            InterruptionReason.MeteredConnection, pair, string.Empty, canContinue: true,
            continueRun: () =>
            {
                // A failure means the run has already ended, and the choice then has nothing to
                // act on.
                try { held.Continue(); }
                catch { /* the run is ending on its own */ }
            },
            postponeRun: () =>
            {
                // The pause is released before cancelling, so the cancel is not left waiting
                // behind it.
                try { held.Continue(); held.Cancel(true); }
                catch { /* the run is ending on its own */ }
            });
    }

    /// <summary>
    /// Whether a pair's job puts bytes on the network - and so is the one a metered connection
    /// matters to: a remote or network-share destination, a copy of cloud folders, or a source
    /// on a network share.
    /// </summary>
    private static bool UsesNetwork(SyncPair pair)
    {
        if (pair is null) { return false; }

        string destination = pair.Right ?? string.Empty;
        // Any remote destination counts, whatever the source.
        if (DestinationStorage.IsRemote(destination)) { return true; }
        if (destination.StartsWith(@"\\", StringComparison.Ordinal)) { return true; }

        // A cloud copy leaves this machine, so it counts with the connection.
        if (pair.IncludeCloudFolders) { return true; }

        foreach (PairSource source in pair.SourceFolders ?? new List<PairSource>())
        {
            string path = source?.Path ?? string.Empty;
            if (path.StartsWith(@"\\", StringComparison.Ordinal)) { return true; }
        }

        return false;
    }

    /// <summary>
    /// Whether any of the given pairs' jobs put bytes on the network - the set a batch is about,
    /// not the configured roster (see <see cref="Register"/>).
    /// </summary>
    private static bool AnyUsesNetwork(IEnumerable<SyncPair> pairs) => pairs.Any(UsesNetwork);

    /// <summary>
    /// Judges the power supply for the running batch. Back on AC, a battery hold no longer
    /// applies; on battery, the running batch is paused and the owner is asked, as for a metered
    /// connection.
    /// </summary>
    private static void EvaluatePowerSupply()
    {
        // Refresh returns true while on battery. Back on AC, any battery hold is released.
        if (!PowerPause.Refresh()) { InterruptedRun.Instance.NoteCauseCleared(InterruptionReason.OnBattery); return; }

        Engine? engine;
        List<SyncPair> pairs;
        lock (_gate)
        {
            engine = _slot.Current;
            pairs = _slot.Pairs.ToList();
            if (engine is null) { return; }
            if (_stoppedBy != StopCause.None) { return; }
            if (_onBatteryWhenRunBegan || _batteryAsked) { return; }
            // The flag is set in the same lock as the check, so two status changes in quick
            // succession ask only once.
            _batteryAsked = true;
        }

        Log?.Info("The computer is running on battery ({0}) - pausing the running job and asking", PowerPause.Instance.Reason);
        // A failed pause is logged. The owner is asked anyway.
        try { engine.RequestPause(); }
        catch (Exception ex) { Log?.Warning("The running job could not be paused: {0}", ex.Message); }

        Engine held = engine;
        InterruptedRun.Instance.Announce(
            InterruptionReason.OnBattery, pairs.FirstOrDefault(), string.Empty, canContinue: true,
            continueRun: () =>
            {
                try { held.Continue(); }
                catch { /* the run is ending on its own */ }
            },
            postponeRun: () =>
            {
                // The engine is released and then cancelled, as for a metered connection.
                try { held.Continue(); held.Cancel(true); }
                catch { /* the run is ending on its own */ }
            });
    }

    /// <summary>
    /// Runs the continuation once nothing is running - another job owns the engine until it
    /// finishes. Checked every <see cref="IdleWaitTick"/> up to <paramref name="maxTicks"/> times,
    /// then given up with a log entry, rather than waiting forever or being started on top of the
    /// other run.
    /// </summary>
    private static void ResumeWhenIdle(Action continueRun, int maxTicks = IdleWaitMaxTicks)
    {
        // Only one wait exists at a time. A new wait replaces any earlier one.
        _idleWaitTimer?.Stop();
        int ticks = 0;
        _idleWaitTimer = new DispatcherTimer { Interval = IdleWaitTick };
        _idleWaitTimer.Tick += (s, e) =>
        {
            // The count is incremented before it is compared. With 30 the wait gives up on the
            // 31st tick, about 62 seconds after it began.
            if (++ticks > maxTicks)
            {
                _idleWaitTimer?.Stop();
                _idleWaitTimer = null;
                Log?.Warning("A job is still running - not continuing the interrupted job");
                return;
            }

            // The continuation never starts while another batch is running.
            if (RunConflict.Active) { return; } // the other job is still going

            _idleWaitTimer?.Stop();
            _idleWaitTimer = null;
            try { continueRun(); }
            catch (Exception ex) { Log?.Error("Continuing the interrupted job failed", ex); }
        };

        _idleWaitTimer.Start();
    }

    private static DispatcherTimer? _idleWaitTimer;

    private static SyncPair? FindPair(Guid id)
    {
        // An empty id never matches a pair.
        return id == Guid.Empty
            ? null
            : (AppConfig.Settings?.Pairs ?? new())
                .FirstOrDefault(p => p is not null && p.ID == id);
    }

    /// <summary>
    /// Runs on the UI thread.
    /// </summary>
    private static void OnUi(Action action)
    {
        Application? app = Application.Current;
        if (app is null) { return; }

        // On the UI thread the action runs at once. From elsewhere it is queued and the caller
        // does not wait. Without an application it is dropped.
        if (app.Dispatcher.CheckAccess()) { action(); }
        else { app.Dispatcher.BeginInvoke(action); }
    }
}
