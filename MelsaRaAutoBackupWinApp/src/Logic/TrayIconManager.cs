using System;
using System.Collections.Generic;
using System.Windows;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;

namespace MelsaRa.AutoBackup.WinApp.Logic
{
    /// <summary>What a message is about.</summary>
    public enum NotifyKind
    {
        /// <summary>Not classified; never vetoed.</summary>
        None,
        /// <summary>A net pause ended in success without errors or warnings.</summary>
        Clean,
        /// <summary>Outcome/error/warning, a hard error of hook or restore, or queue truncation.</summary>
        Result,
        /// <summary>How a queued pair left the queue - deferred or lapsed.</summary>
        Queue,
        /// <summary>Retry due/exhausted, missed runs counted.</summary>
        Retry,
        /// <summary>A run was started.</summary>
        Started,
        /// <summary>Pre-checks under continue-and-warn: destination unavailable or pending file changes.</summary>
        Issue,
        /// <summary>Twin divergence detected (twins page).</summary>
        TwinDiverged,
        /// <summary>A run was stopped.</summary>
        Stopped,
        /// <summary>The autorun restarts itself shortly.</summary>
        WillRestart,
        /// <summary>A run lifts the autorun for the whole session (full run).</summary>
        FullRun,
        /// <summary>A run wants to start but the autorun is lifted until exit.</summary>
        Blocked,
        /// <summary>Messages like "Autorun is pausing" and "Autorun resumes".</summary>
        Autorun,
        Response,
        RunActivity,
        Problem,
        Deferred,
        Decision,
    }

    /// <summary>A balloon from the tray.</summary>
    public sealed class TrayMessage
    {
        /// <summary>
        /// Never null; a null text becomes empty.
        /// </summary>
        public string Text { get; }
        public NotifyLevel Level { get; }
        public NotifyKind Kind { get; }
        public NotifyTarget Target { get; }

        public TrayMessage(string text, NotifyLevel level, NotifyKind kind, NotifyTarget target)
        {
            Text = text ?? string.Empty;
            Level = level;
            Kind = kind;
            // A missing target falls back to Home, so a click always has somewhere to go.
            Target = target ?? NotifyTarget.Home;
        }
    }

    /// <summary>Where a click on the message continues.</summary>
    public enum NotifyTargetKind
    {
        /// <summary>Shows the status area.</summary>
        Home,
        /// <summary>Opens the subject's detail page in Pairs.</summary>
        PairDetail,
        /// <summary>Opens the subject's last run report.</summary>
        Report,
        /// <summary>Opens the settings (for the footnote of recovered contexts).</summary>
        NotificationSettings,
        /// <summary>No running destination - navigation to Pairs happens when a run starts.</summary>
        Progress
    }

    /// <summary>
    /// Instances come only from the factory members; PairId is Guid.Empty for the pair-less targets
    /// Home, NotificationSettings and a Progress without a pair.
    /// </summary>
    public sealed class NotifyTarget
    {
        public NotifyTargetKind Kind { get; }
        public Guid PairId { get; }

        private NotifyTarget(NotifyTargetKind kind, Guid pairId) { Kind = kind; PairId = pairId; }

        public static NotifyTarget Home { get; } = new(NotifyTargetKind.Home, Guid.Empty);
        public static NotifyTarget NotificationSettings { get; } = new(NotifyTargetKind.NotificationSettings, Guid.Empty);

        /// <summary>The Progress page when a pair is known; otherwise the pair-less form.</summary>
        public static NotifyTarget Progress(SyncPair? pair = null) =>
            new(NotifyTargetKind.Progress, pair?.ID ?? Guid.Empty);

        /// <summary>
        /// A null pair degrades to Home instead of a pair detail page with an empty ID.
        /// </summary>
        public static NotifyTarget Pair(SyncPair pair) =>
            pair is not null ? new NotifyTarget(NotifyTargetKind.PairDetail, pair.ID) : Home;

        public static NotifyTarget ReportOf(SyncPair pair) =>
            pair is not null ? new NotifyTarget(NotifyTargetKind.Report, pair.ID) : Home;

        /// <summary>A destination that is not there is mended on the pair's detail page.</summary>
        public static NotifyTarget DestinationOf(SyncPair pair) => Pair(pair);
    }
}
