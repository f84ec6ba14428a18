using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Media;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.Support;
using MelsaRa.AutoBackup.WinApp.Properties;
using MelsaRa.Shared.Lib.UI.Converter;
using MelsaRa.Shared.Lib.UI.Dialogs;
using MelsaRa.Shared.Lib.UI.MVVM;

namespace MelsaRa.AutoBackup.WinApp.Logic {
    /// <summary>
    /// The one place that knows whether an AutoBackup run is in progress, which pair it belongs to
    /// and how far along it is. Everything that wants to show progress looks at this object;
    /// nothing else has to keep track of who is running what.
    /// </summary>
    public sealed class BackupStatus : ObservableObject {
        /// <summary>
        /// The only instance. The constructor is private, so every view reads the same run state.
        /// </summary>
        public static BackupStatus Instance { get; } = new BackupStatus();

        private BackupStatus() {
        }

        #region Progress surfaces

        // Das Einleiten-Band oben und der Fortschrittsbalken
        // darunter im Mehrfachlauf-Dialog sind ZWEI Surfaces derselben Wahrheit. Sichtbar, sobald EINES von
        // beiden da ist.
        //
        // Warum "da ist" und nicht "sichtbar": ein Lauf, der nicht im Hintergrund gestartet wurde, erwartet
        // sein Fortschrittsfenster, bevor es sich selbst meldet. Bis dahin zaehlt es schon als da.
        /// <summary>
        /// Whether a progress view is on screen for the current run, or is still expected to open for it.
        /// </summary>
        private bool ProgressSurfaceVisible => _surfaceExpected || _visibleSurfaces.Count > 0;

        /// <summary>
        /// Something is now showing a progress view of its own - the run console or the progress window -
        /// or has stopped doing so.
        /// Jede hiervon ist eine der ZWEI Sichten - das Einleiten-Band UND
        /// die Uebersicht im Mehrfachlauf-Dialog.
        /// </summary>
        public void SetProgressSurfaceVisible(object owner, bool visible) {
            if (owner == null) {
                return;
            }
            // Calls from a worker thread re-enter this method on the UI thread and return at once.
            // The surface sets are plain HashSets, so they are only ever touched there.
            if (MarshalToUI(() => SetProgressSurfaceVisible(owner, visible))) {
                return;
            }
            // Any declaration ends the expectation set by BeginRun, even visible = false. A view
            // that opens and closes again leaves nothing expected.
            _surfaceExpected = false;
            // Add and Remove return false when nothing changed. So the same owner declared twice
            // counts once, and bindings are only refreshed on a real change.
            if (visible ? _visibleSurfaces.Add(owner) : _visibleSurfaces.Remove(owner)) {
                RaiseAll();
            }
        }

        /// <summary>Whether something is showing the list of the individual pairs.</summary>
        private bool PairListVisible => _pairListSurfaces.Count > 0;

        /// <summary>
        /// Something is now showing the list of the individual backups and the ones still waiting their turn,
        /// or has stopped doing so. Declared by the view while it is on screen.
        /// </summary>
        public void SetPairListVisible(object owner, bool visible) {
            if (owner == null) {
                return;
            }
            if (MarshalToUI(() => SetPairListVisible(owner, visible))) {
                return;
            }
            // Only RunningVisibility reads the pair list, so only that binding is refreshed.
            if (visible ? _pairListSurfaces.Add(owner) : _pairListSurfaces.Remove(owner)) {
                RaisePropertyChanged(nameof(RunningVisibility));
            }
        }

        #endregion

        private bool _isRunning;
        public bool IsRunning {
            get => _isRunning;
            private set {
                if (_isRunning != value) {
                    _isRunning = value;
                    RaiseAll();
                }
            }
        }

        /// <summary>
        /// A run begun without a cancel action can never be cancelled, and the cancel entry stays
        /// hidden.
        /// </summary>
        public bool CanCancel => _isRunning && _cancel != null;

        private bool _isPreparing;
        private bool _isCleaningUp;
        private long _cleanupDone;
        private long _cleanupTotal;
        private RunKind _kind;
        private Action _cancel;
        private Action _reveal;
        private DateTime _startedAt;
        private long _bytesCopied;
        private long _totalBytes;
        private string _currentPairName = "";
        private Guid _currentPairId;

        /// <summary>Backup, synchronisation or restore - what the run console section titles itself by.</summary>
        public RunKind Kind => _kind;

        /// <summary>
        /// When the current run was announced - what the run console section's one detail field counts the
        /// elapsed time from, and so deliberately never the engine's time left.
        /// <see cref="DateTime.MinValue"/> while nothing is running.
        /// </summary>
        public DateTime RunStartedAt => _isRunning ? _startedAt : DateTime.MinValue;

