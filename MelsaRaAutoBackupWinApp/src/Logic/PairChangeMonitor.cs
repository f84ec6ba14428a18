using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.Engines;
using MelsaRa.Shared.Lib.Base.Logging;

namespace MelsaRa.AutoBackup.WinApp.Logic
{
    /// <summary>
    /// Trigger surface for continuous pairs: one FileSystemWatcher per source folder
    /// reacts to changes. Every pair keeps one <see cref="ContinuousChangeGate"/> - the decision logic
    /// (debounce, deferral cap, single-retry queue). The evaluation timer is one DispatcherTimer on the
    /// UI thread. PairChangeMonitor itself does not start anything: it raises <see cref="PairTriggered"/>
    /// and the caller starts through its normal single pair run path.
    /// </summary>
    public sealed class PairChangeMonitor : IDisposable
    {
        private readonly Dispatcher _dispatcher;
        private readonly DispatcherTimer _evalTimer;
        /// <summary>
        /// Guards _states, every gate and _suspendedAll; watcher events come in on worker threads
        /// while the timer and Resync run on the UI thread.
        /// </summary>
        private readonly object _lock = new();
        private readonly Dictionary<Guid, PairWatchState> _states = [];
        private bool _suspendedAll;
        private bool _disposed;

        /// <summary>
        /// Resolved once per process; a change to the log path after that is not picked up.
        /// </summary>
        private static readonly string? OwnDataFolder = ResolveOwnDataFolder();

        /// <summary>Called when the gate decides a pair is due - always on the UI thread.</summary>
        public event Action<Guid>? PairTriggered;

        public PairChangeMonitor()
        {
            // Captures the dispatcher of the constructing thread, so the monitor must be created
            // on the UI thread for the timer and PairTriggered to land there.
            _dispatcher = Dispatcher.CurrentDispatcher;
            _evalTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _evalTimer.Tick += (_, _) => EvaluatePending();
        }

        /// <summary>
        /// Reconciles watcher state with the current pair set. Called on engine start and whenever a
        /// pair is saved - continuous pairs get a watcher state each (or the current one is refreshed),
        /// everything else loses its state. Safe to call repeatedly.
        /// </summary>
        public void Resync()
        {
            if (_disposed)
                return;

            // A missing configuration gives an empty set, which removes every existing state
            // below.
            var continuous = (AppConfig.Settings?.Pairs ?? new SyncPairCollection())
                .Where(p => p is not null && p.Enabled && p.Schedule is not null && p.Schedule.Enabled
                    && ScheduleCalculator.IsContinuous(p.Schedule))
                .ToList();

            // Watchers are collected here and disposed only after the lock is released, so that
            // disposing never runs while other threads wait on the lock.
            var retire = new List<FileSystemWatcher>();
            lock (_lock)
            {
                foreach (var removedId in _states.Keys.Where(id => continuous.All(p => p.ID != id)).ToList())
                {
                    DetachWatchers(_states[removedId], retire);
                    _states.Remove(removedId);
                }

                foreach (var pair in continuous)
                {
                    var debounce = ScheduleCalculator.EffectiveDebounce(pair.Schedule!, pair.IsTwoWay);
                    // Negative deferral counts are clamped to 0.
                    var maxDef = Math.Max(0, pair.Schedule!.MaxDebounceDeferrals);
                    if (!_states.TryGetValue(pair.ID, out var state))
                    {
                        state = new PairWatchState(pair.ID,
                            new ContinuousChangeGate(new ChangeDebouncer(debounce, maxDef)))
                        { DebounceWindow = debounce, MaxDeferrals = maxDef };
                        _states[pair.ID] = state;
                    }
                    else if (state.DebounceWindow != debounce || state.MaxDeferrals != maxDef)
                    {
                        // The gate is kept, with a new debouncer, so its queued-retry state
                        // survives a change of settings.
                        state.Gate.ReplaceDebouncer(new ChangeDebouncer(debounce, maxDef), DateTime.Now);
                        state.DebounceWindow = debounce;
                        state.MaxDeferrals = maxDef;
                    }

                    var desired = DesiredRoots(pair);
                    // IncludeSubfolders turns into a FileSystemWatcher property, so it counts like
                    // the path: a changed scope recreates the watcher.
                    state.Gate.IgnoreSubtree = pair.IsTwoWay ? null : pair.Right;
                    state.Gate.OwnDataFolder = OwnDataFolder;
                    // Roots are compared by position, so reordered source folders also count as a
                    // change and recreate every watcher for the pair.
                    if (state.Roots.Count != desired.Count
                        || state.Roots.Zip(desired, (a, b) =>
                                !string.Equals(a.Path, b.Path, StringComparison.OrdinalIgnoreCase)
                                || a.Recurse != b.Recurse)
                            .Any(diff => diff))
                    {
                        DetachWatchers(state, retire);
                        state.Roots.Clear();
                        state.Roots.AddRange(desired);
                    }

                    foreach (var root in state.Roots)
                    {
                        // This also retries roots whose folder was missing earlier, since
                        // TryCreateWatcher returned null for them; each Resync tries again.
                        if (root.Watcher is null || root.Faulted)
                        {
                            if (root.Watcher is not null)
                                retire.Add(root.Watcher);
                            root.Watcher = TryCreateWatcher(root, state);
                            root.Faulted = false;
                        }
                    }
                }
            }
            foreach (var w in retire)
                DisposeWatcher(w);

            EnsureTimerState();
        }

