/*
 * Runs sync-pair jobs through SyncEngine end to end on temporary left and right folders, then
 * checks the files on both sides, the pair's LastRunOutcome, stored run reports, pending work and
 * exit codes. Each test class instance gets its own GUID-named folder, created in the constructor
 * and removed in Dispose. Tests build a pair with Pair and either run it through Run or drive an
 * engine directly with SetParameter before RunSync. A second run on the same pair compares against
 * what the first run recorded, so the step order inside each test matters.
 */
using System.Text.RegularExpressions;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.Sync;
using Mode = MelsaRa.AutoBackup.LibEngine.BusinessLogic.SyncPair.SyncModeEnum;
using Outcome = MelsaRa.AutoBackup.LibEngine.BusinessLogic.SyncPair.LastRunOutcomeEnum;
using static MelsaRa.AutoBackup.Tests.TestFiles;

namespace MelsaRa.AutoBackup.Tests;

/// <summary>Sync-pair jobs run through SyncEngine the way the app runs them, on temp folders.</summary>
public sealed class SyncJobTests : IDisposable
{
    /// <summary>
    /// Held for the instance's lifetime and disposed last in Dispose, after the temp folders are
    /// gone.
    /// </summary>
    private readonly AppConfigRedirect _cfg = AppConfigRedirect.Apply();
    /// <summary>
    /// The "N" format gives 32 hex digits without hyphens, so concurrent instances never share a
    /// folder.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "syncjobs-" + Guid.NewGuid().ToString("N"));
    private readonly string _left;
    private readonly string _right;

    public SyncJobTests()
    {
        _left = Path.Combine(_dir, "left");
        _right = Path.Combine(_dir, "right");
        Directory.CreateDirectory(_left);
        Directory.CreateDirectory(_right);
    }