        /// <summary>
        /// The pairs the current run covers: the pair the engine is on right now once it has decided one,
        /// otherwise every pair handed over at <see cref="BeginRun"/>, in the order they start.
        /// Empty while nothing is running.
        /// </summary>
        public IReadOnlyList<SyncPair> RunScope => _isRunning
            ? (_currentPair == null ? _runPairs : new List<SyncPair> { _currentPair })
            : new List<SyncPair>();

        /// <summary>The engine's latest report while a run is going, or <c>null</c> once none is.</summary>
        public ProgressStatus LastProgress => _isRunning ? _lastProgress : null;

        /// <summary>
        /// Someone would like the progress window to get in front of everything and be a plain report on
        /// what is going on right now. Carries the run's reveal action, or <c>null</c> where there is none.
        /// </summary>
        public event Action<Action> ShowProgressRequested;

        public void RequestShowProgress() {
            if (MarshalToUI(RequestShowProgress)) {
                return;
            }
            if (!_isRunning) {
                return;
            }
            ShowProgressRequested?.Invoke(_reveal);
        }

        /// <summary>Raised after the same information has been applied, on the UI thread.</summary>
        public event Action<ProgressStatus> ProgressReported;

        /// <summary>The synchronisation pair that is running right now - <c>null</c> once none is.</summary>
        private SyncPair _currentPair;

        /// <summary>
        /// Which synchronisation pair is running right now. <see cref="Guid.Empty"/> while nothing is running.
        /// </summary>
        public Guid CurrentPairId => _isRunning ? _currentPairId : Guid.Empty;

        /// <summary>
        /// How far the run has got, as a whole percentage - the one number the tray menu, the run console and
        /// the progress windows all ask about, so they can never disagree about how far the run has got.
        /// </summary>
        public double CurrentPercent => ProgressPercent;

        /// <summary>Whether <paramref name="pairId"/> is the one synchronisation that is running right now.</summary>
        public bool IsRunningPair(Guid pairId) => _isRunning && pairId != Guid.Empty && _currentPairId == pairId;

        public event Action<SyncPair> CurrentPairChanged;
        public event Action<bool> RunFinished;

        /// <summary>
        /// <paramref name="pairs"/> - every pair/backup this run covers, in the order they start; when left
        /// out, the run covers <paramref name="firstPair"/> alone.
        ///
        /// <paramref name="reveal"/> - togglen den Fortschrittsdialog unter der Haube (Beginnen-Band
        /// „Details einblenden"); null, wo es keinen Dialog gibt.
        ///
        /// <paramref name="background"/> - the run was started without a progress view of its own to
        /// follow; otherwise one is expected to open for it.
        /// </summary>
        public void BeginRun(RunKind kind, SyncPair firstPair, Action cancel, bool background,
                             IReadOnlyList<SyncPair> pairs = null, Action reveal = null) {
            if (MarshalToUI(() => BeginRun(kind, firstPair, cancel, background, pairs, reveal))) {
                return;
            }
            // A second announcement is dropped whole, including its cancel and reveal actions. The
            // first run's EndRun is what frees the state again.
            if (_isRunning) {
                MelsaRa.Shared.Lib.Base.Logging.Internals.Log?.Warning(
                    "A run was announced while another one is still in progress - keeping the first one's state");
                return;
            }
            _kind = kind;
            _cancel = cancel;
            _reveal = reveal;
            _startedAt = DateTime.Now;
            _lastProgress = null;
            // The pairs are copied, so the caller changing its list later does not alter RunScope.
            // With no pairs and no firstPair the scope is empty.
            _runPairs = pairs == null ? (firstPair == null ? new List<SyncPair>() : new List<SyncPair> { firstPair }) : new List<SyncPair>(pairs);
            // Surfaces declared for an earlier run do not count for this one.
            _visibleSurfaces.Clear();
            // A foreground run counts as having a surface until the first
            // SetProgressSurfaceVisible call. This keeps the band from flashing before the window
            // opens.
            _surfaceExpected = !background;
            _isPreparing = true;
            _isCleaningUp = false;
            _bytesCopied = 0;
            _totalBytes = 0;
            _currentPairName = firstPair?.Name ?? "";
            _currentPairId = firstPair?.ID ?? Guid.Empty;
            // This resets the throttle, so the new run's first worker-thread report is passed on
            // at once.
            _lastPush = DateTime.MinValue;
            _lastOperation = null;
            // The engine has not decided the pair yet unless there is only one - see RunScope
            _currentPair = _runPairs.Count == 1 ? firstPair : null;
            IsRunning = true;
            RaiseAll();
        }