        /// <summary>
        /// Whether the pair currently has a working watcher on every root. A pair without one keeps
        /// the coarse tick cadence.
        /// </summary>
        public bool IsWatcherHealthy(Guid pairId)
        {
            lock (_lock)
            {
                // A pair with no roots, or with no state at all, counts as unhealthy.
                return _states.TryGetValue(pairId, out var state) && state.Roots.Count > 0
                    && state.Roots.All(r => r.Watcher is not null && !r.Faulted);
            }
        }

        /// <summary>Called right before a pair run starts (automatic or context-menu).</summary>
        public void OnPairRunStarted(Guid pairId)
        {
            lock (_lock)
            {
                if (_states.TryGetValue(pairId, out var state))
                    state.Gate.OnRunStarted();
            }
        }

        /// <summary>
        /// Called once per completed pair run - new changes made during the run are collected here and
        /// may trigger the one queued retry.
        /// </summary>
        public void OnPairRunCompleted(Guid pairId)
        {
            bool timerStart;
            lock (_lock)
            {
                // The gate reports whether a pending decision now exists; the timer is started
                // outside the lock because it hops to the UI thread.
                timerStart = _states.TryGetValue(pairId, out var state)
                    && state.Gate.OnRunCompleted(DateTime.Now, _suspendedAll);
            }
            if (timerStart)
                StartTimerOnUIThread();
        }

        public void SuspendAll()
        {
            lock (_lock) { _suspendedAll = true; }
        }

        public void ResumeAll()
        {
            bool timerStart = false;
            lock (_lock)
            {
                _suspendedAll = false;
                var now = DateTime.Now;
                foreach (var state in _states.Values)
                    timerStart |= state.Gate.OnResumeAll(now);
            }
            if (timerStart)
                StartTimerOnUIThread();
        }

        public void Dispose()
        {
            // Set first so that watcher events still in flight and queued timer callbacks return
            // early.
            _disposed = true;
            _evalTimer.Stop();
            var retire = new List<FileSystemWatcher>();
            lock (_lock)
            {
                foreach (var state in _states.Values)
                    DetachWatchers(state, retire);
                _states.Clear();
            }
            foreach (var w in retire)
                DisposeWatcher(w);
        }

        #region Watchers

        private static List<WatchedRoot> DesiredRoots(SyncPair pair)
        {
            var roots = new List<WatchedRoot>();
            if (pair.IsMultiSource)
            {
                foreach (var src in pair.SourceFolders)
                {
                    if (!string.IsNullOrEmpty(src?.Path))
                        roots.Add(new WatchedRoot(src.Path, src.IncludeSubfolders));
                }
            }
            else if (!string.IsNullOrEmpty(pair.Left))
            {
                roots.Add(new WatchedRoot(pair.Left, pair.IncludeSubfolders));
            }

            // Two-way: the destination side is watched too, with the pair's subfolder scope.
            if (pair.IsTwoWay && !string.IsNullOrEmpty(pair.Right))
                roots.Add(new WatchedRoot(pair.Right, pair.IncludeSubfolders));

            return roots;
        }

        private FileSystemWatcher? TryCreateWatcher(WatchedRoot root, PairWatchState state)
        {
            try
            {
                // A missing folder yields no watcher rather than an exception; IsWatcherHealthy
                // then reports false for the pair.
                if (!Directory.Exists(root.Path))
                    return null;

                var watcher = new FileSystemWatcher(root.Path)
                {
                    IncludeSubdirectories = root.Recurse,
                    NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName
                        | NotifyFilters.Size | NotifyFilters.LastWrite,
                    InternalBufferSize = 64 * 1024
                };
                watcher.Created += (_, e) => OnFileEvent(state, e.FullPath);
                watcher.Changed += (_, e) => OnFileEvent(state, e.FullPath);
                watcher.Deleted += (_, e) => OnFileEvent(state, e.FullPath);
                // Only the new path of a rename is passed on.
                watcher.Renamed += (_, e) => OnFileEvent(state, e.FullPath);
                watcher.Error += (_, e) => OnWatcherError(state, root, e);
                watcher.EnableRaisingEvents = true;
                return watcher;
            }
            catch (Exception ex)
            {
                Internals.Log?.Info($"PairChangeMonitor: Watcher für '{root.Path}' nicht möglich ({ex.Message}) - Fallback-Polling.");
                return null;
            }
        }

