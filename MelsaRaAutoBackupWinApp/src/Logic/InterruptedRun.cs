using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.Shared.Lib.Base.Logging;
using MelsaRa.Shared.Lib.UI.MVVM;

namespace MelsaRa.AutoBackup.WinApp.Logic
{
    /// <summary>
    /// What stopped a pair run and is waiting to be ended - the in-app message,
    /// findable where every other message of the program is: next to its own buttons.
    /// The same enum is the generic carrier the "Nicht unterbrechen!" solution
    /// (battery, network) announces through.
    /// </summary>
    public sealed class InterruptedRun : ObservableObject
    {
        /// <summary>
        /// One shared instance, so the badge, the Home card, the detail banner and the pair-detail
        /// row all bind to the same state; only one interrupted run is held at a time.
        /// </summary>
        public static InterruptedRun Instance { get; } = new();

        private InterruptionReason _reason;
        private SyncPair? _pair;
        private bool _isInterrupted;
        private bool _canContinue;
        private Action? _continueRun;
        private Action? _postponeRun;
        private string _destinationName = string.Empty;

        /// <summary>Fired when the message becomes Visible (badge, Home card, detail banner, resume).</summary>
        public event Action<InterruptedRun>? Raised;

        /// <summary>
        /// Private so that no second, unsynchronised message can be created beside Instance.
        /// </summary>
        private InterruptedRun() { }

        #region Properties

        public bool IsInterrupted
        {
            get => _isInterrupted;
            // Only a real change raises notifications here; Announce and Clear still call RaiseAll
            // themselves, because the other fields can change while IsInterrupted stays the same.
            private set { if (_isInterrupted != value) { _isInterrupted = value; RaiseAll(); } }
        }
        public InterruptionReason Reason => _reason;

        /// <summary>Pair context is mandatory - the composition refuses pairless content.</summary>
        public Guid PairId => _pair?.ID ?? Guid.Empty;
        /// <summary>
        /// Falls back to the pair's Right path when the name is blank, and to an empty string once
        /// the pair is cleared.
        /// </summary>
        public string PairName => string.IsNullOrWhiteSpace(_pair?.Name) ? (_pair?.Right ?? string.Empty) : _pair.Name;
        public string DestinationName => _destinationName;
        public bool CanContinue => _canContinue;

        public string HeadlineText => _reason switch
        {
            InterruptionReason.MeteredConnection => Properties.Resources.Interrupted_Metered_Headline,
            InterruptionReason.OnBattery => Properties.Resources.Interrupted_Battery_Headline,
            _ => Properties.Resources.Interrupted_Drive_Headline
        };
        /// <summary>
        /// Only the drive variant passes the destination name as a second format argument, so that
        /// resource string carries two placeholders and the others carry one.
        /// </summary>
        public string DetailText => _reason switch
        {
            InterruptionReason.MeteredConnection => string.Format(CultureInfo.CurrentCulture,
                Properties.Resources.Interrupted_Metered_Detail, PairName),
            InterruptionReason.OnBattery => string.Format(CultureInfo.CurrentCulture,
                Properties.Resources.Interrupted_Battery_Detail, PairName),
            _ => string.Format(CultureInfo.CurrentCulture,
                Properties.Resources.Interrupted_Drive_Detail, PairName, _destinationName)
        };
        public string HintText => _reason switch
        {
            InterruptionReason.MeteredConnection => Properties.Resources.Interrupted_Metered_Hint,
            InterruptionReason.OnBattery => Properties.Resources.Interrupted_Battery_Hint,
            _ => Properties.Resources.Interrupted_Drive_Hint
        };
        /// <summary>"Lauf jetzt starten" needs a hinge the announcer holds; the metered and battery
        /// holds end themselves, so their release offers "Trotzdem fortfahren".</summary>
        public string ContinueText => _reason == InterruptionReason.DriveDisconnected
            ? Properties.Resources.Interrupted_Continue
            : Properties.Resources.Interrupted_ContinueAnyway;
        /// <summary>Whether the message is the end of a held (paused) run, which wears its own wording.</summary>
        public bool HoldsAPausedRun => _reason != InterruptionReason.DriveDisconnected;

