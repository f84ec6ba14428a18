/*
 * Exercises the backup engine through its public entry points: the settings store, schedule
 * calculator, command-line parser, log writer and reader, run-report store, exclusion, file-group
 * and template helpers, and drive relocation. Tests that use AppConfig hold an AppConfigRedirect
 * for their whole body, and the `using` declaration disposes it when the test ends. ReadFile and
 * WriteFile open the settings file directly with XmlSerializer, which lets a test act as another
 * process or as an older schema, and check what was really written without touching AppConfig's
 * in-memory Settings. Scheduling cases pass fixed times through At, so no result depends on the
 * clock.
 */
using System.Globalization;
using System.Xml.Serialization;
using MelsaRa.AutoBackup.LibEngine;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.DataStructures;
using MelsaRa.AutoBackup.LibEngine.Engines;
using MelsaRa.AutoBackup.LibEngine.Logic;
using MelsaRa.AutoBackup.LibEngine.Sync;
using BaseLog = MelsaRa.Shared.Lib.Base.Logging.Log;

namespace MelsaRa.AutoBackup.Tests;

/// <summary>Configuration, scheduling, command line, logs and reports, exclusions and templates, drive identity.</summary>
public class ConfigScheduleLogTests
{
    /// <summary>
    /// ParseExact takes only the "yyyy-MM-dd HH:mm" shape and throws FormatException on any other.
    /// The result has an unspecified kind, so the calculator gets plain wall-clock values with no
    /// seconds.
    /// </summary>
    private static DateTime At(string text) => DateTime.ParseExact(text, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);

    /// <summary>
    /// Every redirected test reads and writes this one path, so a write made through WriteFile is
    /// what AppConfig finds on its next Load, Init or Save.
    /// </summary>
    private static string CfgFile(AppConfigRedirect cfg) => Path.Combine(cfg.Folder, "FenviLio.cfg");

    /// <summary>
    /// Deserialises outside AppConfig so that the file's contents can be compared with memory. A
    /// malformed file makes XmlSerializer throw InvalidOperationException instead of returning
    /// null.
    /// </summary>
    private static Settings ReadFile(string path)
    {
        using var stream = File.OpenRead(path);
        return (Settings)new XmlSerializer(typeof(Settings)).Deserialize(stream)!;
    }

    private static void WriteFile(string path, Settings settings)
    {
        // File.Create truncates an existing file, so the serialised Settings fully replaces what
        // AppConfig wrote.
        using var stream = File.Create(path);
        new XmlSerializer(typeof(Settings)).Serialize(stream, settings);
    }

    // ---- Configuration ----

    [Fact]
    public void Configuration_is_saved_loaded_and_reloaded_keeping_this_process_pairs()
    {
        // With default arguments the redirect leaves a settings file in its folder and no
        // unreadable-configuration record, which the next two asserts confirm before the rest
        // relies on them.
        using var cfg = AppConfigRedirect.Apply();
        Assert.True(File.Exists(CfgFile(cfg)));
        Assert.Null(AppConfig.UnreadableConfiguration);

        var saved = new SyncPair("Docs", Path.Combine(cfg.Folder, "src"), Path.Combine(cfg.Folder, "dst"));
        AppConfig.MutatePairs(p => p.Add(saved));
        AppConfig.Settings.AppSysLogLevel = 10;
        AppConfig.Settings.AppSysLogEnabled = true;
        Assert.True(AppConfig.Save(forceSave: true));

        // Replacing Settings with a fresh object makes Load actually read the file; without this
        // the pair and log asserts could pass from memory alone.
        AppConfig.Settings = new Settings();
        Assert.True(AppConfig.Load());
        Assert.Equal(saved.ID, Assert.Single(AppConfig.Settings.Pairs).ID);
        // The tuple is (enabled, level), matching the two values set before the save.
        Assert.Equal((true, 10), AppConfig.ReadLoggingPreferences());

        // A pair added here but not yet saved survives a reload; everything else comes from the file.
        var unsaved = new SyncPair("Photos", "a", "b");
        AppConfig.MutatePairs(p => p.Add(unsaved));
        AppConfig.Settings.AppSysLogLevel = 50;
        // The level set to 50 after the save is not in the file, so the reload brings back 10. The
        // unsaved pair is appended after the saved one.
        Assert.True(AppConfig.ReloadKeepingPairs());
        Assert.Equal(10, AppConfig.Settings.AppSysLogLevel);
        Assert.Equal(new[] { saved.ID, unsaved.ID }, AppConfig.Settings.Pairs.Select(p => p.ID));
    }