        private void OnFileEvent(PairWatchState state, string fullPath)
        {
            if (_disposed)
                return;
            bool timerStart;
            // Runs on a watcher thread; the gate decides under the lock whether the event starts
            // or extends a pending wait.
            lock (_lock)
                timerStart = state.Gate.OnChange(fullPath, DateTime.Now, _suspendedAll);
            if (timerStart)
                StartTimerOnUIThread();
        }

        private void OnWatcherError(PairWatchState state, WatchedRoot root, System.IO.ErrorEventArgs e)
        {
            Internals.Log?.Info($"PairChangeMonitor: Watcher-Fehler für '{root.Path}' ({e.GetException()?.Message}) - Lauf wird erzwungen.");
            lock (_lock)
            {
                //on watcher problems the gate forces a run - a pair whose watcher died must
                // not just run silently.
                root.Faulted = true;
                // Faulted makes the next Resync replace this watcher.
                state.Gate.OnWatcherError(DateTime.Now, _suspendedAll);
            }
            StartTimerOnUIThread();
        }

        #endregion

        #region Timer

        private void StartTimerOnUIThread()
        {
            if (_disposed)
                return;
            //the watcher callback runs on a worker thread; the timer lives on the UI Dispatcher
            _dispatcher.BeginInvoke(new Action(EnsureTimerState));
        }

        /// <summary>The folder our own data writes to (log, configuration, snapshots) - the
        /// gate treats writes there as our own.</summary>
        private static string? ResolveOwnDataFolder()
        {
            try
            {
                var dir = Path.GetDirectoryName(AppConfig.LoggingFilenamePath);
                return string.IsNullOrEmpty(dir) ? null : dir;
            }
            catch { return null; }
        }

        /// <summary>
        /// Pairs are collected under the lock and triggered outside it, so a handler that starts a
        /// run and calls back into OnPairRunStarted can take the lock.
        /// </summary>
        private void EvaluatePending()
        {
            var now = DateTime.Now;
            var fired = new List<Guid>();
            lock (_lock)
            {
                foreach (var state in _states.Values)
                {
                    if (state.Gate.ShouldFire(now, _suspendedAll))
                        fired.Add(state.PairId);
                }
            }
            foreach (var pairId in fired)
                PairTriggered?.Invoke(pairId);
            EnsureTimerState();
        }

        /// <summary>Runs the 1 s evaluation timer only while something waits (no timer while idle).</summary>
        private void EnsureTimerState()
        {
            if (_disposed)
            {
                _evalTimer.Stop();
                return;
            }
            bool needed;
            lock (_lock)
                needed = _states.Values.Any(s => s.Gate.Debouncer.IsPending);
            if (needed && !_evalTimer.IsEnabled)
                _evalTimer.Start();
            else if (!needed && _evalTimer.IsEnabled)
                _evalTimer.Stop();
        }

        private static void DetachWatchers(PairWatchState state, List<FileSystemWatcher> retire)
        {
            foreach (var root in state.Roots)
            {
                if (root.Watcher is not null)
                {
                    retire.Add(root.Watcher);
                    root.Watcher = null;
                }
            }
        }

        private static void DisposeWatcher(FileSystemWatcher watcher)
        {
            try
            {
                // Events are switched off before disposal so that no late callback reaches a state
                // that has already been removed.
                watcher.EnableRaisingEvents = false;
                watcher.Dispose();
            }
            catch { /* ok - watcher no longer in use */ }
        }

        #endregion

        #region Types

        private sealed class WatchedRoot
        {
            public string Path { get; }
            public bool Recurse { get; }
            public FileSystemWatcher? Watcher { get; set; }
            public bool Faulted { get; set; }

            public WatchedRoot(string path, bool recurse)
            {
                Path = path;
                Recurse = recurse;
            }
        }

        private sealed class PairWatchState
        {
            public Guid PairId { get; }
            public ContinuousChangeGate Gate { get; }
            public TimeSpan DebounceWindow { get; set; }
            public int MaxDeferrals { get; set; }
            public List<WatchedRoot> Roots { get; } = [];

            public PairWatchState(Guid pairId, ContinuousChangeGate gate) { PairId = pairId; Gate = gate; }
        }

        #endregion
    }
}
