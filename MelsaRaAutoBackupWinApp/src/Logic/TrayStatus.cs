using System;
using System.Linq;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.Engines;
using MelsaRa.AutoBackup.WinApp.Properties;
using MelsaRa.Shared.Lib.UI.Support.Icons;

namespace MelsaRa.AutoBackup.WinApp.Logic;

/// <summary>
/// Reduces "everything the app knows right now" to the handful of conditions
/// the person can actually act on — and then to what is said about it.
///
/// Deliberately not the pair list: one pair failing is the news, and
/// enumerating the healthy ones beside it only dilutes it.
/// </summary>
internal static class TrayStatus
{
    /// <summary>
    /// The condition the icon, badge and tooltip report — one reading of the
    /// app, shared by all three.
    /// </summary>
    internal static TrayState Current
    {
        get
        {
            // The interruption, the power pause and the idle wait all read as
            // paused; then a run, then a run about to start.
            if (InterruptedRun.Instance.IsInterrupted)
                return TrayState.Paused;

            if (PowerPause.Instance.IsPaused)
                return TrayState.Paused;

            if (IdleWait.Instance.IsWaiting)
                return TrayState.Paused;

            if (BackupStatus.Instance.IsRunning)
                return TrayState.Running;

            if (PendingRun.Instance.IsPending)
                return TrayState.Starting;

            // Only enabled pairs count towards health; disabled ones can neither raise an error
            // nor make the app look protected.
            var pairs = AppConfig.Settings?.Pairs?.Where(p => p is not null && p.Enabled).ToArray()
                     ?? [];

            // Checked after the transient states, so a run in progress shows as running even with
            // no enabled pair.
            if (pairs.Length == 0)
                return TrayState.Unprotected;

            // Worst first: a failure, or a run skipped for lack of room at the
            // destination, is an error.
            if (pairs.Any(p => p.LastRunOutcome == SyncPair.LastRunOutcomeEnum.Failed
                            || p.LastRunDestinationShortfall > 0
                               && p.LastRunOutcome == SyncPair.LastRunOutcomeEnum.CompletedWithSkipped))
                return TrayState.Error;

            // A skip without a destination shortfall lands here as a problem rather than an error.
            if (pairs.Any(p => p.LastRunOutcome == SyncPair.LastRunOutcomeEnum.CompletedWithSkipped
                            || p.LastRunOutcome == SyncPair.LastRunOutcomeEnum.Cancelled
                            || p.LastRunOutcome == SyncPair.LastRunOutcomeEnum.CompletedWithErrors))
                return TrayState.Problems;

            // Continuous first, and "scheduled" before "healthy": what is still
            // being waited for outranks what was last confirmed.
            if (pairs.Any(p => p.Schedule is { Enabled: true } && ScheduleCalculator.IsContinuous(p.Schedule)))
                return TrayState.Watching;

            // Enabled schedules outrank a completed last run: any scheduled pair reads as
            // "scheduled", never "healthy".
            if (pairs.Any(p => p.Schedule is { Enabled: true }))
                return TrayState.Scheduled;

            if (pairs.Any(p => p.LastRunOutcome == SyncPair.LastRunOutcomeEnum.Success))
                return TrayState.Healthy;

            // Enabled pairs with no schedule and no completed run still count as unprotected.
            return TrayState.Unprotected;
        }
    }

    /// <summary>
    /// The badge the tray draws at a corner of its own image for this condition.
    /// </summary>
    internal static Uri? BadgeFor(TrayState state)
        => state switch
        {
            TrayState.Running                     => StatusOverlays.Running,
            TrayState.Starting => StatusOverlays.Starting,
            TrayState.Paused                      => StatusOverlays.Paused,
            TrayState.Watching                    => StatusOverlays.Watching,
            TrayState.Scheduled                   => StatusOverlays.Scheduled,
            TrayState.Healthy                     => StatusOverlays.Success,
            TrayState.Problems                    => StatusOverlays.Warning,
            TrayState.Error                       => StatusOverlays.Error,
            _                                     => null,   // unprotected, and an unclassified state
        };

    /// <summary>The badge for the current state.</summary>
    internal static Uri? CurrentBadge => BadgeFor(Current);

    /// <summary>
    /// The tooltip for the current state: the application's name and the single
    /// condition it can say, and nothing else.
    /// </summary>
    internal static string CurrentTooltip
    {
        get
        {
            var tooltip = Resources.ApplicationName;
            var state   = TextFor(Current);

            // No second line when the state has no wording, so the tooltip is never left ending in
            // a bare newline.
            return string.IsNullOrEmpty(state) ? tooltip : tooltip + Environment.NewLine + state;
        }
    }

    /// <summary>The wording for <paramref name="state"/>.</summary>
    internal static string TextFor(TrayState state) => state switch
    {
        TrayState.Running     => BackupStatus.Instance.StatusLabel,
        TrayState.Paused      => InterruptedRun.Instance.IsInterrupted
                                     ? InterruptedRun.Instance.HeadlineText
                                     : PowerPause.Instance.IsPaused
                                         ? Resources.Issue_PausedOnBattery_Title
                                         : Resources.Issue_WaitingForIdle_Title,
        TrayState.Starting     => Resources.Tray_Tip_Starting,
        TrayState.Watching     => Resources.SyncStatus_Monitoring,
        TrayState.Scheduled    => Resources.Tray_Tip_Scheduled,
        TrayState.Healthy      => Resources.Tray_Tip_UpToDate,
        TrayState.Problems     => Resources.Tray_Tip_Problems,
        TrayState.Error        => Resources.Tray_Tip_Failed,
        TrayState.Unprotected  => Resources.Tray_Tip_Unprotected,
        _                      => "",
    };
}