    [Fact]
    public void Init_on_a_fresh_profile_creates_the_settings_folder_and_file()
    {
        using var cfg = AppConfigRedirect.Apply(init: false);
        // Directory.Delete without recursion throws if the folder has content, so this also
        // confirms init:false leaves it empty. Init must then create both the folder and the file.
        Directory.Delete(cfg.Folder);
        Assert.True(AppConfig.Init());
        Assert.True(File.Exists(CfgFile(cfg)));
    }

    [Fact]
    public void Save_merges_what_another_process_wrote_and_does_not_bring_back_a_removed_pair()
    {
        using var cfg = AppConfigRedirect.Apply();
        var mine = new SyncPair("Mine", "a", "b");
        var removed = new SyncPair("Removed", "c", "d");
        AppConfig.MutatePairs(p => { p.Add(mine); p.Add(removed); });
        Assert.True(AppConfig.Save(forceSave: true));

        // Another process: runs "Mine", creates "Theirs" and writes the file.
        Settings other = ReadFile(CfgFile(cfg));
        // The same instant serves as the other process's run time for "Mine", as this process's
        // run time for "Edited" and as the activity time, so one value checks all three merges.
        var ranAt = new DateTime(2024, 3, 5, 12, 0, 0);
        other.Pairs.Single(p => p.ID == mine.ID).DateLastRun = ranAt;
        var edited = new SyncPair("Edited", "g", "h");
        AppConfig.MutatePairs(p => p.Add(edited));
        edited.DateLastRun = ranAt;                       // this process ran it last ...
        // Clone keeps the ID, so both copies describe the same pair. The other side's copy has a
        // newer DateLastModified but no run. The merged result takes the name from the newer
        // definition and the run time from this process.
        SyncPair editedThere = (SyncPair)edited.Clone();
        editedThere.Name = "Edited elsewhere";           // ... the other one changed its definition
        editedThere.DateLastRun = default;
        editedThere.DateLastModified = edited.DateLastModified.AddMinutes(1);
        other.Pairs.Add(editedThere);
        var theirs = new SyncPair("Theirs", "e", "f");
        other.Pairs.Add(theirs);
        other.AddActivity("run", "ran elsewhere", ranAt);
        WriteFile(CfgFile(cfg), other);

        // This process deletes "Removed" and saves.
        SyncPairCollection.RemovePair(removed);
        Assert.True(AppConfig.Save(forceSave: true));

        Settings result = ReadFile(CfgFile(cfg));
        // The order is this process's pairs first, then the pair only the other file had.
        Assert.Equal(new[] { mine.ID, edited.ID, theirs.ID }, result.Pairs.Select(p => p.ID));
        Assert.Equal(ranAt, result.Pairs[0].DateLastRun);
        Assert.Equal("Edited elsewhere", result.Pairs[1].Name);
        Assert.Equal(ranAt, result.Pairs[1].DateLastRun);
        Assert.Contains(result.ActivityLog, a => a.Text == "ran elsewhere");
    }

    [Fact]
    public void An_empty_pair_list_does_not_overwrite_saved_pairs_unless_approved()
    {
        using var cfg = AppConfigRedirect.Apply();
        var one = new SyncPair("One", "a", "b");
        AppConfig.MutatePairs(p => p.Add(one));
        Assert.True(AppConfig.Save(forceSave: true));

        // A list that lost its pairs without a deliberate removal (e.g. never loaded) is not written.
        AppConfig.Settings.Pairs.Clear();
        Assert.False(AppConfig.Save(forceSave: true));
        Assert.Single(ReadFile(CfgFile(cfg)).Pairs);

        // Deleting the last pair as the UI does is saved.
        AppConfig.Settings.Pairs.Add(one);
        SyncPairCollection.RemovePair(one);
        Assert.True(AppConfig.Save(forceSave: true));
        Assert.Empty(ReadFile(CfgFile(cfg)).Pairs);
    }