        /// <summary>The placeholder row - shown only while nothing can be ended yet.</summary>
        public System.Windows.Visibility WaitingVisibility =>
            (_isInterrupted && !_canContinue && _reason == InterruptionReason.DriveDisconnected)
                ? System.Windows.Visibility.Visible
                : System.Windows.Visibility.Collapsed;

        #endregion

        /// <summary>A reason arises: the "!" badge, the Home-card row, the detail banner.</summary>
        public void Announce(InterruptionReason reason, SyncPair pair, string destinationName,
            bool canContinue, Action continueRun, Action postponeRun)
        {
            // A second Announce overwrites the first one's pair and callbacks, and the earlier
            // run's continue and postpone actions are never called.
            _reason = reason;
            _pair = pair;
            _destinationName = destinationName ?? string.Empty;
            _canContinue = canContinue;
            _continueRun = continueRun;
            _postponeRun = postponeRun;
            // When IsInterrupted was already true the setter raises nothing, so RaiseAll below is
            // needed to refresh the texts for the new reason and pair.
            IsInterrupted = true;
            RaiseAll();
            // A throwing subscriber is logged and swallowed, so the message stays announced even
            // when a listener fails.
            try { Raised?.Invoke(this); } catch (Exception ex) { Internals.Log?.Error("InterruptedRun.Raised", ex); }
        }

        /// <summary>The cause changed while the reason was showing (drive or network returned) - the
        /// run is continued at once.</summary>
        public void NoteCauseCleared(InterruptionReason reason)
        {
            // A cleared cause for a different reason, or for a message already ended, is ignored;
            // it must not resume a run it does not belong to.
            if (!_isInterrupted || _reason != reason)
                return;
            _canContinue = true;
            RaiseAll();
            // Continue clears everything straight away, so the CanContinue change above is visible
            // only to handlers that react synchronously.
            Continue();
        }

        /// <summary>Everything about this pair leaves The-right-run's sentence (Notify/Show with another run,
        /// the pair's own live notice) - and with it the message itself.</summary>
        public void Supersede(Guid pairId)
        {
            // Guid.Empty never matches, which keeps a pairless Supersede from clearing the
            // message.
            if (!_isInterrupted || pairId == Guid.Empty || PairId != pairId)
                return;
            Clear();
        }

        /// <summary>Banner, badge, Home-card row and pair-detail row are one surface - release is one
        /// gesture.</summary>
        public void Clear()
        {
            // The callbacks are dropped first so that neither one can run a second time after the
            // message ends.
            _continueRun = null;
            _postponeRun = null;
            _canContinue = false;
            _pair = null;
            _destinationName = string.Empty;
            IsInterrupted = false;
            RaiseAll();
        }

        /// <summary>"Lauf jetzt starten" / "Trotzdem fortfahren" - continue the run.</summary>
        public void Continue()
        {
            if (!_isInterrupted)
                return;
            // The callback is taken before Clear because Clear sets the field to null; it then
            // runs only after the message is gone, so a run that announces again is not wiped out.
            var run = _continueRun;
            Clear();
            try { run?.Invoke(); } catch (Exception ex) { Internals.Log?.Error("InterruptedRun.Continue", ex); }
        }

        /// <summary>"Spaeter ausfuehren" - the run is put back into the schedule.</summary>
        public void Postpone()
        {
            if (!_isInterrupted)
                return;
            // Same order as in Continue: capture, clear, then invoke, so a re-announce from inside
            // the callback survives.
            var postpone = _postponeRun;
            Clear();
            try { postpone?.Invoke(); } catch (Exception ex) { Internals.Log?.Error("InterruptedRun.Postpone", ex); }
        }

        private void RaiseAll()
        {
            RaisePropertyChanged(nameof(IsInterrupted));
            RaisePropertyChanged(nameof(Reason));
            RaisePropertyChanged(nameof(PairId));
            RaisePropertyChanged(nameof(PairName));
            RaisePropertyChanged(nameof(DestinationName));
            RaisePropertyChanged(nameof(CanContinue));
            RaisePropertyChanged(nameof(HeadlineText));
            RaisePropertyChanged(nameof(DetailText));
            RaisePropertyChanged(nameof(HintText));
            RaisePropertyChanged(nameof(ContinueText));
            RaisePropertyChanged(nameof(WaitingVisibility));
        }
    }
}
