using System;
using System.Collections.Generic;
using System.Globalization;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.Engines;
using MelsaRa.AutoBackup.LibEngine.Sync;
using MelsaRa.AutoBackup.LibEngine.Windows;
using MelsaRa.AutoBackup.WinApp.Properties;
using MelsaRa.Shared.Lib.UI.Converter;
using MelsaRa.Shared.Lib.UI.Support.Icons;

namespace MelsaRa.AutoBackup.WinApp.Logic;

/// <summary>
/// Decides what the tray says about a run, and how urgently it says it.
/// </summary>
internal static class RunNotifications
{
    /// <summary>
    /// What a pair is called when it has been given a name, and what it connects
    /// when it has not.
    /// </summary>
    public static string PairLabel(SyncPair? pair)
      => pair is null ? string.Empty : string.IsNullOrWhiteSpace(pair.Name) ? pair.Right ?? string.Empty : pair.Name;

    // A size or a count, in the language it is read in.
    private static string Bytes (long bytes)
      => Converter.ConvertBytes((ulong)(bytes > 0 ? bytes : 0), 2, true) ?? string.Empty;

    /// <summary>
    /// Grouped with digit separators in the reader's culture, so 12345 reads as "12,345" in
    /// English.
    /// </summary>
    private static string Count (long count)
      => count.ToString("N0", CultureInfo.CurrentCulture);

    /// <summary>
    /// Current culture so numbers and dates inside the resource text match the language the
    /// template is written in.
    /// </summary>
    private static string Format (string template, params object?[] args)
      => string.Format(CultureInfo.CurrentCulture, template, args);

    /// <summary>
    /// The run has begun. Names the pair when there is one, otherwise how many.
    /// </summary>
    public static TrayMessage? Started(IReadOnlyList<SyncPair> pairs)
    {
        // No pair means no run worth announcing; the caller gets null rather than an empty toast.
        if (pairs is null || pairs.Count == 0)
            return null;

        var text = pairs.Count == 1
            ? Format(Resources.Agent_Notify_Started, PairLabel(pairs[0]))
            : Format(Resources.Agent_Notify_Started_Multiple, pairs.Count);

        // With several pairs the click still leads to the progress of the first one.
        return new TrayMessage(text, NotifyLevel.Info, NotifyKind.RunActivity, NotifyTarget.Progress(pairs[0]));
    }

    /// <summary>
    /// The shortfall is what the destination lacks; a negative value is shown as zero by Bytes.
    /// </summary>
    public static TrayMessage DestinationFull(SyncPair? pair, long shortfall)
      => new(Format(Resources.Agent_Notify_DestinationFull, PairLabel(pair), pair?.Right ?? string.Empty, Bytes(shortfall)),
             NotifyLevel.Error, NotifyKind.Problem, NotifyTarget.Pair(pair));

    public static TrayMessage Failed(SyncPair? pair, string? message)
      => new(Format(Resources.Agent_Notify_Failed, PairLabel(pair), message ?? string.Empty),
             NotifyLevel.Error, NotifyKind.Problem, NotifyTarget.Pair(pair));

    /// <summary>
    /// Files could not be copied. The wording comes from the run's error summary,
    /// and the toast leads to the pair's report.
    /// </summary>
    public static TrayMessage FileErrors(SyncPair pair)
      => new(RunErrorSummary.NotifyText(pair, PairLabel(pair)),
             NotifyLevel.Warning, NotifyKind.Problem, NotifyTarget.ReportOf(pair));

    /// <summary>
    /// Reads pair's skipped count without a null check, so a null pair throws here despite the
    /// nullable parameter.
    /// </summary>
    public static TrayMessage FilesSkipped(SyncPair? pair, long shortfall)
      => new(Format(Resources.Agent_Notify_FilesSkipped,
                    PairLabel(pair), Count(pair.LastRunSkippedCount),
                    Bytes(shortfall > 0 ? shortfall : pair.LastRunSkippedBytes)),
             NotifyLevel.Warning, NotifyKind.Problem, NotifyTarget.Pair(pair));

    /// <summary>
    /// Part of the source could not be read, so the run carried on without it. A warning,
    /// not an error: names the pair and the first thing missing; the report holds the rest.
    /// </summary>
    public static TrayMessage SourceSkipped(SyncPair? pair, string? source)
      => new(Format(Resources.Agent_Notify_SourceSkipped, PairLabel(pair), source ?? string.Empty),
             NotifyLevel.Warning, NotifyKind.Problem, NotifyTarget.ReportOf(pair));