    [Fact]
    public void Init_moves_an_older_configuration_to_hourly_backups_and_flags_the_upgrade_notice()
    {
        using var cfg = AppConfigRedirect.Apply(init: false);
        var pair = new SyncPair("Docs", "a", "b", SyncPair.SyncModeEnum.Backup)
        {
            Schedule = new Scheduling { Enabled = true, Recurrence = Scheduling.RecurrencePattern.Daily },
        };
        // PairsSchemaVersion 1 with SchedulingSchemaVersion 0 marks the file as an older schema
        // that Init migrates.
        var old = new Settings { PairsSchemaVersion = 1, SchedulingSchemaVersion = 0 };
        old.Pairs.Add(pair);
        WriteFile(CfgFile(cfg), old);

        Assert.True(AppConfig.Init());
        Assert.True(AppConfig.Settings.Scheduling.Migrated);
        // The file is read back, not memory, which shows Init also wrote the migrated daily
        // schedule as hourly.
        Assert.Equal(Scheduling.RecurrencePattern.Hourly, ReadFile(CfgFile(cfg)).Pairs.Single().Schedule.Recurrence);
    }

    [Fact]
    public void An_unreadable_configuration_is_kept_aside_and_not_overwritten_until_replaced()
    {
        using var cfg = AppConfigRedirect.Apply(init: false);
        // The XML is cut off, so deserialisation fails and Init has to treat the file as
        // unreadable.
        const string garbage = "<Settings>this is not the configuration";
        File.WriteAllText(CfgFile(cfg), garbage);

        // Init's return value is not checked here; only the unreadable record and the files decide
        // the outcome.
        AppConfig.Init();

        var unreadable = AppConfig.UnreadableConfiguration;
        Assert.NotNull(unreadable);
        // KeptCopy holds the exact original text, so nothing of the user's file is lost before a
        // decision.
        Assert.Equal(garbage, File.ReadAllText(unreadable!.KeptCopy!));
        Assert.False(AppConfig.Save(forceSave: true));
        Assert.Equal(garbage, File.ReadAllText(CfgFile(cfg)));

        // The user agreed to start from defaults.
        Assert.True(AppConfig.ReplaceUnreadableConfiguration());
        Assert.NotNull(ReadFile(CfgFile(cfg)));
    }

    // ---- Scheduling ----

    [Theory]
    [InlineData(Scheduling.RecurrencePattern.Daily, 18, 0, "2024-03-04 19:00", "2024-03-05 17:00", false, "2024-03-05 18:00")]
    [InlineData(Scheduling.RecurrencePattern.Weekly, 18, 2, "2024-03-04 19:00", "2024-03-06 18:30", true, "2024-03-06 18:30")]
    [InlineData(Scheduling.RecurrencePattern.Monthly, 9, 30, "2024-01-31 10:00", "2024-02-28 12:00", false, "2024-02-29 09:00")]
    [InlineData(Scheduling.RecurrencePattern.Hourly, 0, 0, "2024-03-05 10:20", "2024-03-05 10:59", false, "2024-03-05 11:00")]
    [InlineData(Scheduling.RecurrencePattern.Continuous, 0, 0, "2024-03-04 10:00", "2024-03-05 10:00", true, "2024-03-05 10:00")]
    public void Schedule_due_and_next_run_for_each_recurrence(Scheduling.RecurrencePattern recurrence, int hour, int day,
        string lastRun, string now, bool due, string next)
    {
        // IntervalMinutes 60 applies to every row; Hour and Day matter only for the daily, weekly
        // and monthly rows.
        var s = new Scheduling { Enabled = true, Recurrence = recurrence, Hour = hour, Day = day, IntervalMinutes = 60 };
        // Daily at 18:00 with a run at 19:00 the day before is not yet due at 17:00 the next day.
        // Monthly day 30 in a 29-day month falls on the month's last day, so it is not due at noon
        // on the 28th. Hourly with a run at 10:20 is not due at 10:59.
        Assert.Equal(due, ScheduleCalculator.IsPairDue(s, At(lastRun), At(now)));
        // In both rows that are due, NextRun returns now itself, for example 18:30 for the weekly
        // row. The hourly row gives 11:00, the next top of the hour, not 10:20 plus sixty minutes.
        Assert.Equal(At(next), ScheduleCalculator.NextRun(s, At(lastRun), At(now)));
    }