        /// <summary>
        /// Switches the run to <paramref name="pair"/>, the pair the engine has started on now.
        /// </summary>
        public void SetCurrentPair(SyncPair pair) {
            if (MarshalToUI(() => SetCurrentPair(pair))) {
                return;
            }
            if (!_isRunning) {
                return;
            }
            // A backup pair runs as a backup, every other pair as a synchronisation
            _kind = pair == null || pair.IsBackupMode ? RunKind.Backup : RunKind.Sync;
            _currentPairName = pair?.Name ?? "";
            _currentPairId = pair?.ID ?? Guid.Empty;
            _currentPair = pair;
            // Counters restart per pair, so the percentage is per pair, not for the whole run.
            _isPreparing = true;
            _isCleaningUp = false;
            _bytesCopied = 0;
            _totalBytes = 0;
            RaiseAll();
            CurrentPairChanged?.Invoke(pair);
        }

        private readonly HashSet<object> _visibleSurfaces = new HashSet<object>();
        private readonly HashSet<object> _pairListSurfaces = new HashSet<object>();

        /// <summary>
        /// The pairs this run covers, in the order they start, as handed over at BeginRun.
        /// </summary>
        private IReadOnlyList<SyncPair> _runPairs = new List<SyncPair>();
        private DateTime _lastPush = DateTime.MinValue;

        private ProgressStatus _lastProgress;
        private ProgressStatus.OperationType? _lastOperation;

        /// <summary>
        /// At most this often per operation; a change of operation still arrives at once.
        /// </summary>
        private static readonly TimeSpan PushInterval = TimeSpan.FromMilliseconds(200);

        /// <summary>
        /// Whether a progress view is expected to open for the run that was just announced.
        /// </summary>
        private bool _surfaceExpected;

        /// <summary>Takes the engine's latest report; from another thread it is throttled and handed to the UI thread.</summary>
        public void ReportProgress(ProgressStatus status) {
            if (status == null) {
                return;
            }
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess()) {
                var now = DateTime.UtcNow;
                // Reports with the same operation are dropped for 200 ms after the last pushed
                // one. For example, reports at 0, 50 and 150 ms pass only the first, and one at
                // 250 ms passes again. A change of operation always passes.
                if (_lastOperation == status.Operation && now - _lastPush < PushInterval) {
                    return;
                }
                _lastPush = now;
                _lastOperation = status.Operation;
                // The report re-enters on the UI thread. Without a dispatcher it is applied
                // directly on the calling thread.
                dispatcher.BeginInvoke(new Action(() => ReportProgress(status)));
                return;
            }

            // Reports still queued when EndRun has run are ignored.
            if (!_isRunning) {
                return;
            }

            // This is re-derived from every report, so a report back in Initializing shows
            // "Preparing" again.
            _isPreparing = status.Operation == ProgressStatus.OperationType.RunScan;
            _isCleaningUp = status.IsCleanupRunning;
            _cleanupDone  = status.CleanupDone;
            _cleanupTotal = status.CleanupTotal;

            // A quantity the engine has not said anything about yet counts as nothing
            _totalBytes = status.TotalFiles?.Length ?? 0;
            _bytesCopied = status.ProgressBytes;
            _lastProgress = status;

            RaiseAll();
            ProgressReported?.Invoke(status);
        }

        public void EndRun(bool cancelled = false) {
            if (MarshalToUI(() => EndRun(cancelled))) {
                return;
            }
            // EndRun runs even when nothing is running, and RunFinished is raised regardless.
            // _kind, _startedAt and _lastProgress are kept, but the getters hide them once
            // IsRunning is false.
            _isPreparing = false;
            _isCleaningUp = false;
            _surfaceExpected = false;
            _visibleSurfaces.Clear();
            _cancel = null;
            _reveal = null;
            _bytesCopied = 0;
            _totalBytes = 0;
            _currentPairName = "";
            _currentPairId = Guid.Empty;
            _currentPair = null;
            // The setter raises every binding only when the value actually changes.
            IsRunning = false;
            RunFinished?.Invoke(cancelled);
        }

        /// <summary>Asks ("Backup is running.") before handing the run a chance to stop between two files.</summary>
        public void RequestCancel() {
            // The action is read once, so the check and the call use the same action even if
            // EndRun clears the field meanwhile.
            var cancel = _cancel;
            if (cancel == null) {
                return;
            }

            // Only an explicit Yes in the modal question cancels.
            if (!ConfirmCancel(_kind)) {
                return;
            }

            // Whatever the run's cancel action throws is swallowed. Cancelling never takes the
            // caller down.
            try {
                cancel();
            }
            catch {
            }
        }

