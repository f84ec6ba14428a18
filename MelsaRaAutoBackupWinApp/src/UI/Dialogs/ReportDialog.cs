/*
 * Shows one or more saved or live run reports in a window: a header, notice panels, a summary
 * table when there is a single report, and issue sections grouped by reason as view models the
 * XAML binds to. TryShow loads reports from paths and opens a modal dialog only when at least one
 * loads. ShowLive opens a modeless window that the caller keeps and refreshes through Update. Fill
 * rebuilds the whole view and records the reports in _reports. The quiet-list button handler uses
 * _reports to rebuild after it changes a pair's quiet list and saves the settings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.Sync;
using MelsaRa.Shared.Lib.UI.Converter;

namespace MelsaRa.AutoBackup.WinApp.UI.Dialogs
{
  using Controls = MelsaRa.Shared.Lib.UI.Controls;
  public partial class ReportDialog : Window
  {
    /// <summary>
    /// Holds the reports last passed to Fill, which QuietAction_Click renders again. The
    /// constructor calls Fill, so this empty list is replaced before any click can happen.
    /// </summary>
    private IReadOnlyList<RunReport> _reports = new List<RunReport>();

    /// <summary>
    /// Private so that callers go through TryShow or ShowLive, which pass only non-empty lists;
    /// Fill reads reports[0] without checking.
    /// </summary>
    private ReportDialog(IReadOnlyList<RunReport> reports)
    {
      InitializeComponent();
      Fill(reports);
    }

    /// <summary>
    /// Returns false without creating a window when no path yields a report, for example when every
    /// path is blank or fails to load. Otherwise it blocks in ShowDialog until the user closes the
    /// window, then returns true.
    /// </summary>
    public static bool TryShow(Window owner, IEnumerable<string> reportPaths)
    {
      List<RunReport> reports = Load(reportPaths);
      if (reports.Count == 0)
      {
        return false;
      }

      ReportDialog dlg = new(reports);
      if (owner is not null)
      {
        dlg.Owner = owner;
      }

      dlg.ShowDialog();

      return true;
    }

    /// <summary>
    /// A null or empty path is filtered out in Load, so this overload then returns false.
    /// </summary>
    public static bool TryShow(Window owner, string reportPath) => TryShow(owner, new[] { reportPath });

    /// <summary>
    /// Returns the shown window so the caller can push new snapshots through Update, or null when
    /// there is nothing to show.
    /// </summary>
    public static ReportDialog? ShowLive(Window owner, IReadOnlyList<RunReport> reports)
    {
      if (reports is null || reports.Count == 0)
      {
        return null;
      }

      ReportDialog dlg = new(reports);
      if (owner is not null)
      {
        dlg.Owner = owner;
      }

      dlg.Show();
      return dlg;
    }
                
    /// <summary>
    /// Ignores null or empty lists, so a live window keeps its last content and Fill never indexes
    /// an empty list. The offset is saved before the rebuild, and UpdateLayout lays out the new
    /// content before the offset is restored.
    /// </summary>
    public void Update(IReadOnlyList<RunReport> reports)
    {
      if (reports is null || reports.Count == 0)
      {
        return;
      }

      double scrollOffset = Body.VerticalOffset;
      Fill(reports);
      Body.UpdateLayout();
      Body.ScrollToVerticalOffset(scrollOffset);
    }

    /// <summary>
    /// Treats null input as empty, skips blank paths and drops any path for which
    /// RunReportStore.Load returns null. The result keeps input order and may be shorter than the
    /// input.
    /// </summary>
    public static List<RunReport> Load(IEnumerable<string> reportPaths) => (reportPaths ?? Enumerable.Empty<string>()).Where(p => !string.IsNullOrEmpty(p)).Select(p => RunReportStore.Load(p)).Where(r => r is not null).Cast<RunReport>().ToList();

    /// <summary>
    /// Every optional panel is collapsed first, so a rebuild never leaves notices from earlier
    /// reports visible; then only the panels the new reports need are shown. The header comes from
    /// the first report alone, and the summary table is filled only when exactly one report is
    /// shown.
    /// </summary>
    private void Fill(IReadOnlyList<RunReport> reports)
    {
      this._reports = reports;
      RunReport first = reports[0];

      // Falls back to the destination when the pair name is empty.
      HeaderTitle.Text = first.PairName.Length > 0 ? first.PairName : first.Destination;
      // Empty parts are dropped before joining, so a live report shows no trailing separator, and
      // an outcome that maps to an empty string is left out.
      this.HeaderSubline.Text = string.Join(" · ", new[] { KindText(first.Kind), first.IsLive ? Properties.Resources.Report_Live_Running : first.Finished.ToString("g", System.Globalization.CultureInfo.CurrentCulture), first.IsLive ? "" : OutcomeText(first.Outcome) }.Where(s => s.Length > 0));

      LivePanel.Visibility = Visibility.Collapsed;
      LockedAppsPanel.Visibility = Visibility.Collapsed;
      RecycleFallbackPanel.Visibility = Visibility.Collapsed;
      SpaceReclaimPanel.Visibility = Visibility.Collapsed;
      SummaryRows.ItemsSource = null;
      TotalLine.Visibility = Visibility.Collapsed;
      NoIssuesText.Visibility = Visibility.Collapsed;
      TruncatedNote.Visibility = Visibility.Collapsed;

      if (first.IsLive)
      {
        LivePanel.Status = Controls.InfoPanelStatus.Info;
        LivePanel.Text = Properties.Resources.Report_Live_Note;
        LivePanel.Visibility = Visibility.Visible;
      }

      if (reports.Count == 1)
      {
        FillSummary(first);
      }

      // Locking applications are merged across all reports without regard to case, so "App" and
      // "APP" are listed once.
      List<string> lockers = reports.SelectMany(r => r.LockingApplications).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
      if (lockers.Count > 0)
      {
        LockedAppsPanel.Status = Controls.InfoPanelStatus.Info;
        LockedAppsPanel.Text = string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.Report_LockedApps_Advice, string.Join(", ", lockers));
        LockedAppsPanel.Visibility = Visibility.Visible;
      }

      // The count shown is summed over every run with fallbacks, while the error text and example
      // come from the first such run in list order.
      List<RunReport> fallbackRuns = reports.Where(r => r.RecycleFallbackCount > 0).ToList();
      if (fallbackRuns.Count > 0)
      {
        RunReport last = fallbackRuns[0];
        RecycleFallbackPanel.Status = Controls.InfoPanelStatus.Warn;
        RecycleFallbackPanel.Text = string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.Report_RecycleFallback_Note, MelsaRa.Shared.Lib.UI.Converter.Converter.PrettyNumberConverter(fallbackRuns.Sum(r => r.RecycleFallbackCount)), last.RecycleFallbackError, last.RecycleFallbackExample, 30);
        RecycleFallbackPanel.Visibility = Visibility.Visible;
      }

      // Produces one notice per report that carries a space-reclaim record, separated by blank
      // lines. Pair names are added only when several reports share the panel.
      List<string> reclaimNotices = reports.Where(r => r.SpaceReclaim is not null).Select(r => SpaceReclaimText(r.SpaceReclaim!, reports.Count > 1)).ToList();
      if (reclaimNotices.Count > 0)
      {
        SpaceReclaimPanel.Status = Controls.InfoPanelStatus.Warn;
        SpaceReclaimPanel.Text = string.Join(Environment.NewLine + Environment.NewLine, reclaimNotices);
        SpaceReclaimPanel.Visibility = Visibility.Visible;
      }

      // All regular sections of every report are added before any quiet section, so quiet entries
      // gather at the bottom instead of mixing in after each report.
      List<SectionVM> sections = new();
      foreach (RunReport report in reports)
      {
        AddSections(sections, report, reports.Count > 1);
      }

      foreach (RunReport report in reports)
      {
        AddQuietSection(sections, report, reports.Count > 1);
      }

      this.SectionsList.ItemsSource = sections;

      // Both checks are needed: sections come from entries, while IssueCount is a separate field.
      // A report with no entries but a nonzero count therefore does not show the no-issues text.
      if (sections.Count == 0 && !first.IsLive && reports.All(r => r.IssueCount == 0))
      {
        NoIssuesText.Visibility = Visibility.Visible;
      }

      // Any truncated report triggers the note; the number shown is the total of the entries kept
      // across all reports.
      if (reports.Any(r => r.IsTruncated))
      {
        TruncatedNote.Text = string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.Report_Truncated_Note, MelsaRa.Shared.Lib.UI.Converter.Converter.PrettyNumberConverter(reports.Sum(r => r.Entries.Count)));
        TruncatedNote.Visibility = Visibility.Visible;
      }
    }

    /// <summary>
    /// The local Add skips rows whose value is empty. Result and finish time are left out for live
    /// reports. A total line follows only for finished runs with a completed outcome and planned
    /// items.
    /// </summary>
    private void FillSummary(RunReport report)
    {
      List<SummaryRow> rows = new();

      if (!report.IsLive)
      {
        Add(Properties.Resources.Report_Row_Result, OutcomeText(report.Outcome));
      }
      Add(Properties.Resources.Backup_Summary_Stat_Method, KindText(report.Kind));
      Add(Properties.Resources.ProgressPage_Detail_Source, SourceText(report));
      Add(Properties.Resources.ProgressPage_Detail_Destination, report.Destination);
      // DateTime.MinValue stands for an unknown start and becomes an empty value, so that row is
      // skipped.
      Add(Properties.Resources.ProgressPage_Detail_StartedAt, report.Started == DateTime.MinValue ? "" : report.Started.ToString("g", System.Globalization.CultureInfo.CurrentCulture));

      if (!report.IsLive)
      {
        Add(Properties.Resources.ProgressPage_Metric_FinishedAt, report.Finished.ToString("g", System.Globalization.CultureInfo.CurrentCulture));
      }

      SummaryRows.ItemsSource = rows;

      // Failed, Cancelled and unmapped outcomes get no total line.
      bool hasOutcome = !report.IsLive && (report.Outcome == SyncPair.LastRunOutcomeEnum.Success || report.Outcome == SyncPair.LastRunOutcomeEnum.CompletedWithErrors || report.Outcome == SyncPair.LastRunOutcomeEnum.CompletedWithSkipped || report.Outcome == SyncPair.LastRunOutcomeEnum.CompletedWithWarnings);
      if (!hasOutcome || report.PlannedCount <= 0L)
      {
        return;
      }

      // Items that went fine are the planned items minus the issues, floored at zero. For example,
      // 120 planned and 5 issues show 115 of 120. The floor also keeps the later ulong cast of
      // okBytes from wrapping.
      long ok = Math.Max(0L, report.PlannedCount - report.IssueCount);
      long okBytes = Math.Max(0L, report.PlannedBytes - report.IssueBytes);
      // Unknown kinds use the backup template, matching KindText.
      string totalTemplate = report.Kind switch
      {
        RunReportKind.Sync => Properties.Resources.ProgressDialog_Sync_Total_Template,
        RunReportKind.Restore => Properties.Resources.ProgressDialog_Restore_Total_Template,
        _ => Properties.Resources.ProgressDialog_Backup_Total_Template,
      };
      TotalLine.Text = string.Format(System.Globalization.CultureInfo.CurrentCulture, totalTemplate, Converter.PrettyNumberConverter(ok), Converter.ConvertBytes((ulong)okBytes, 2, true), Converter.PrettyNumberConverter(report.PlannedCount), Converter.ConvertBytes((ulong)report.PlannedBytes, 2, true));
      TotalLine.Visibility = Visibility.Visible;

      void Add(string label, string value)
      {
        if (value.Length > 0)
        {
          rows.Add(new SummaryRow(label, value));
        }
      }
    }

    /// <summary>
    /// The entries that are not on the quiet list, one section per kind of issue: files in use,
    /// files that were gone, sources that were skipped, and all other errors.
    /// </summary>
    private static void AddSections(List<SectionVM> sections, RunReport report, bool withPairName)
    {
      // The pair is looked up once per report. Entries that are not quiet are split by reason into
      // sections in this order: errors, locked, vanished, skipped.
      SyncPair? pair = PairOf(report);
      List<RunReportEntry> open = report.Entries.Where(e => !IsQuiet(e, pair)).ToList();
      // An unavailable side or source and a volume mismatch count as skipped. The errors test
      // excludes these reasons and Locked and Vanished, so each open entry lands in exactly one
      // section.
      bool IsSkipped(RunIssueReason r) => r is RunIssueReason.SideUnavailable or RunIssueReason.SourceUnavailable or RunIssueReason.SourceVolumeMismatch;
      AddSection(Properties.Resources.Report_Section_Errors, e => e.Reason != RunIssueReason.Locked && e.Reason != RunIssueReason.Vanished && !IsSkipped(e.Reason));
      AddSection(Properties.Resources.Report_Section_Locked, e => e.Reason == RunIssueReason.Locked);
      AddSection(Properties.Resources.Report_Section_Vanished, e => e.Reason == RunIssueReason.Vanished);
      AddSection(Properties.Resources.Report_Section_Skipped, e => IsSkipped(e.Reason));

      // Empty groups add no section. These entries are marked not quiet, which decides their
      // button label.
      void AddSection(string title, Func<RunReportEntry, bool> belongs)
      {
        List<EntryVM> entries = open.Where(belongs).Select(e => new EntryVM(e, pair, false, report.IsLive)).ToList();
        if (entries.Count > 0)
        {
          sections.Add(new SectionVM(Caption(title, entries.Count, report, withPairName), entries));
        }
      }
    }

    /// <summary>
    /// Adds at most one section per report, holding the entries that are quiet for its pair; they
    /// are marked quiet so the button offers removal.
    /// </summary>
    private static void AddQuietSection(List<SectionVM> sections, RunReport report, bool withPairName)
    {
      SyncPair? pair = PairOf(report);
      List<EntryVM> entries = report.Entries.Where(e => IsQuiet(e, pair)).Select(e => new EntryVM(e, pair, true, report.IsLive)).ToList();
      if (entries.Count == 0)
      {
        return;
      }

      sections.Add(new SectionVM(Caption(Properties.Resources.Report_Section_Quiet, entries.Count, report, withPairName), entries));
    }

    /// <summary>
    /// The title is a format string whose placeholder gets the formatted count. When several
    /// reports are shown and the pair has a name, that name and a dash are put in front, e.g. "Docs
    /// — " followed by the title.
    /// </summary>
    private static string Caption(string title, int count, RunReport report, bool withPairName) => (withPairName && report.PairName.Length > 0) ? $"{report.PairName} — {string.Format(System.Globalization.CultureInfo.CurrentCulture, title, MelsaRa.Shared.Lib.UI.Converter.Converter.PrettyNumberConverter(count))}" : string.Format(System.Globalization.CultureInfo.CurrentCulture, title, MelsaRa.Shared.Lib.UI.Converter.Converter.PrettyNumberConverter(count));

    /// <summary>
    /// Uses the pair's current quiet list when a pair is found, so toggles show at once on rebuild;
    /// without a pair, the flag stored in the entry decides.
    /// </summary>
    private static bool IsQuiet(RunReportEntry entry, SyncPair? pair) => pair is null ? entry.Quiet : pair.IsQuiet(entry.FullPath);

    /// <summary>
    /// Restore reports and reports with an empty pair id never resolve to a pair, so their entries
    /// cannot be toggled. Any exception while reading the settings is caught and treated as no
    /// pair.
    /// </summary>
    private static SyncPair? PairOf(RunReport report)
    {
      if (report is null || report.Kind == RunReportKind.Restore || report.PairId == Guid.Empty)
      {
        return null;
      }

      try
      {
        return MelsaRa.AutoBackup.LibEngine.Configuration.AppConfig.Settings?.Pairs?.FirstOrDefault(p => p is not null && p.ID == report.PairId);
      }
      catch
      {
        return null;
      }
    }

    /// <summary>
    /// Ignores senders without an entry, entries without a pair and entries that may not be
    /// toggled. When the add or remove call reports no change, nothing is saved or redrawn.
    /// Otherwise the settings are saved and the same reports are rebuilt, so the entry moves
    /// between its reason section and the quiet section while Update keeps the scroll position.
    /// </summary>
    private void QuietAction_Click(object sender, RoutedEventArgs e)
    {
      if ((sender as FrameworkElement)?.DataContext is not EntryVM entry || entry.Pair is null || !entry.CanToggleQuiet)
      {
        return;
      }

      bool changed = entry.IsQuiet ? entry.Pair.RemoveQuiet(entry.FullPath) : entry.Pair.AddQuiet(entry.FullPath);
      if (!changed)
      {
        return;
      }

      MelsaRa.AutoBackup.LibEngine.Configuration.AppConfig.Save(true);

      Update(_reports);
    }

    /// <summary>
    /// One source shows its path, several show a count, and none gives an empty value, so the
    /// summary row is skipped.
    /// </summary>
    private static string SourceText(RunReport report)
    {
      if (report.Sources.Count == 1)
      {
        return report.Sources[0];
      }
      else if (report.Sources.Count > 1)
      {
        return string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.Pair_SourceCount, report.Sources.Count);
      }

      return "";
    }

    private static string KindText(RunReportKind kind) => kind switch
    {
      RunReportKind.Sync => Properties.Resources.Report_Kind_Sync,
      RunReportKind.Restore => Properties.Resources.Report_Kind_Restore,
      _ => Properties.Resources.Report_Kind_Backup,
    };

    /// <summary>
    /// Negative byte values are floored at zero before the ulong cast so they cannot wrap to a huge
    /// size. A skipped reclaim reports the deficit and the available space; otherwise it reports
    /// the deleted count and the freed bytes.
    /// </summary>
    private static string SpaceReclaimText(SpaceReclaimNotice notice, bool withPairName)
    {
      string detail = notice.Skipped ? string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.Report_SpaceReclaim_Skipped, MelsaRa.Shared.Lib.UI.Converter.Converter.ConvertBytes((ulong)Math.Max(0L, notice.DeficitBytes), 2, false), MelsaRa.Shared.Lib.UI.Converter.Converter.ConvertBytes((ulong)Math.Max(0L, notice.AvailableBytes), 2, false)) : string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.Report_SpaceReclaim_Deleted, MelsaRa.Shared.Lib.UI.Converter.Converter.PrettyNumberConverter(notice.Deleted), MelsaRa.Shared.Lib.UI.Converter.Converter.ConvertBytes((ulong)Math.Max(0L, notice.FreedBytes), 2, false), 7);

      return withPairName && notice.PairName.Length > 0 ? string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.Band_PairAndDetail, notice.PairName, detail) : detail;
    }

    /// <summary>
    /// Unmapped outcomes give an empty string, which drops them from the header and the summary.
    /// </summary>
    private static string OutcomeText(SyncPair.LastRunOutcomeEnum outcome) => outcome switch
    {
      SyncPair.LastRunOutcomeEnum.Success => Properties.Resources.Report_Outcome_Success,
      SyncPair.LastRunOutcomeEnum.CompletedWithErrors => Properties.Resources.Report_Outcome_WithErrors,
      SyncPair.LastRunOutcomeEnum.CompletedWithSkipped => Properties.Resources.Report_Outcome_WithSkipped,
      SyncPair.LastRunOutcomeEnum.CompletedWithWarnings => Properties.Resources.Report_Outcome_WithWarnings,
      SyncPair.LastRunOutcomeEnum.Failed => Properties.Resources.Report_Outcome_Failed,
      SyncPair.LastRunOutcomeEnum.Cancelled => Properties.Resources.Report_Outcome_Cancelled,
      _ => "",
    };

    private void Close_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private sealed class SummaryRow
    {
      public SummaryRow(string label, string value)
      {
        this.Label = label;
        this.Value = value;
      }

      public string Label {
        get;
      }

      public string Value {
        get;
      }
    }

    private sealed class SectionVM
    {
      public SectionVM(string title, List<EntryVM> entries)
      {
        this.Title = title;
        this.Entries = entries;
      }

      public string Title {
        get;
      }

      public List<EntryVM> Entries {
        get;
      }
    }

    private sealed class EntryVM
    {
      public EntryVM(RunReportEntry entry, SyncPair? pair, bool quiet, bool live)
      {
        // The full path is shown when known, else the relative path; the file name is taken from
        // the relative path first.
        string shown = entry.FullPath.Length > 0 ? entry.FullPath : entry.RelativePath;
        this.FileName = FileNameOf(entry.RelativePath.Length > 0 ? entry.RelativePath : shown);
        this.PathText = shown;
        this.FullPath = entry.FullPath;
        // A size of zero or less shows no size text.
        this.SizeText = (entry.Bytes > 0L ? MelsaRa.Shared.Lib.UI.Converter.Converter.ConvertBytes((ulong)entry.Bytes, 2, true) : null) ?? "";
        // A locking process name takes precedence over the message.
        this.DetailText = entry.LockedBy.Length > 0 ? string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.Report_LockedBy_Template, entry.LockedBy) : entry.Message ?? "";
        this.Pair = pair;
        this.IsQuiet = quiet;
        // Toggling needs a resolved pair, a finished report and a full path. Quiet entries can
        // always be removed from the list, but others can be added only for the reasons in
        // QuietableReasons.
        this.CanToggleQuiet = pair is not null && !live && this.FullPath.Length > 0 && (quiet || QuietableReasons.Contains(entry.Reason));
      }

      public string FileName {
        get;
      }

      public string PathText {
        get;
      }

      public string FullPath {
        get;
      }

      public string SizeText {
        get;
      }

      public string DetailText {
        get;
      }

      public bool HasDetail => DetailText.Length > 0;

      public SyncPair? Pair {
        get;
      }

      public bool IsQuiet {
        get;
      }

      public bool CanToggleQuiet {
        get;
      }

      public string QuietActionText => IsQuiet ? Properties.Resources.Report_QuietList_Remove : Properties.Resources.Report_QuietList_Add;

      /// <summary>
      /// Only the add action has a tooltip.
      /// </summary>
      public string QuietActionTooltip => IsQuiet ? "" : Properties.Resources.Report_QuietList_Tooltip;

      /// <summary>
      /// Returns the whole path when it has no file-name part, such as a path ending in a
      /// separator, or when GetFileName throws.
      /// </summary>
      private static string FileNameOf(string path)
      {
        try
        {
          string name = System.IO.Path.GetFileName(path);
          return name is not null && name.Length > 0 ? name : path;
        }
        catch
        {
          return path;
        }
      }

      private static readonly RunIssueReason[] QuietableReasons = new[] { RunIssueReason.SourceVolumeMismatch, RunIssueReason.Failed, RunIssueReason.Locked };
    }
  }
}