    [Fact]
    public void A_never_run_pair_waits_for_its_stored_first_run_unless_it_runs_by_interval_or_continuously()
    {
        var now = At("2024-03-05 10:00");
        var daily = new Scheduling { Enabled = true, Recurrence = Scheduling.RecurrencePattern.Daily };
        // With no last run and no stored NextRun, a daily pair is not due.
        Assert.False(ScheduleCalculator.IsPairDue(daily, default, now));
        daily.NextRun = At("2024-03-05 10:30");
        Assert.False(ScheduleCalculator.IsPairDue(daily, default, now));
        // A stored first run is due exactly at its instant: 10:00 is too early, 10:30 is due.
        Assert.True(ScheduleCalculator.IsPairDue(daily, default, daily.NextRun.Value));

        var hourly = new Scheduling { Enabled = true, Recurrence = Scheduling.RecurrencePattern.Hourly };
        // Hourly and continuous pairs with no last run are due at once.
        Assert.True(ScheduleCalculator.IsPairDue(hourly, default, now));
        var continuous = new Scheduling { Enabled = true, Recurrence = Scheduling.RecurrencePattern.Continuous };
        Assert.True(ScheduleCalculator.IsPairDue(continuous, default, now));

        // A disabled schedule is never due and has no next run.
        hourly.Enabled = false;
        Assert.False(ScheduleCalculator.IsPairDue(hourly, default, now));
        // A disabled schedule yields null, not a time in the past.
        Assert.Null(ScheduleCalculator.NextRun(hourly, default, now));
    }

    [Fact]
    public void A_missed_hourly_slot_is_deferred_to_the_next_grid_slot_unless_the_last_run_is_too_old()
    {
        var s = new Scheduling { Enabled = true, Recurrence = Scheduling.RecurrencePattern.Hourly, IntervalMinutes = 60 };
        var catchUp = ScheduleCalculator.DefaultMissedRunCatchUp;
        // 11:00 is less than the lead time away, so 12:00.
        Assert.Equal(At("2024-03-05 12:00"), ScheduleCalculator.MissedSlotDeferral(s, At("2024-03-05 08:20"), At("2024-03-05 10:57"), catchUp));
        // A last run from the previous evening, about fifteen hours back, is older than the
        // catch-up window, so no deferral is returned.
        Assert.Null(ScheduleCalculator.MissedSlotDeferral(s, At("2024-03-04 20:00"), At("2024-03-05 10:57"), catchUp));
        // A run at 10:40 already followed the 10:00 slot, so at 10:57 no slot was missed and the
        // result is null.
        Assert.Null(ScheduleCalculator.MissedSlotDeferral(s, At("2024-03-05 10:40"), At("2024-03-05 10:57"), catchUp));
    }

    [Fact]
    public void A_user_cancel_defers_the_next_run_forward_only()
    {
        var pair = new SyncPair("P", "a", "b");
        pair.Schedule = new Scheduling { Enabled = true, Recurrence = Scheduling.RecurrencePattern.Hourly, IntervalMinutes = 60 };

        // A cancel at 10:20 on an hourly grid defers to the next slot, 11:00, and records the user
        // as the cause.
        Assert.Equal(At("2024-03-05 11:00"), ScheduleDeferral.AfterUserCancel(pair, At("2024-03-05 10:20")));
        Assert.Equal(Scheduling.SkipCause.User, pair.Schedule.SkipReason);
        // While deferred the pair is not due, and its next run is the deferral's end.
        Assert.False(ScheduleCalculator.IsPairDue(pair.Schedule, At("2024-03-05 09:00"), At("2024-03-05 10:30")));
        Assert.Equal(At("2024-03-05 11:00"), ScheduleCalculator.NextRun(pair.Schedule, At("2024-03-05 09:00"), At("2024-03-05 10:30")));

        // An earlier cancel does not pull the deferral back.
        Assert.Equal(At("2024-03-05 11:00"), ScheduleDeferral.AfterUserCancel(pair, At("2024-03-05 09:00")));
        Assert.Equal(At("2024-03-05 11:00"), pair.Schedule.SkipUntil);

        // A continuous pair is deferred by the fallback hour; a pair without a schedule is left alone.
        pair.Schedule = new Scheduling { Enabled = true, Recurrence = Scheduling.RecurrencePattern.Continuous };
        // Continuous pairs have no grid slot, so a cancel at 12:00 defers by one hour, to 13:00.
        Assert.Equal(At("2024-03-05 13:00"), ScheduleDeferral.AfterUserCancel(pair, At("2024-03-05 12:00")));
        // A null pair returns null and does not throw.
        Assert.Null(ScheduleDeferral.AfterUserCancel(null, At("2024-03-05 12:00")));
    }