    /// <summary>
    /// The first source in the issue log that could not be read, limited to
    /// <paramref name="pair"/> when one is given; empty when there is none.
    /// </summary>
    public static string FirstSkippedSource(RunIssueLog? issues, SyncPair? pair)
    {
        foreach (var issue in issues?.Items ?? [])
        {
            // Only sources that could not be read count; other issue reasons are passed over.
            if (issue is null || issue.Reason != RunIssueReason.SourceUnavailable)
                continue;

            // Pair names compare ordinally, so a difference in case counts as a different pair. An
            // unnamed pair matches issues with an empty pair name.
            if (pair is not null && !string.Equals(issue.PairName, pair.Name ?? string.Empty, StringComparison.Ordinal))
                continue;

            // Prefers the full path; falls back to the relative one when the full path is missing.
            return string.IsNullOrEmpty(issue.FullPath) ? issue.RelativePath : issue.FullPath;
        }

        return string.Empty;
    }

    /// <summary>
    /// The destination is not there, or a different volume is where it was. The caller
    /// decides the kind of the toast.
    /// </summary>
    public static TrayMessage DestinationMissing(SyncPair pair, DestinationVolumeResult volume, NotifyKind kind)
    {
        string text;

        // A null volume result is treated as a plain unavailable destination.
        if (volume is not null && volume.State == DestinationVolumeState.WrongVolume)
        {
            // Names the volumes by their labels, because those are what the person will recognise.
            text = Format(Resources.Agent_Notify_WrongVolume,
                PairLabel(pair),
                volume.Candidate?.DisplayName ?? string.Empty,
                volume.Expected?.DisplayName ?? pair.Right ?? string.Empty);
        }
        else
        {
            text = Format(Resources.Agent_Notify_DestinationUnavailable, PairLabel(pair), pair.Right ?? string.Empty);
        }

        return new TrayMessage(text, NotifyLevel.Warning, kind, NotifyTarget.DestinationOf(pair));
    }

    /// <summary>
    /// What a finished run says to the outside world — nothing at all for a run that
    /// was cancelled, interrupted, or found nothing to do across several pairs.
    /// </summary>
    public static TrayMessage? Finished(RunOutcome? o)
    {
        if (o is null)
            return null;
        // Order is priority: a full destination outranks even a cancellation, then failure, file
        // errors, unreadable sources and skipped files. Only the first that applies is said.
        if (o.FullPair is not null) return DestinationFull(o.FullPair, o.FullShortfall);
        if (o.Cancelled) return null;   // you asked for it, and you are looking at it
        if (o.FailedPair is not null) return Failed(o.FailedPair, o.FailedMessage);
        // Transient errors are not worth a toast of their own.
        if (o.ErrorPair is not null && !RunErrorSummary.IsTransient(o.ErrorPair)) return FileErrors(o.ErrorPair);
        if (o.WarningPair is not null) return SourceSkipped(o.WarningPair, o.WarningSource);
        if (o.SkippedPair is not null) return FilesSkipped(o.SkippedPair, o.SkippedShortfall);

        // Checked after the problem cases, so a run with problems is still reported even when
        // nothing ran.
        if (o.Ran == 0) return null;   // the pair that was due was turned off before it ran
        if (o.Interrupted) return null;   // you switched it off: not news

        var pairs = o.Pairs ?? [];
        // No files copied: a single pair gets a "no changes" toast, several pairs get none.
        if (o.Files == 0)
            return pairs.Count == 1
                ? new TrayMessage(Format(Resources.Agent_Notify_Finished_NoChanges, PairLabel(pairs[0])), NotifyLevel.Info, NotifyKind.RunActivity, NotifyTarget.Pair(pairs[0]))
                : null;   // "nothing to do anywhere" is not news for a watcher

        // A single pair is named and its toast leads to it; several are counted by how many ran
        // and lead Home.
        return pairs.Count == 1
            ? new TrayMessage(Format(Resources.Agent_Notify_Finished,  PairLabel(pairs[0]), Count(o.Files), Bytes(o.Bytes)), NotifyLevel.Info, NotifyKind.RunActivity, NotifyTarget.Pair(pairs[0]))
            : new TrayMessage(Format(Resources.Agent_Notify_Finished_Multiple, o.Ran, Count(o.Files), Bytes(o.Bytes)),   NotifyLevel.Info, NotifyKind.RunActivity, NotifyTarget.Home);
    }
}