        /// <summary>
        /// Asks the run to leave without asking anything else - for whoever has had their
        /// "are you sure" answered already.
        /// </summary>
        public void CancelWithoutAsking() {
            var cancel = _cancel;
            if (cancel == null) {
                return;
            }
            try {
                cancel();
            }
            catch {
            }
        }

        private static bool ConfirmCancel(RunKind kind) {
            // Any kind that is neither Sync nor Restore gets the backup wording.
            var (message, title) = kind switch {
                RunKind.Sync    => (Resources.ProgressDialog_Sync_Cancel_AreYouSure,    Resources.ProgressDialog_Sync_Cancel_AreYouSure_Title),
                RunKind.Restore => (Resources.ProgressDialog_Restore_Cancel_AreYouSure, Resources.ProgressDialog_Restore_Cancel_AreYouSure_Title),
                _               => (Resources.ProgressDialog_Backup_Cancel_AreYouSure,  Resources.ProgressDialog_Backup_Cancel_AreYouSure_Title)
            };

            return MessageBoxEx.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Question, false)
                   == MessageBoxResult.Yes;
        }

        #region Shared view model for the run console, the header band and the tray
        //
        // Readers pull these off this one object, like the progress windows already did.

        public Visibility StatusHeadVisibility => IsRunning ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>Present tense of what the run does right now - the tray's status line and the run console's section title.</summary>
        public string StatusLabel => !IsRunning ? "" : _kind switch {
            RunKind.Sync    => Resources.Tray_Status_Syncing,
            RunKind.Restore => Resources.Tray_Status_Restoring,
            _               => Resources.Tray_Status_BackingUp
        };

        public Visibility LabelVisibility => string.IsNullOrEmpty(StatusLabel) ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>"Preparing ..." / "Copied ..." / "Cleaning up ..." - so the text keeps changing with the
        /// bar instead of reading as hanging.</summary>
        public string HeadlineText {
            get {
                if (!IsRunning) return "";
                if (_isCleaningUp) return Resources.Progress_CleaningUp;
                // An unknown total shows "Preparing" instead of a copied figure at zero percent.
                if (_isPreparing || _totalBytes <= 0) return Resources.Tray_Status_Preparing;
                return string.Format(Resources.Tray_Status_CopiedFormat, ProgressPercent, Converter.ConvertBytes(_bytesCopied, 2, false));
            }
        }

        /// <summary>The name of the pair this run is on right now.</summary>
        public string CaptionText => IsRunning ? _currentPairName ?? "" : "";
        public Visibility CaptionVisibility => string.IsNullOrEmpty(CaptionText) ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// The bar shows during cleanup, or while copying with a known total. Copying without a
        /// total hides it.
        /// </summary>
        public Visibility ProgressVisibility => IsRunning && (_isCleaningUp || !_isPreparing && _totalBytes > 0) ? Visibility.Visible : Visibility.Collapsed;
        /// <summary>
        /// Indeterminate only for cleanup without a count. Copying with an unknown total hides the
        /// bar instead.
        /// </summary>
        public bool ProgressIndeterminate => IsRunning && _isCleaningUp && _cleanupTotal <= 0;
        public double ProgressPercentValue => ProgressPercent;

        public Brush StatusDotBrush => Res("AccentBrush");
        public Visibility CreateActionVisibility => IsRunning ? Visibility.Collapsed : Visibility.Visible;
        public Visibility RunActionVisibility => CanCancel ? Visibility.Visible : Visibility.Collapsed;
        public string CancelActionText => _kind switch {
            RunKind.Sync    => Resources.Menu_CancelSync,
            RunKind.Restore => Resources.Menu_CancelRestore,
            _               => Resources.Menu_CancelBackup
        };

        /// <summary>
        /// The one orientation surface while a run is going: it shows whenever no progress view is on
        /// screen or expected, and the pair list is not showing the running pair already - a run without
        /// a pair still shows here, as there is no tile for it.
        /// </summary>
        public Visibility RunningVisibility =>
            IsRunning && !ProgressSurfaceVisible && (!PairListVisible || _currentPairId == Guid.Empty)
                ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Titel des Buendel-Hausformats, Kind 3 (Fortschritt): "[farbiger Punkt] Datensicherung laeuft" -
        /// derselbe Text wie der Tray-Status im Kopf.
        /// </summary>
        public string BandTitleText => IsRunning ? StatusLabel : "";

        /// <summary>
        /// Text des Buendel-Hausformats, Kind 3 (Fortschritt): "[Paar] · wird kopiert... x GB".
        /// </summary>
        public string BandActionText {
            get {
                if (!IsRunning) {
                    return "";
                }
                var pair = _currentPairName ?? "";
                if (_isCleaningUp) {
                    return string.IsNullOrEmpty(pair) ? Resources.Progress_CleaningUp : string.Format(Resources.Band_PairAndDetail, pair, Resources.Progress_CleaningUp);
                }
                if (_isPreparing || _totalBytes <= 0) {
                    return string.IsNullOrEmpty(pair) ? Resources.Tray_Status_Preparing : string.Format(Resources.Band_PairAndDetail, pair, Resources.Tray_Status_Preparing);
                }
                var copied = string.Format(Resources.Band_Copied, Converter.ConvertBytes(_bytesCopied, 2, false));
                return string.IsNullOrEmpty(pair) ? copied : string.Format(Resources.Band_PairAndDetail, pair, copied);
            }
        }

        /// <summary>
        /// Wert fuer "100 %" des Informier-Bands: leer statt unsichtbar, wo es keine verlaessliche Zahl gibt
        /// (vorbereiten, Bereinigung im Unbestimmt-Balken) - sonst saesse dort eine Zahl, die nicht gerade wahr ist.
        /// </summary>
        public string PercentText =>
            ProgressVisibility == Visibility.Visible && !ProgressIndeterminate
                ? string.Format(Resources.Band_Percent, ProgressPercent)
                : "";

        /// <summary>
        /// Cleanup counts take precedence over bytes. Both results are rounded to even and clamped
        /// to 0..100. For example, 3 of 8 gives 37.5, which rounds to 38, and 1.5 GB copied of 1 GB
        /// clamps to 100. A total of zero or less gives 0.
        /// </summary>
        private int ProgressPercent {
            get {
                if (_isCleaningUp) {
                    if (_cleanupTotal <= 0) return 0;
                    // Multiplying by 100d converts to double first, so large counts cannot
                    // overflow a long.
                    var fraction = (int)Math.Round(_cleanupDone * 100d / _cleanupTotal);
                    return fraction < 0 ? 0 : fraction > 100 ? 100 : fraction;
                }
                if (_totalBytes <= 0) return 0;
                var percent = (int)Math.Round(_bytesCopied * 100d / _totalBytes);
                return percent < 0 ? 0 : percent > 100 ? 100 : percent;
            }
        }

        /// <summary>
        /// Hands <paramref name="action"/> to the UI thread when called from another one; <c>false</c> when
        /// the caller is on the UI thread already (or there is none) and carries on itself.
        /// </summary>
        private static bool MarshalToUI(Action action) {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess()) {
                return false;
            }
            // Asynchronous: the caller returns before the action has run on the UI thread.
            dispatcher.BeginInvoke(action);
            return true;
        }

        /// <summary>Tells every binding that the state changed - including bindings that nobody else refreshes explicitly.</summary>
        private void RaiseAll() {
            RaisePropertyChanged(nameof(IsRunning));
            RaisePropertyChanged(nameof(CanCancel));
            RaisePropertyChanged(nameof(CurrentPairId));
            RaisePropertyChanged(nameof(CurrentPercent));
            RaisePropertyChanged(nameof(StatusHeadVisibility));
            RaisePropertyChanged(nameof(StatusLabel));
            RaisePropertyChanged(nameof(LabelVisibility));
            RaisePropertyChanged(nameof(HeadlineText));
            RaisePropertyChanged(nameof(CaptionText));
            RaisePropertyChanged(nameof(CaptionVisibility));
            RaisePropertyChanged(nameof(ProgressVisibility));
            RaisePropertyChanged(nameof(ProgressIndeterminate));
            RaisePropertyChanged(nameof(ProgressPercentValue));
            RaisePropertyChanged(nameof(StatusDotBrush));
            RaisePropertyChanged(nameof(CreateActionVisibility));
            RaisePropertyChanged(nameof(RunActionVisibility));
            RaisePropertyChanged(nameof(CancelActionText));
            RaisePropertyChanged(nameof(RunningVisibility));
            RaisePropertyChanged(nameof(BandTitleText));
            RaisePropertyChanged(nameof(BandActionText));
            RaisePropertyChanged(nameof(PercentText));
        }

        /// <summary>
        /// Null when there is no application or the key is not found.
        /// </summary>
        private static Brush Res(string key) => Application.Current?.TryFindResource(key) as Brush;

        #endregion
    }
}