    // ---- Command line ----

    [Fact]
    public void Command_line_switches_are_parsed()
    {
        var start = new AppStartUI();
        // The switches are upper and lower case, and quoted values contain spaces, to show that
        // names match without regard to case and that the quotes are removed.
        Assert.True(start.ParseParameters(new[]
        {
            "/background", "/BACKUP", "/SYNCALL", "/PREVIEW", "/SYNC:\"My Pair\"", "/SYNCID:1234",
            "/RELOCATED:\"C:\\Old Folder\"", "/RELOCATE", "/UNINSTALL", "/LANG:DE",
        }));
        var p = start.Param;
        Assert.True(p.StartInBackground && p.RunBackup && p.SyncAll && p.RunPreview && p.Relocate && p.Uninstall);
        Assert.Equal("My Pair", p.SyncName);
        Assert.Equal("1234", p.SyncId);
        Assert.Equal("C:\\Old Folder", p.RelocatedFrom);
        // The language code is stored in lower case, so "DE" becomes "de".
        Assert.Equal("de", p.LangCode);
    }

    [Fact]
    public void A_wrong_switch_or_language_fails_the_parse_but_later_switches_still_apply()
    {
        var start = new AppStartUI();
        // The unknown switch makes the result false, but parsing goes on and /BACKUP is still
        // applied.
        Assert.False(start.ParseParameters(new[] { "/NOSUCHSWITCH", "/BACKUP" }));
        Assert.True(start.Param.RunBackup);

        // An unrecognised language code alone makes the parse fail; no arguments at all succeed.
        Assert.False(new AppStartUI().ParseParameters(new[] { "/LANG:xx" }));
        Assert.True(new AppStartUI().ParseParameters(Array.Empty<string>()));
    }

    // ---- Logs and reports ----