    public void Dispose()
    {
        // Cleanup is best effort: a locked or protected file swallows its IOException or
        // UnauthorizedAccessException, so teardown does not fail the test and _cfg is still
        // disposed.
        try { Directory.Delete(_dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        _cfg.Dispose();
    }

    /// <summary>
    /// The first argument is "pair-" plus the mode name, e.g. "pair-Backup"; deletion disposal and
    /// the recovery copy are fixed here rather than left to the pair's defaults.
    /// </summary>
    private SyncPair Pair(Mode mode) => new("pair-" + mode, _left, _right, mode)
    {
        DeletionDisposal = SyncPair.DeletionDisposalEnum.PermanentDelete,
        RecoveryAppCopy = SyncPair.RecoveryAppCopyEnum.None,
    };

    /// <summary>
    /// The setup hook runs before SetParameter on a fresh engine, e.g. to set RetryPendingOnly. The
    /// returned bool is RunSync's result, which the retry test expects to be true even when a file
    /// copy failed, so it does not mean every file succeeded.
    /// </summary>
    private static bool Run(SyncPair pair, Action<SyncEngine>? setup = null)
    {
        var engine = new SyncEngine();
        setup?.Invoke(engine);
        engine.SetParameter(pair);
        return engine.RunSync();
    }

    // Run 1 records the baseline; then the left deletes one file and edits another, and each side gains a new one.
    // A backup keeps the replaced version under a time-stamped name ("_[v]" here).
    [Theory]
    [InlineData(Mode.Backup, "gone,keep,keep_[v],new-left,new-right", "keep,new-left")]
    [InlineData(Mode.Contribute, "gone,keep,new-left,new-right", "keep,new-left")]
    [InlineData(Mode.Echo, "keep,new-left", "keep,new-left")]
    [InlineData(Mode.Synchronize, "keep,new-left,new-right", "keep,new-left,new-right")]
    [InlineData(Mode.Merge, "gone,keep,new-left,new-right", "gone,keep,new-left,new-right")]
    public void Each_sync_mode_lands_its_changes_on_the_right_sides(Mode mode, string expectRight, string expectLeft)
    {
        // Both files are stamped ten minutes ago by Write, and the baseline run must copy both to
        // the right in every mode.
        Write(_left, "keep.dat", "keep");
        Write(_left, "gone.dat", "gone");
        var pair = Pair(mode);
        Assert.True(Run(pair));
        Assert.Equal(new[] { "gone.dat", "keep.dat" }, DataFiles(_right));

        File.Delete(Path.Combine(_left, "gone.dat"));
        // Stamped a minute ahead, so the edit's last-write time is clearly newer than the
        // ten-minutes-ago baseline copy.
        Write(_left, "keep.dat", "keep, edited", DateTime.UtcNow.AddMinutes(1));
        Write(_left, "new-left.dat", "L");
        Write(_right, "new-right.dat", "R");
        // Taken one second early and passed to ForRun along with the pair to derive the exit code.
        DateTime started = DateTime.Now.AddSeconds(-1);
        Assert.True(Run(pair));

        // Time-stamped names are normalised before comparing, e.g. "keep_[12345678_123456].dat"
        // becomes "keep_[v].dat". Ordinal order puts "keep.dat" before it because '.' sorts before
        // '_', and the shared prefix keeps that order after the replace.
        Assert.Equal(Names(expectRight), DataFiles(_right).Select(f => Regex.Replace(f, @"_\[\d{8}_\d{6}\]", "_[v]")));
        Assert.Equal(Names(expectLeft), DataFiles(_left));
        Assert.Equal("keep, edited", Read(_right, "keep.dat"));
        Assert.Equal(Outcome.Success, pair.LastRunOutcome);
        Assert.Equal(CommandLineExitCode.Success, CommandLineExitCode.ForRun(true, new[] { pair }, started));
        // Resolve must find the report file, hence the null-forgiving operator; only Backup mode
        // writes a Backup-kind report.
        var report = RunReportStore.Load(RunReportStore.Resolve(pair.ID, pair.LastReportFile)!);
        Assert.Equal(mode == Mode.Backup ? RunReportKind.Backup : RunReportKind.Sync, report.Kind);
        Assert.Equal(Outcome.Success, report.Outcome);
        Assert.Equal(0, report.IssueCount);
    }

    /// <summary>
    /// E.g. "keep,new-left" becomes ["keep.dat", "new-left.dat"].
    /// </summary>
    private static string[] Names(string list) => list.Split(',').Select(n => n + ".dat").ToArray();

    /// <summary>
    /// Case-sensitive ".dat" filter, so any other files on a side are left out of the comparisons.
    /// </summary>
    private static string[] DataFiles(string side) => Files(side).Where(f => f.EndsWith(".dat", StringComparison.Ordinal)).ToArray();

    [Fact]
    public void Preview_changes_nothing_and_its_prepared_plan_is_applied()
    {
        Write(_left, "a.dat", "alpha");
        Write(_left, Path.Combine("sub", "b.dat"), "beta");
        var pair = Pair(Mode.Echo);
        // The same engine is reused below with IsPreview off, so the plan it prepared is the one
        // that gets applied.
        var engine = new SyncEngine { IsPreview = true };
        engine.SetParameter(pair);

        Assert.True(engine.RunSync());
        // Two copies, a.dat and sub/b.dat; the right stays empty and the outcome stays Unknown, so
        // a preview records no run.
        Assert.Equal(2, engine.PreviewPlan!.CountCopy);
        Assert.Empty(Directory.GetFileSystemEntries(_right));
        Assert.Equal(Outcome.Unknown, pair.LastRunOutcome);

        engine.IsPreview = false;
        Assert.True(engine.RunSync());
        // Files returns relative paths with forward slashes, hence "sub/b.dat" on any platform.
        Assert.Equal(new[] { "a.dat", "sub/b.dat" }, DataFiles(_right));
        Assert.Equal(Outcome.Success, pair.LastRunOutcome);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void A_renamed_file_is_moved_when_renames_are_detected(bool detect)
    {
        Write(_left, "old.dat", "content");
        var pair = Pair(Mode.Echo);
        pair.DetectRenames = detect;
        Assert.True(Run(pair));
        // The rename happens after the baseline run, so the engine sees old.dat gone and new.dat
        // appear with the same content.
        File.Move(Path.Combine(_left, "old.dat"), Path.Combine(_left, "new.dat"));

        var engine = new SyncEngine { IsPreview = true };
        engine.SetParameter(pair);
        Assert.True(engine.RunSync());
        var plan = engine.PreviewPlan!;
        if (detect)
        {
            var move = Assert.Single(plan.Actions);
            Assert.Equal(SyncOp.Move, move.Op);
            Assert.Equal("old.dat", move.FromRelativePath);
            Assert.Equal("new.dat", move.RelativePath);
        }
        else
        {
            // Without detection the rename plans as one copy of new.dat plus one delete of
            // old.dat, with no move.
            Assert.Equal((1, 1, 0), (plan.CountCopy, plan.CountDelete, plan.CountMove));
        }
        engine.IsPreview = false;
        Assert.True(engine.RunSync());
        Assert.Equal(new[] { "new.dat" }, DataFiles(_right));
        Assert.Equal("content", Read(_right, "new.dat"));
    }

    // Both sides change the same file after the baseline; the right-hand edit is the newer one, but for NewestWins the left one.
    [Theory]
    [InlineData(SyncPair.ConflictPolicyEnum.NewestWins, "left", "left")]
    [InlineData(SyncPair.ConflictPolicyEnum.LeftWins, "left", "left")]
    [InlineData(SyncPair.ConflictPolicyEnum.RightWins, "right", "right")]
    [InlineData(SyncPair.ConflictPolicyEnum.KeepBoth, "left", "left")]
    [InlineData(SyncPair.ConflictPolicyEnum.Skip, "left", "right")]
    public void A_two_way_conflict_follows_the_pair_policy(SyncPair.ConflictPolicyEnum policy, string onLeft, string onRight)
    {
        // Base is 3 h old. For NewestWins the left edit is 1 h old and the right 2 h; for every
        // other policy it is the reverse, so e.g. RightWins also picks the newer side.
        var now = DateTime.UtcNow;
        Write(_left, "doc.dat", "base", now.AddHours(-3));
        var pair = Pair(Mode.Synchronize);
        pair.ConflictPolicy = policy;
        Assert.True(Run(pair));

        bool leftNewer = policy == SyncPair.ConflictPolicyEnum.NewestWins;
        Write(_left, "doc.dat", "left", now.AddHours(leftNewer ? -1 : -2));
        Write(_right, "doc.dat", "right-edit", now.AddHours(leftNewer ? -2 : -1));
        Assert.True(Run(pair));

        Assert.Equal(Outcome.Success, pair.LastRunOutcome);
        // Maps "right-edit" to "right" so the expected columns can read "left" and "right".
        string Content(string side) => Read(side, "doc.dat") == "right-edit" ? "right" : Read(side, "doc.dat")!;
        Assert.Equal(onLeft, Content(_left));
        Assert.Equal(onRight, Content(_right));
        // Any extra files besides doc.dat must match on both sides; only KeepBoth expects one, and
        // it holds the right-hand edit.
        var copies = DataFiles(_left).Where(f => f != "doc.dat").ToArray();
        Assert.Equal(copies, DataFiles(_right).Where(f => f != "doc.dat").ToArray());
        if (policy == SyncPair.ConflictPolicyEnum.KeepBoth)
            Assert.Equal("right-edit", Read(_left, Assert.Single(copies)));
        else
            Assert.Empty(copies);
    }

    [Fact]
    public void Retry_pending_only_redoes_the_failed_files()
    {
        Write(_left, "ok.dat", "ok");
        Write(_left, "blocked.dat", "later");
        // A folder in the way of the destination file makes its copy fail.
        Directory.CreateDirectory(Path.Combine(_right, "blocked.dat"));
        var pair = Pair(Mode.Backup);
        DateTime started = DateTime.Now.AddSeconds(-1);

        // The run still returns true; ok.dat is copied while the blocked copy makes the outcome
        // CompletedWithErrors and the exit code CompletedWithProblems.
        Assert.True(Run(pair));
        Assert.Equal("ok", Read(_right, "ok.dat"));
        Assert.Equal(Outcome.CompletedWithErrors, pair.LastRunOutcome);
        Assert.Equal(CommandLineExitCode.CompletedWithProblems, CommandLineExitCode.ForRun(true, new[] { pair }, started));
        var report = RunReportStore.Load(RunReportStore.Resolve(pair.ID, pair.LastReportFile)!);
        Assert.Equal("blocked.dat", Assert.Single(report.Entries).RelativePath);
        // A fresh engine reads the pending item, so pending work outlives the engine that ran the
        // job.
        var pending = new SyncEngine().LoadPendingWork(pair);
        Assert.Equal("blocked.dat", Assert.Single(pending.Items).RelativePath);

        Directory.Delete(Path.Combine(_right, "blocked.dat"));
        // Once the blocking folder is gone, the retry plans only the failed file (PlannedCount 1)
        // and leaves no pending work.
        Assert.True(Run(pair, e => e.RetryPendingOnly = true));
        Assert.Equal("later", Read(_right, "blocked.dat"));
        Assert.Equal(Outcome.Success, pair.LastRunOutcome);
        Assert.Equal(1, RunReportStore.Load(RunReportStore.Resolve(pair.ID, pair.LastReportFile)!).PlannedCount);
        Assert.Empty(new SyncEngine().LoadPendingWork(pair).Items);
    }

    [Fact]
    public void Catching_up_a_backup_copies_a_file_changed_since_its_copy_failed()
    {
        Write(_left, "held.dat", "v2");
        Directory.CreateDirectory(Path.Combine(_right, "held.dat"));
        var pair = Pair(Mode.Backup);
        Assert.True(Run(pair));
        Assert.Single(new SyncEngine().LoadPendingWork(pair).Items);

        // The destination still holds an older copy, and the source changes again before the catch-up.
        Directory.Delete(Path.Combine(_right, "held.dat"));
        Write(_right, "held.dat", "v1");
        Write(_left, "held.dat", "v3");
        // The catch-up must bring v3, the source as it is now, over the stale v1 rather than skip
        // it.
        Assert.True(Run(pair, e => e.RetryPendingOnly = true));

        Assert.Equal("v3", Read(_right, "held.dat"));
        Assert.Equal(Outcome.Success, pair.LastRunOutcome);
        Assert.Empty(new SyncEngine().LoadPendingWork(pair).Items);
    }

    [Fact]
    public void A_preview_after_a_destination_change_keeps_the_baseline_and_pending_work()
    {
        Write(_left, "held.dat", "v1");
        Directory.CreateDirectory(Path.Combine(_right, "held.dat"));
        var pair = Pair(Mode.Backup);
        Assert.True(Run(pair));
        string baselines = LibEngine.Configuration.AppConfig.SyncBaselineFolder;
        // Snapshot of every baseline file path mapped to its text, so any rewrite or new file
        // shows up as a difference.
        Dictionary<string, string> Recorded() => Directory.GetFiles(baselines, "*", SearchOption.AllDirectories).ToDictionary(f => f, File.ReadAllText);
        var before = Recorded();

        // Pointing the pair at a new destination makes held.dat a planned copy again.
        pair.RightPath = new LibEngine.DataStructures.DrivePath(Path.Combine(_dir, "elsewhere"));
        var engine = new SyncEngine { IsPreview = true };
        engine.SetParameter(pair);
        Assert.True(engine.RunSync());
        Assert.Equal(1, engine.PreviewPlan!.CountCopy);
        // The preview leaves the baseline files identical and the pending item in place.
        Assert.Equal(before, Recorded());
        Assert.Single(new SyncEngine().LoadPendingWork(pair).Items);

        engine.IsPreview = false;
        Assert.True(engine.RunSync());
        // The real run copies to the new destination and clears the pending work.
        Assert.Equal("v1", Read(pair.Right, "held.dat"));
        Assert.Empty(new SyncEngine().LoadPendingWork(pair).Items);
    }

    [Fact]
    public async Task A_paused_run_that_is_cancelled_ends_as_cancelled()
    {
        Write(_left, "a.dat", "a");
        Write(_left, "b.dat", "b");
        var pair = Pair(Mode.Backup);
        var engine = new SyncEngine();
        // The user pauses at the first file and cancels while paused, as from the tray.
        engine.ProgressCallback = status =>
        {
            // Statuses without a target path are skipped, so the pause lands on the first file.
            if (string.IsNullOrEmpty(status.TargetPath)) return;
            // Cleared first so the handler acts only once.
            engine.ProgressCallback = null;
            engine.Pause();
            engine.Cancel();
        };
        engine.SetParameter(pair);
        // RunSync runs on a worker thread; WaitAsync turns a hang into a TimeoutException after 30
        // seconds, and the run must return false.
        Assert.False(await Task.Run(engine.RunSync).WaitAsync(TimeSpan.FromSeconds(30)));
        Assert.Equal(Outcome.Cancelled, pair.LastRunOutcome);
    }

    [Fact]
    public void A_pair_whose_source_folder_is_missing_fails_without_touching_the_destination()
    {
        // Deleting the source folder after writing to the right checks that a failed run removes
        // nothing there.
        Write(_right, "kept.dat", "kept");
        Directory.Delete(_left);
        var pair = Pair(Mode.Echo);
        DateTime started = DateTime.Now.AddSeconds(-1);

        var engine = new SyncEngine();
        engine.SetParameter(pair);
        bool completed = engine.RunSync();

        Assert.Equal(new[] { "kept.dat" }, DataFiles(_right));
        Assert.Equal(Outcome.Failed, pair.LastRunOutcome);
        Assert.Equal(CommandLineExitCode.Failed, CommandLineExitCode.ForRun(completed, new[] { pair }, started));
        // Exactly one issue is recorded, and its reason is SourceUnavailable.
        Assert.Equal(RunIssueReason.SourceUnavailable, Assert.Single(engine.Issues.Items).Reason);
    }

    [Fact]
    public void A_multi_source_backup_mirrors_each_source_below_the_destination()
    {
        // Both sources sit outside _left, beside the left and right folders.
        string docs = Path.Combine(_dir, "docs"), pics = Path.Combine(_dir, "pics");
        Write(docs, "d.dat", "doc");
        Write(pics, "p.dat", "pic");
        var pair = Pair(Mode.Backup);
        pair.SourceFolders.Add(new PairSource(docs, includeSubfolders: true));
        pair.SourceFolders.Add(new PairSource(pics, includeSubfolders: true));

        Assert.True(Run(pair));

        // Each source lands in its own mirror folder inside the destination (D:\Docs -> <dest>\D\Docs).
        var mirrored = DataFiles(_right);
        // Ordinal sorting puts the docs mirror before the pics mirror; only the path endings are
        // checked, since the mirror prefix depends on each source's full path.
        Assert.Equal(2, mirrored.Length);
        Assert.EndsWith("/docs/d.dat", mirrored[0]);
        Assert.EndsWith("/pics/p.dat", mirrored[1]);
        Assert.Equal("doc", Read(_right, mirrored[0]));
        Assert.Equal(Outcome.Success, pair.LastRunOutcome);
    }
}