    [Fact]
    public void Log_lines_written_by_the_logs_are_read_back_by_the_log_reader()
    {
        string folder = Path.Combine(Path.GetTempPath(), "mr-log-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        // GetResource is a static hook shared by every LogLocalized, so its value is kept here and
        // restored in finally.
        var previousResource = LogLocalized.GetResource;
        try
        {
            string appLog = Path.Combine(folder, "app.log");
            var log = new BaseLog();
            // The reader later returns three entries and none for the Debug call, so only Info,
            // Warning and Error lines come back.
            log.Initialize(appLog, "E3TEST_APP", 20);
            log.Debug("debug line");
            log.Info("started {0}", 1);
            log.Warning("careful");
            log.Error("broken", new InvalidOperationException("boom"));
            // The log is de-initialised before the reader opens the same file.
            log.DeInitialize();

            List<LogEntry> entries = LogReader.GetLogEntries(appLog);
            Assert.Equal(new[] { CategoryType.Info, CategoryType.Warning, CategoryType.Error }, entries.Select(e => e.Category));
            Assert.Equal("started 1", entries[0].Message);
            Assert.Equal("careful", entries[1].Message);
            // An error entry carries only its own message; the exception's extra lines are not
            // returned as entries.
            Assert.StartsWith("broken", entries[2].Message); // the exception's lines that follow are skipped
            // The timestamp is compared with local time within five minutes, which proves it was
            // parsed, not left at its default.
            Assert.True((DateTime.Now - entries[0].TimeStamp).Duration() < TimeSpan.FromMinutes(5));

            string runLog = Path.Combine(folder, "run.log");
            // Each resource key becomes "key {0}", so the messages show which key was used and
            // what argument it was given.
            LogLocalized.GetResource = key => key + " {0}";
            var localized = new LogLocalized();
            localized.Initialize(runLog, "E3TEST_RUN");
            // One call writes two entries, one for the source and one for the target.
            localized.BackupStartForFolder("/src", "/dst");
            localized.FileIsLocked("/src/locked.txt");

            Assert.Equal(new[] { "Log_BackupStart_Source /src", "Log_BackupStart_Target /dst", "Log_FileIsLocked /src/locked.txt" },
                LogReader.GetLogEntries(runLog).Select(e => e.Message));
            // The locked-file entry is logged as a warning.
            Assert.Equal(CategoryType.Warning, LogReader.GetLogEntries(runLog)[2].Category);
        }
        finally
        {
            LogLocalized.GetResource = previousResource;
            // Cleanup swallows IOException, so a folder still in use does not fail a test that has
            // already passed.
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }
    }

    [Fact]
    public void Run_reports_are_saved_loaded_and_only_the_newest_30_per_pair_are_kept()
    {
        using var cfg = AppConfigRedirect.Apply(init: false);
        var pairId = Guid.NewGuid();
        var otherPair = Guid.NewGuid();
        // A report for another pair, saved first with an older time, shows that pruning counts per
        // pair.
        Assert.NotNull(RunReportStore.Save(new RunReport { PairId = otherPair, Finished = At("2020-01-01 00:00") }));

        var start = At("2024-03-05 10:00");
        string? newest = null;
        // Thirty-two saves for one pair, one minute apart; the last, i = 31, is the newest.
        for (int i = 0; i < 32; i++)
            newest = RunReportStore.Save(new RunReport { PairId = pairId, PairName = "P" + i, Finished = start.AddMinutes(i) });

        // Only the thirty newest files for this pair remain, matched by its ID in "N" format plus
        // "_*.xml".
        Assert.Equal(30, Directory.GetFiles(RunReportStore.Folder, pairId.ToString("N") + "_*.xml").Length);
        Assert.Single(Directory.GetFiles(RunReportStore.Folder, otherPair.ToString("N") + "_*.xml"));
        // Resolve with a null second argument returns the newest report's path for the pair.
        Assert.Equal(newest, RunReportStore.Resolve(pairId, null!));
        Assert.Equal("P31", RunReportStore.Load(newest!)!.PairName);

        // Two runs finishing in the same second get separate files.
        string? twin = RunReportStore.Save(new RunReport { PairId = pairId, PairName = "twin", Finished = start.AddMinutes(31) });
        Assert.NotEqual(newest, twin);
        Assert.Equal("twin", RunReportStore.Load(twin!)!.PairName);

        // A report that is not there loads as null.
        Assert.Null(RunReportStore.Load(Path.Combine(RunReportStore.Folder, "missing.xml")));
    }

    // ---- Exclusions, file groups, target-folder templates ----

    [Fact]
    public void Exclusions_match_a_folder_and_wildcards_ignoring_case()
    {
        // The pattern is in upper case but matches "scratch.tmp" below it.
        var excluded = new ExcludedFileObjectCollection { "*.TMP" };
        string folder = Path.Combine(Path.GetTempPath(), "Cache");
        excluded.AddFolder(folder);

        // An excluded folder also covers files in its subfolders.
        Assert.True(excluded.Exists(Path.Combine(folder, "sub", "file.txt")));
        Assert.True(excluded.Exists(Path.Combine(Path.GetTempPath(), "x", "scratch.tmp")));
        // "CacheNot" only begins with the excluded folder's name and is not inside it, so it does
        // not match.
        Assert.False(excluded.Exists(Path.Combine(Path.GetTempPath(), "CacheNot", "file.txt")));
    }

    [Fact]
    public void The_default_file_groups_give_each_extension_its_type()
    {
        using var cfg = AppConfigRedirect.Apply(init: false);
        // The defaults are reset first, so the assertions do not depend on whatever groups the
        // redirected configuration held.
        AppConfig.ResetFileGroups();
        FileGroupCollection groups = AppConfig.Settings.FileGroupObjects;

        Assert.Equal(FileGroup.ContentType.Photo, groups.GetFileType(new FileInfo("holiday.jpg"))!.FileType);
        // "CR2" is in upper case, so extensions match without regard to case.
        Assert.Equal(FileGroup.ContentType.PhotoRaw, groups.GetFileType(new FileInfo("IMG_1.CR2"))!.FileType);
        Assert.Equal(FileGroup.ContentType.Music, groups.GetFileType(new FileInfo("song.flac"))!.FileType);
        Assert.Equal(FileGroup.ContentType.Office, groups.GetFileType(new FileInfo("report.docx"))!.FileType);
        Assert.Null(groups.GetFileType(new FileInfo("unknown.xyz")));
        // Unknown extensions and names with no extension both return null.
        Assert.Null(groups.GetFileType(new FileInfo("no-extension")));
    }

    [Fact]
    public void File_groups_that_share_an_extension_still_give_every_extension_its_type()
    {
        var groups = new FileGroupCollection
        {
            new(FileGroup.ContentType.Photo, Guid.NewGuid(), ["jpg", "png"]),
            new(FileGroup.ContentType.Video, Guid.NewGuid(), ["png", "mp4"]),
        };

        // Both groups list png, and the Photo group listed first takes it, while mp4, only in the
        // second group, still gets Video.
        Assert.Equal(FileGroup.ContentType.Photo, groups.GetFileType(new FileInfo("a.png"))!.FileType);
        Assert.Equal(FileGroup.ContentType.Video, groups.GetFileType(new FileInfo("clip.mp4"))!.FileType);
    }

    [Fact]
    public void Target_folder_templates_expand_placeholders_and_drop_unsafe_segments()
    {
        var now = new DateTime(2024, 3, 5, 14, 7, 9);
        // Forward slashes become backslashes, placeholders match in any case, {date} gives
        // yyyyMMdd and {time} HHmmss, so 14:07:09 becomes 140709.
        Assert.Equal("Backups\\20240305_140709\\" + Environment.MachineName,
            TargetFolderTemplate.Expand("Backups/{DATE}_{time}\\{computer}", now));
        // "..", "." and empty segments are dropped, and trailing dots and spaces are trimmed from
        // a segment, so "name. " becomes "name".
        Assert.Equal(Environment.UserName + "\\x\\name", TargetFolderTemplate.Expand("../{user}/./x//name. ", now));
        // NeedsCleanup is true when expanding would drop or change segments, and false for a plain
        // template.
        Assert.True(TargetFolderTemplate.NeedsCleanup("../{user}", now));
        Assert.False(TargetFolderTemplate.NeedsCleanup("a/{date}", now));
        Assert.Equal(string.Empty, TargetFolderTemplate.Expand("   ", now));
    }

    // ---- Drive identity ----

    [Fact]
    public void A_saved_target_is_relocated_to_the_volume_that_matches_by_label_type_and_size()
    {
        // Off Windows the volume has no serial, so the label/type/size fallback decides.
        DiskDrive? volume = DiskDrive.GetAllDiskDrives()
            .Where(d => d.IsReady && d.TotalSize > 0)
            .GroupBy(d => (d.DriveType, d.VolumeLabel, d.TotalSize))
            .Where(g => g.Count() == 1)
            .Select(g => g.Single())
            .FirstOrDefault();
        Assert.NotNull(volume);

        // A root that does not exist, ending in a separator, so that "Backup" joins directly onto
        // it.
        string oldRoot = Path.Combine(Path.GetTempPath(), "gone-volume-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        var saved = new DrivePath(oldRoot + "Backup");
        // The saved drive record has the chosen volume's type, label and size but no serial.
        saved.DiskDrive = new DiskDrive
        {
            Name = oldRoot, DriveType = volume!.DriveType, VolumeLabel = volume.VolumeLabel, TotalSize = volume.TotalSize,
        };
        // The part of the path after the old root is moved onto the matching volume's name.
        Assert.Equal(volume.Name + "Backup", DiskDrive.RelocateDevice(saved));

        // A volume that is nowhere to be found leaves the path as it was.
        saved.DiskDrive.VolumeLabel = "no such label";
        Assert.Equal(oldRoot + "Backup", DiskDrive.RelocateDevice(saved));

        // A saved serial decides over the label when both sides have one.
        var a = new DiskDrive { VolumeSerial = "1234-ABCD", VolumeLabel = "Old" };
        // Serials are compared without regard to case and decide over a renamed label; a different
        // serial rules out a match even when the labels agree.
        Assert.True(a.IsSameDevice(new DiskDrive { VolumeSerial = "1234-abcd", VolumeLabel = "Renamed" }));
        Assert.False(a.IsSameDevice(new DiskDrive { VolumeSerial = "9999-0000", VolumeLabel = "Old" }));
    }

    [Fact]
    public void A_target_on_the_same_drive_stays_where_it_is()
    {
        using var cfg = AppConfigRedirect.Apply(init: false);
        var target = new DrivePath(cfg.Folder);
        // The folder exists on a mounted drive, so RelocateDevice returns the path unchanged.
        Assert.Equal(cfg.Folder, DiskDrive.RelocateDevice(target));
    }
}
