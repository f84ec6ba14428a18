using Logging = MelsaRa.Shared.Lib.Base.Logging;
namespace MelsaRa.AutoBackup.LibEngine.Configuration;

public static class AppConfig
{
    public const int SettingsScopeSchemaCurrent = 2;

    public static Action<Exception>? ErrorWhenSavingConfigCallback { get; set; } = null;

    public static Guid SingleInstanceGuid = new Guid("726D6B71-FFC9-4FD3-90B1-EEF110EB8158");

    public static Settings Settings { get; set; } = new Settings();

    public static License License { get; set; } = new License();

    private static bool SettingsAreDirty = false;
    /// <summary>
    /// _pairsInFile holds the number of pairs in the file as of the last load or successful save;
    /// it is the baseline of the empty-list guard.
    /// </summary>
    private static int _pairsInFile;
    private static bool _emptyPairListApproved;
    private static volatile bool _configurationRemoved;
    private static EventWaitHandle? _configurationRemovedSignal;
    private static UnreadableConfigurationFile? _unreadableConfigurationFound;
    private static readonly object _saveGate = new object();
    /// <summary>
    /// These are the pair ids deleted since the last successful save. They are changed only under
    /// _saveGate and cleared after each write.
    /// </summary>
    private static readonly HashSet<Guid> _removedPairIds = new HashSet<Guid>();
    /// <summary>
    /// This is evaluated once, when the type is initialized. Assemblies loaded afterwards do not
    /// change the result.
    /// </summary>
    private static readonly bool RunsUnderTestHost = DetectTestHost();
    private static string? _workingFolderAtStartup = null;

    /// <summary>
    /// A configuration file that exists but could not be read, and the copy of it that was kept aside (if any).
    /// </summary>
    public sealed record UnreadableConfigurationFile(string Path, string? KeptCopy);

    public static bool Init()
    {
        try
        {
            bool settingsModified = false;

            // A false result from Load means either that no file exists or that one exists and
            // could not be read. Only the second case sets _unreadableConfigurationFound, which is
            // the only thing that tells them apart here.
            if (Load() == false)
            {
                if (_unreadableConfigurationFound != null)
                {
                    //An unreadable configuration is never replaced by defaults silently: the startup flow
                    //asks, and only then the type-appropriate defaults are reset and saved.
                    UnreadableConfiguration = _unreadableConfigurationFound;
                    Logging.Internals.Log?.Error(string.Format("The configuration '{0}' exists but could not be read; starting with defaults in memory and NOT writing them over it unless the user agrees.", _unreadableConfigurationFound!.Path));
                }
                else
                {
                    Logging.Internals.Log?.Debug(string.Format("File does not exist, will now be created: {0}", ConfigFullPathFilenameForWriting));
                }
                // The defaults below are applied in both cases. Stamping the schema versions as
                // current makes the migrations that follow skip a fresh configuration.
                ResetExcludedFolders();
                ResetFileGroups();
                Settings.PairsSchemaVersion = 1;
                Settings.SchedulingSchemaVersion = 1;
                Settings.SettingsScopeSchemaVersion = SettingsScopeSchemaCurrent;
                settingsModified = true;
            }

            // The migration order matters. The scheduling and scope migrations work on
            // Settings.Pairs, so the unified pair list has to be built first. Each migration saves
            // on its own with forceSave, and each returns early once its version marker is
            // current.
            MigrateToUnifiedPairs();
            MigrateSchedulingToInProcess();
            MigrateExclusionRuleset();
            MigrateSettingsScope();


            //When the configuration file was moved to a new location or a removable device, we should
            //try to fix the target directory, if defined. Otherwise, user will have to change it.
            if (RelocateTargetDevice())
                settingsModified = true;

            //Save settings to persist unification
            bool success = true;
            //never write a file that could not be read over the user's own configuration.
            if (settingsModified && UnreadableConfiguration == null)
                success = Save(true);

            //Load license and set it as the license set by settings
            LoadLicense();

            return success;
        }
        catch (Exception ex)
        {
            Logging.Internals.Log?.Error("Init", ex);
            return (false);
        }
    }

    private static void LoadLicense()
    {
        try
        {
            if (License.Load() == false)
            {
                License.Data = Settings.License;
            }
        }
        catch (Exception ex)
        {
            Logging.Internals.Log?.Error("Loading the license", ex);
        }
    }

    public static void ResetExcludedFolders()
    {
        Settings.ExcludedFileObjects = new MelsaRa.AutoBackup.LibEngine.DataStructures.ExcludedFileObjectCollection();
        Settings.ExcludedFileObjectsDefaultVersion = 2;
    }

    /// <summary>
    /// One-shot upgrade of the stored exclusion list, run from <see cref="Init"/>: the legacy seed patterns are
    /// removed and the marker is raised once the cleanup has been saved.
    /// </summary>
    public static bool MigrateExclusionRuleset()
    {
        try
        {
            if (Settings == null)
                return false;
            if (Settings.ExcludedFileObjectsDefaultVersion >= 2)
                return false;

            if (Settings.ExcludedFileObjects != null)
                foreach (string seed in BusinessLogic.DefaultExclusionRuleset.LegacySeedPatterns())
                    Settings.ExcludedFileObjects.RemoveAll(e => string.Equals(e, seed, StringComparison.OrdinalIgnoreCase));

            Settings.ExcludedFileObjectsDefaultVersion = 2;
            // The save here is forced. Under an unreadable configuration it is refused, so the
            // marker is rolled back and the cleanup runs again on the next start.
            if (!Save(forceSave: true))
            {
                // Leave the marker unset so the cleanup is retried on the next start instead of being marked as done.
                Settings.ExcludedFileObjectsDefaultVersion = 0;
                return false;
            }

            return true;
        }
        catch (Exception ex)
        {
            Logging.Internals.Log?.Error("MigrateExclusionRuleset", ex);
            if (Settings != null)
                Settings.ExcludedFileObjectsDefaultVersion = 0;
            return false;
        }
    }

    public static void ResetFileGroups()
    {
        Settings.FileGroupObjects.Clear();
        Settings.FileGroupObjects.AddRange(new MelsaRa.AutoBackup.LibEngine.DataStructures.FileGroupCollection()
        {
            new MelsaRa.AutoBackup.LibEngine.DataStructures.FileGroup(MelsaRa.AutoBackup.LibEngine.DataStructures.FileGroup.ContentType.Photo, new Guid("1EECD585-6D0C-4052-AC11-CF1C1FC9FEFA"), new List<string>(new string[] {"JPG", "JPEG", "JPE", "JP2", "JPF", "JPX", "JXR", "GIF", "PNG" } )),
            new MelsaRa.AutoBackup.LibEngine.DataStructures.FileGroup(MelsaRa.AutoBackup.LibEngine.DataStructures.FileGroup.ContentType.PhotoRaw, new Guid("4EB3DC62-16BB-4E55-9351-D51119C92A4F"), new List<string>(new string[] {"dng", "tif", "tiff", "crw", "cr2", "cr3", "raw", "erf", "3fr", "fff", "dcr", "dcs", "kdc", "rwl", "mef", "mfw", "iiq", "mrw", "mdc", "nef", "nrw", "orf", "ori", "rw2", "pef", "srw", "x3f", "cs1", "cs4", "cs16", "arw", "srf", "sr2" } )),
            new MelsaRa.AutoBackup.LibEngine.DataStructures.FileGroup(MelsaRa.AutoBackup.LibEngine.DataStructures.FileGroup.ContentType.Picture, new Guid("FFFE9C8B-181D-4B2B-9A3B-EBD1F522B325"), new List<string>(new string[] { "bmp", "ico" } )),
            new MelsaRa.AutoBackup.LibEngine.DataStructures.FileGroup(MelsaRa.AutoBackup.LibEngine.DataStructures.FileGroup.ContentType.Video, new Guid("A32D876D-299F-4665-AC36-A2F1C8DCCA56"), new List<string>(new string[] { "ASF", "AVI", "DXR", "FLA", "MOV", "MP4", "MPE", "MPG", "MTS", "MXF", "SWF", "VOB", "WMV" } )),
            new MelsaRa.AutoBackup.LibEngine.DataStructures.FileGroup(MelsaRa.AutoBackup.LibEngine.DataStructures.FileGroup.ContentType.Music, new Guid("D8E8AB43-4294-444B-93ED-9A033CFA5EAB"), new List<string>(new string[] { "3gp", "aa", "aac", "aax", "act", "aif", "aiff", "amr", "ape", "au", "awb", "dct", "dss", "dvf", "flac", "gsm", "iklax", "ivs", "m4a", "m4b", "m4p", "mmf", "mp3", "mpc", "msv", "nmf", "nsf", "ogg", "oga", "mogg", "opus", "ra", "rm", "sln", "tta", "vox", "wav", "wma", "wv", "webm", "8svx" } )),
            new MelsaRa.AutoBackup.LibEngine.DataStructures.FileGroup(MelsaRa.AutoBackup.LibEngine.DataStructures.FileGroup.ContentType.Office, new Guid("1B9F019D-6FE2-4762-A85A-45E3C9376C7C"), new List<string>(new string[] { "doc", "docx", "dot", "fmt", "mdz", "mpt", "one", "pot", "ppt", "pptx", "pub", "vrd", "vsd", "vss", "vst", "wks", "xls", "xlsx", "xlt", "odf", "odg", "ods", "odt", "sxc", "sxd", "sxi", "sxw", "123", "12m", "lwp", "prz", "wk3", "wk4", "wpd" } ))
        });
    }

    public static bool IsAppStartedFromFixedDrive
    {
        get
        {
            var drive = new DataStructures.DiskDrive(new DriveInfo(StartupPath));
            return (drive.IsFixed);
        }
    }

    private static bool RelocateTargetDevice()
    {
        try
        {
            //When option RelocateTargetDevice is set, try to find this device
            //and update path, if necessary.

            if (Settings.RelocateTargetDevice == false)
                return false;

            if (Settings.Target == null)
                return false;

            // The relocated path is compared as a string; any difference replaces Target. Any
            // exception counts as "no change".
            string newPath = DataStructures.DiskDrive.RelocateDevice(Settings.Target);
            if (newPath != Settings.Target.Path)
            {
                Settings.Target = new DataStructures.DrivePath(newPath);
                return true;
            }
        }
        catch
        {
        }
        return false;
    }

    public static string LanguageCulture
	{
        get
        {
            return MelsaRa.Shared.Lib.Base.Settings.SettingsBase.ConvertLangCodeToCulture(Settings.Language);
        }
    }

    public static void UpdateSetting(object? value, object? target, string propertyName)
    {
        if (target == null)
            throw new ArgumentNullException("target");
        if (string.IsNullOrEmpty(propertyName))
            throw new ArgumentNullException("propertyName");

        System.Reflection.PropertyInfo pi = target.GetType().GetProperty(propertyName)!;
        if (pi == null)
            return;

        if (pi.GetValue(target) != value)
        {
            pi.SetValue(target, value);
            SettingsAreDirty = true;
        }
    }

    #region database path

    public static string DatabasePath
    {
        get
        {
            // The result keeps its trailing separator, so callers can append file names directly.
            return Path.Combine(StartupPath, @"db\");
        }
    }

    /// <summary>
    /// Per-machine folder for the sync baseline databases. Lives under <see cref="LocalAppDataFolder"/>.
    /// </summary>
    public static string SyncBaselineFolder
    {
        get
        {
            return Path.Combine(LocalAppDataFolder, "sync");
        }
    }

    /// <summary>
    /// Per-machine folder for the per-run reports.
    /// </summary>
    public static string RunReportFolder
    {
        get
        {
            return Path.Combine(LocalAppDataFolder, "reports");
        }
    }

    /// <summary>
    /// The per-machine baseline database of a single pair (<see cref="BusinessLogic.SyncPair.ID"/>), kept under
    /// <c>%LOCALAPPDATA%\OO Software\OO AutoBackup\sync\</c>.
    /// </summary>
    public static string GetSyncBaselineDbPath(Guid pairId)
    {
        return Path.Combine(SyncBaselineFolder, pairId.ToString("N"), "baseline.db");
    }

    /// <summary>
    /// Folder for the per-machine passphrase cache of the vault.
    /// </summary>
    public static string VaultKeyCacheDirectory
    {
        get
        {
            return Path.Combine(LocalAppDataFolder, "vault");
        }
    }

    /// <summary>
    /// The baseline database of a single pair side (<paramref name="sourceKey"/>) under the pair's folder. The
    /// key is a stable hash, so the source folder's own path does not end up in the file name.
    /// </summary>
    public static string GetSyncBaselineDbPath(Guid pairId, string sourceKey)
    {
        return Path.Combine(SyncBaselineFolder, pairId.ToString("N"), StableHash(sourceKey) + ".db");
    }

    /// <summary>
    /// A stable, culture-independent 8 character hex fingerprint: the same key yields the same value on
    /// every run and every machine (.NET string hashing is randomized per process and must not be used).
    /// </summary>
    private static string StableHash(string? s)
    {
        // A null or empty key maps to the fixed name "baseline", so all such keys of one pair
        // share a single file.
        if (string.IsNullOrEmpty(s))
            return "baseline";
        unchecked
        {
            // This is 32-bit FNV-1a: the offset basis, then an XOR with each UTF-16 char and a
            // multiply by the FNV prime. The arithmetic must wrap, which is why the block is
            // unchecked. The result is always 8 uppercase hex digits.
            uint hash = 2166136261;
            foreach (char c in s)
                hash = (hash ^ c) * 16777619;
            return hash.ToString("X8");
        }
    }

    public static string LoggingPath
    {
        get
        {
            return StartupPath;
        }
    }

    public static string LoggingFilenamePath
    {
        get
        {
            return Path.Combine(LocalAppDataFolder, "FenviLio.log");
        }
    }

    public static string BackupProtocolsPath
    {
        get
        {
            return Path.Combine(StartupPath, @"data\");
        }
    }

    public static string StartupPath
    {
        get
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }
    }

    /// <summary>
    /// Applies <paramref name="change"/> to the loaded pair list under the configuration's save lock, so a
    /// pair added by the UI thread is neither dropped from its snapshot nor changed underneath it. Does not
    /// save: the callers follow up with <see cref="Save(bool)"/> themselves.
    /// </summary>
    public static void MutatePairs(Action<BusinessLogic.SyncPairCollection> change)
    {
        if (change is null)
            return;
        lock (_saveGate)
        {
            // Settings is read under the lock, so a Load or Save that runs concurrently sees
            // either the old list or the new one. A missing settings object or pair list ignores
            // the change silently.
            BusinessLogic.SyncPairCollection? pairs = Settings?.Pairs;
            if (pairs is null)
                return;
            change(pairs);
            SettingsAreDirty = true;
        }
    }

    /// <summary>
    /// Records a pair that was deleted, so the merge with the file on disk before saving does not bring it back.
    /// </summary>
    public static void NotePairRemoved(Guid pairId)
    {
        lock (_saveGate)
        {
            _removedPairIds.Add(pairId);
        }
    }

    /// <summary>
    /// Merges whatever another process has written to the configuration file since this process's last write
    /// into the in-memory settings (see <c>ConfigMerge.Apply</c>), so saving it does not overwrite those runs'
    /// fresh state. Must run under the configuration lock, just before writing. A file that cannot be
    /// read here, and a merge that fails, are skipped: the save then writes this process's state as it is.
    /// </summary>
    private static void MergeFileIntoMemory(string targetPath)
    {
        try
        {
            if (Settings == null || string.IsNullOrEmpty(targetPath) || !File.Exists(targetPath))
                return;

            Settings onDisk;
            // FileShare.ReadWrite lets this read succeed while another process still holds the
            // file open for writing.
            using (var stream = new FileStream(targetPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(Settings));
                if (xmlSerializer.Deserialize(stream) is not Settings parsed)
                    return;
                onDisk = parsed;
            }

            // Only a file with the pairs schema carries pairs worth keeping.
            if (onDisk.PairsSchemaVersion < 1)
                return;

            // _removedPairIds is passed so that pairs deleted here are not restored from the copy
            // on disk.
            ConfigMerge.Apply(Settings, onDisk, _removedPairIds);
        }
        catch (Exception ex)
        {
            Logging.Internals.Log?.Warning($"Merging the configuration on disk before saving failed ({ex.Message}) - writing this process's state as it is.");
        }
    }

    /// <summary>
    /// Lets the next save go ahead even though the pair list in memory is empty while the file on disk still
    /// holds pairs. Call right before deleting the last pair on purpose; every other save keeps the guard,
    /// because an empty list there means the list never loaded, and saving it would erase the configuration.
    /// </summary>
    public static void ApproveEmptyPairList()
    {
        _emptyPairListApproved = true;
    }

    /// <summary>
    /// This returns true only for an empty, non-null list in memory, a file that held pairs, and no
    /// approval. A null pair list is let through.
    /// </summary>
    private static bool SaveWouldDropPairs()
    {
        if (_emptyPairListApproved)
            return false;
        if (Settings?.Pairs is null)
            return false; // with no pair list nothing of this shape gets written at all
        if (Settings.Pairs.Count > 0)
            return false;
        return _pairsInFile > 0;
    }

    /// <summary>
    /// Refuses a write of the configuration to its own file when this process runs under a test host and the
    /// configuration folder is the executing user's. A test run has to redirect the configuration folder first;
    /// a redirected folder saves normally.
    /// </summary>
    private static void RefuseToWriteTheUsersOwnConfigurationInATestRun()
    {
        if (RunsUnderTestHost == false)
            return;
        if (IsTheUsersOwnConfigurationFolder(LocalAppDataFolder) == false)
            return;

        throw new InvalidOperationException(
            $"A test run must not write the configuration of the executing user ('{ConfigFullPathFilenameForWriting}'). " +
            "Redirect the configuration folder before anything can save - see AppConfigRedirect in the test project.");
    }

    /// <summary>
    /// Recognizes a test host by its entry assembly or by loaded xunit assemblies, which are not shipped with
    /// the application itself. Best effort.
    /// </summary>
    private static bool DetectTestHost()
    {
        try
        {
            string? entry = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name;
            if (string.IsNullOrEmpty(entry) == false)
            {
                // The check matches the entry assembly first, then any loaded assembly whose name
                // starts with "xunit".
                if (entry.StartsWith("testhost", StringComparison.OrdinalIgnoreCase)
                    || entry.Contains("vstest", StringComparison.OrdinalIgnoreCase)
                    || entry.Contains("xunit", StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            foreach (System.Reflection.Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
            {
                string? name = loaded.GetName().Name;
                if (name is not null && name.StartsWith("xunit", StringComparison.OrdinalIgnoreCase))
                    return true;
            }
        }
        catch (Exception)
        {
            // Detection is a test-run safety net only; it must never break the application itself.
        }
        return false;
    }

    private static bool IsTheUsersOwnConfigurationFolder(string folder)
    {
        try
        {
            // The check compares full paths case-insensitively with a freshly built path, not with
            // the cached one, so a redirected cache no longer matches.
            return string.Equals(Path.GetFullPath(folder), Path.GetFullPath(BuildLocalAppDataFolder()), StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception)
        {
            return false;
        }
    }

    public static bool Save(bool forceSave = false)
    {
        // This runs outside the try block, so its exception reaches the caller instead of being
        // logged and reported through ErrorWhenSavingConfigCallback.
        RefuseToWriteTheUsersOwnConfigurationInATestRun();

        try
        {
            //After the removal nothing may write the configuration back (see ConfigurationRemoved)
            if (ConfigurationRemoved)
            {
                Logging.Internals.Log?.Info("Not saving settings: the configuration has been removed by the uninstall.");
                return false;
            }

            //Never write over a configuration that could not be read at startup: the in-memory copy is
            //defaults, and writing them now would destroy the user's own file.
            if (UnreadableConfiguration != null)
            {
                Logging.Internals.Log?.Warning($"Not saving settings: the configuration '{UnreadableConfiguration.Path}' could not be read at startup and is kept unchanged.");
                return false;
            }

            // The shortcut skips even the merge: a non-forced save with nothing changed never
            // touches the file, and it reports success.
            if (forceSave == false && SettingsAreDirty == false && Settings.Scheduling.Changed == false)
                return true;

            // This check runs before the lock is taken and before the merge. It compares the
            // in-memory list with the count seen at the last load or save, not with a fresh read
            // of the file.
            if (SaveWouldDropPairs())
            {
                Logging.Internals.Log?.Warning($"Not saving settings: the pair list in memory is empty while the configuration file holds {_pairsInFile} pair(s). " +
                    "Refusing to overwrite it (see AppConfig.ApproveEmptyPairList for an intentional removal).");
                return false;
            }

            lock (_saveGate)
            {
                string target = ConfigFullPathFilenameForWriting;
                Logging.Internals.Log?.Debug(string.Format("Saving settings to {0}", target));

                //Another instance of the application can hold the same configuration open; this lock excludes
                //all of them while the pair list is merged and written.
                using (ConfigFileLock.Acquire())
                {
                    //Whatever another process wrote to the file since this process's last one is not overwritten.
                    MergeFileIntoMemory(target);

                    // The temporary name carries the process id, so two instances saving at once
                    // never write into the same partial file. For process 1234 the copy is
                    // "<target>.1234.saving". It is fully written and flushed to disk before it
                    // replaces the configuration, so a crash mid-write leaves the previous file
                    // intact.
                    string tempPath = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.{1}.saving", target, Environment.ProcessId);
                    try
                    {
                        using (var lf = Shared.Lib.Base.FileEx.LockedFile.CreateTextFile(tempPath))
                        {
                            var xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(Settings));
                            xmlSerializer.Serialize(lf, Settings);
                            lf.Flush(flushToDisk: true);
                        }

                        ReplaceFile(tempPath, target);
                    }
                    catch
                    {
                        //The previous configuration is untouched in that case - drop the partial temporary copy.
                        try
                        {
                            if (File.Exists(tempPath))
                                File.Delete(tempPath);
                        }
                        catch
                        {
                        }
                        throw;
                    }
                    // The dirty flags and the pair baseline are reset only after the replace has
                    // succeeded. On failure the exception leaves them set, so the next save tries
                    // again and the empty-list guard still compares against the last count
                    // actually written.
                    SettingsAreDirty = false;
                    Settings.Scheduling.Changed = false;
                    // The count just written becomes the new baseline for SaveWouldDropPairs.
                    // Saving an empty list on purpose therefore sets it to 0, and later empty
                    // saves pass the guard without a new approval.
                    _pairsInFile = Settings?.Pairs?.Count ?? 0;
                    // The approval and the list of removed pair ids apply to one successful save
                    // only; they are cleared so a later save is guarded and merged normally again.
                    _emptyPairListApproved = false;
                    _removedPairIds.Clear();
                    return true;
                }
            }
        }
        catch (Exception ex)
        {
            Logging.Internals.Log?.Error("Saving the configuration failed", ex);
            try
            {
                ErrorWhenSavingConfigCallback?.Invoke(ex);
            }
            catch (Exception cbEx)
            {
                Logging.Internals.Log?.Error("Reporting the failed save of the configuration failed", cbEx);
            }
            return false;
        }
    }

    /// <summary>
    /// Whether the configuration has been removed by the uninstall, in this process or signalled by another one
    /// through the named event. Checked on every save: a background run with a loaded configuration must not
    /// write it back after the uninstall has cleaned up.
    /// </summary>
    public static bool ConfigurationRemoved
    {
        get
        {
            if (_configurationRemoved)
                return true;
            try
            {
                // TryOpenExisting only tests whether any process created the event. The handle
                // opened here is disposed at once; keeping the event alive is left to the process
                // that marked the removal.
                if (EventWaitHandle.TryOpenExisting(ConfigurationRemovedSignalName, out EventWaitHandle? signal))
                {
                    signal!.Dispose();
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
    }

    /// <summary>
    /// Marks the configuration as removed: in this process immediately and for other instances in the session
    /// via the named event, so a process that keeps running never writes the configuration back.
    /// </summary>
    public static void MarkConfigurationRemoved()
    {
        // The in-process flag is set before the signal is attempted, so even when the named event
        // cannot be created, this process still refuses to save.
        _configurationRemoved = true;
        try
        {
            // The created handle is stored in a static field and never closed. That keeps the
            // named event alive for as long as this process runs, and other instances see the
            // removal only during that time. The ??= prevents a second handle on repeated calls.
            _configurationRemovedSignal ??= new EventWaitHandle(false, EventResetMode.ManualReset, ConfigurationRemovedSignalName);
        }
        catch (Exception ex)
        {
            Logging.Internals.Log?.Warning($"The removal of the configuration could not be signalled to other instances: {ex.Message}");
        }
    }

    /// <summary>Session-local name of the event that signals the removal - see ConfigurationRemoved.</summary>
    private static string ConfigurationRemovedSignalName
    {
        get
        {
            // The folder path is made absolute and upper-cased before hashing, so differently
            // cased spellings of the same folder give the same event name. The "Local\" prefix
            // limits the event to the current session.
            return "Local\\FenviLio.ConfigurationRemoved." + StableHash(Path.GetFullPath(LocalAppDataFolder).ToUpperInvariant());
        }
    }

    /// <summary>
    /// Replaces the configuration file with the temporary copy. Retries the short transient lock windows that
    /// another process accessing the file can cause, and for any other failure falls back to an overwrite move.
    /// </summary>
    private static void ReplaceFile(string tempPath, string targetPath)
    {
        const int attempts = 5;
        // The loop has no exit condition of its own; it ends through a return or an exception
        // escaping on the last attempt.
        for (int attempt = 1; ; attempt++)
        {
            try
            {
                if (File.Exists(targetPath))
                {
                    // File.Replace is used while the target exists, so the configuration swaps to
                    // the new content in one step rather than being deleted and recreated. With a
                    // null backup name no backup copy is kept.
                    File.Replace(tempPath, targetPath, null);
                }
                else
                {
                    File.Move(tempPath, targetPath, overwrite: true);
                }
                return;
            }
            catch (IOException) when (attempt < attempts)
            {
            }
            catch (UnauthorizedAccessException) when (attempt < attempts)
            {
            }
            catch (Exception ex) when (attempt < attempts)
            {
                Logging.Internals.Log?.Debug($"File.Replace for the configuration failed, moving instead: {ex.Message}");
                File.Move(tempPath, targetPath, overwrite: true);
                return;
            }
            // The wait grows linearly with the attempt number.
            System.Threading.Thread.Sleep(40 * attempt);
        }
    }

    public static bool Load()
    {
        //Load settings from file
        string? target = null;
        try
        {
            // This is cleared on every load, so a later successful load does not leave a stale
            // unreadable marker behind. UnreadableConfiguration is a separate property and is not
            // cleared here.
            _unreadableConfigurationFound = null;

            target = ConfigFullPathFilenameForReading;
            if (target == null)
            {
                Logging.Internals.Log?.Debug(string.Format("Config file does not exist"));
                return (false);
            }

            Logging.Internals.Log?.Debug(string.Format("Loading settings from {0}", target));

            if (Shared.Lib.Base.FileEx.LockedFile.WaitForFileToRead(target))
            {
                using (var stream = new FileStream(target, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(Settings));
                    // Settings is replaced as a whole object. References to the old instance that
                    // other code still holds no longer see the values in the file.
                    Settings = (Settings)xmlSerializer.Deserialize(stream)!;
                }
                // This records how many pairs the file held, the baseline that SaveWouldDropPairs
                // protects.
                _pairsInFile = Settings?.Pairs?.Count ?? 0;
                _emptyPairListApproved = false;
                return true;
            }

            // This point is reached only when the file did not become readable in time. It is
            // recorded like a parse failure, but Load still returns false.
            NoteUnreadableConfiguration(target, "the file could not be opened for reading");
        }
        catch (Exception ex)
        {
            Logging.Internals.Log?.Error($"Reading the configuration from '{target ?? "?"}' failed", ex);
            NoteUnreadableConfiguration(target, ex.Message);
            return false;
        }
        return false;
    }

    /// <summary>
    /// The configuration that existed but could not be read at startup; the startup asks before it is replaced.
    /// </summary>
    /// <returns>The unreadable configuration, or <c>null</c> when the configuration could be read; the startup flow
    /// decides whether to keep it or to replace it with type-appropriate defaults.</returns>
    public static UnreadableConfigurationFile? UnreadableConfiguration { get; private set; }

    /// <summary>
    /// The user agreed to start from the type-appropriate defaults: takes the kept configuration's place and saves
    /// the defaults that the caller reset in place of the unreadable ones.
    /// </summary>
    public static bool ReplaceUnreadableConfiguration()
    {
        // The marker is cleared before saving, otherwise Save would refuse this write too. When
        // the save fails afterwards, the marker stays cleared.
        UnreadableConfiguration = null;
        return Save(forceSave: true);
    }

    /// <summary>
    /// Keeps the unreadable configuration aside before it is going to be replaced by defaults, and notes it for the
    /// startup flow.
    /// </summary>
    private static void NoteUnreadableConfiguration(string? configPath, string? reason)
    {
        try
        {
            // A missing or zero-length file is not recorded as unreadable. Init then treats it
            // like a missing file and may write the defaults over it.
            if (string.IsNullOrEmpty(configPath) || File.Exists(configPath) == false || new FileInfo(configPath).Length == 0)
                return;
            _unreadableConfigurationFound = new UnreadableConfigurationFile(configPath, KeepUnreadableConfigurationAside(configPath, reason));
        }
        catch (Exception ex)
        {
            Logging.Internals.Log?.Error("Noting the unreadable configuration failed", ex);
        }
    }

    /// <summary>
    /// Keeps a copy of an unreadable configuration (earlier format version, edited by hand, truncated) before it gets
    /// replaced by defaults.
    /// </summary>
    /// <returns>The path of the kept copy, or null when there was nothing to keep.</returns>
    private static string? KeepUnreadableConfigurationAside(string? configPath, string? reason)
    {
        try
        {
            if (string.IsNullOrEmpty(configPath) || File.Exists(configPath) == false)
                return null;
            if (new FileInfo(configPath).Length == 0)
                return null;

            // The copy's name is stamped to the second with the local time (yyyyMMdd_HHmmss). A
            // copy with the same stamp is kept and reused rather than overwritten.
            string stampedPath = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.{1:yyyyMMdd_HHmmss}.bak", configPath, DateTime.Now);
            if (File.Exists(stampedPath))
                return stampedPath;

            File.Copy(configPath, stampedPath, overwrite: false);
            Logging.Internals.Log?.Error($"The configuration could not be read ({reason}). A copy of it was kept at '{stampedPath}'.");
            return stampedPath;
        }
        catch (Exception ex)
        {
            Logging.Internals.Log?.Error("Keeping the unreadable configuration aside failed", ex);
            return null;
        }
    }

    /// <summary>
    /// Reloads the configuration from disk while keeping the pair list of this process.
    /// </summary>
    public static bool ReloadKeepingPairs()
    {
        // The pair list is taken before Load replaces Settings. When loading fails, the settings
        // in memory are left as they were.
        var currentPairs = Settings.Pairs;
        if (Load() == false)
            return false;
        // The pair count baseline set by Load reflects the file, not the list put back here.
        Settings.Pairs = currentPairs;
        return true;
    }

    /// <summary>
    /// Reads the two logging preferences from the configuration file on its own, without deserializing the
    /// whole configuration. Must not touch <see cref="Settings"/>. Falls back to the defaults when the file is
    /// missing or unreadable.
    /// </summary>
    public static (bool Enabled, int Level) ReadLoggingPreferences()
    {
        var fallback = new Settings();
        bool enabled = fallback.AppSysLogEnabled;
        int level = fallback.AppSysLogLevel;
        try
        {
            string? path = ConfigFullPathFilenameForReading;
            if (path == null)
                return (enabled, level);

            var readerSettings = new System.Xml.XmlReaderSettings()
            {
                IgnoreComments = true,
                IgnoreWhitespace = true,
                IgnoreProcessingInstructions = true,
                DtdProcessing = System.Xml.DtdProcessing.Prohibit,
                XmlResolver = null
            };
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = System.Xml.XmlReader.Create(stream, readerSettings))
            {
                bool enabledFound = false;
                bool levelFound = false;
                // The loop stops as soon as both values are found. A value that does not parse
                // counts as not found, so a later element with the same name at depth 1 can still
                // supply it.
                while ((enabledFound == false || levelFound == false) && reader.Read())
                {
                    // Only the root element's own children - the nested child objects also carry these element names.
                    if (reader.NodeType != System.Xml.XmlNodeType.Element || reader.Depth != 1)
                        continue;
                    if (enabledFound == false && reader.LocalName == nameof(Settings.AppSysLogEnabled))
                    {
                        // ReadString stops on the end tag, so the next Read reaches the sibling directly after it
                        // (the two elements are adjacent in the file).
                        enabledFound = bool.TryParse(reader.ReadString().Trim(), out bool value);
                        if (enabledFound)
                            enabled = value;
                    }
                    else if (levelFound == false && reader.LocalName == nameof(Settings.AppSysLogLevel))
                    {
                        levelFound = int.TryParse(reader.ReadString().Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int value);
                        if (levelFound)
                            level = value;
                    }
                }
            }

            return (enabled, level);
        }
        catch (Exception)
        {
            // A missing or unreadable configuration must not keep the application from starting.
            return (fallback.AppSysLogEnabled, fallback.AppSysLogLevel);
        }
    }

    public static string? ConfigFullPathFilenameForWriting
    {
        get
        {
            return Shared.Lib.Base.FileEx.FileOps.PathCombine(AppConfig.LocalAppDataFolder, "FenviLio.cfg");
        }
    }

    public static string? ConfigFullPathFilenameForReading
    {
        get
        {
            // The per-user folder takes precedence. The startup folder is only a fallback for
            // reading; saving always goes to the per-user folder.
            if (Shared.Lib.Base.FileEx.FileOps.Exists(ConfigFullPathFilenameForWriting) == true)
                return (ConfigFullPathFilenameForWriting);
            //Try to check config file in startup directory. This file should not exist anymore.
            if (Shared.Lib.Base.FileEx.FileOps.Exists(Shared.Lib.Base.FileEx.FileOps.PathCombine(StartupPath, "FenviLio.cfg")) == true)
                return (Shared.Lib.Base.FileEx.FileOps.PathCombine(StartupPath, "FenviLio.cfg"));
            return null;
        }
    }

    private static string LocalAppDataFolder 
	{ 
        get 
        {
            // The folder is resolved once and cached for the rest of the process. Tests that
            // redirect the folder have to do it before the first access.
            if (_workingFolderAtStartup == null)
                _workingFolderAtStartup = BuildLocalAppDataFolder();

            return _workingFolderAtStartup;
        }
	}

    private static string BuildLocalAppDataFolder()
    {
        string proglocalappdatapath = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        proglocalappdatapath = Shared.Lib.Base.FileEx.FileOps.PathCombine(proglocalappdatapath, string.Format("\\{0}\\{1}\\", "OO Software", "OO AutoBackup"));
        // The path always ends in a backslash, so appending a file name to it yields a path inside
        // the folder.
        if (proglocalappdatapath.Substring(proglocalappdatapath.Length - 1) != "\\")
        {
            proglocalappdatapath = Shared.Lib.Base.FileEx.FileOps.PathCombine(proglocalappdatapath, "\\");
        }
        return proglocalappdatapath;
    }

    public static void UpdateRestoreToPath(string? path)
    {
        if (string.IsNullOrEmpty(path))
            return;
        if (RestoreTo?.Path != path)
        {
            RestoreTo = new DataStructures.DrivePath(path);
        }

    }

    public static void UpdateRestoreFromPath(string? path)
    {
        if (string.IsNullOrEmpty(path))
            return;
        if (RestoreFrom?.Path != path)
        {
            RestoreFrom = new DataStructures.DrivePath(path);
        }

    }

    public static bool IsTargetPathValid
    {
        get
        {
            return Shared.Lib.Base.FileEx.FileOps.IsPathValid(Settings.Target.Path);
        }
    }

    public static bool IsTargetPathEmpty
    {
        get
        {
            return String.IsNullOrEmpty(Settings.Target.Path);
        }
    }

    public static bool IsLastTargetUsedPathEmpty
    {
        get
        {
            return String.IsNullOrEmpty(Settings.LastTargetUsed?.Path);
        }
    }

    #region Not supported
    public static DataStructures.DrivePath? RestoreFrom { get; set; } = null;
    public static DataStructures.DrivePath? RestoreTo { get; set; } = null;
    public static string TaskSchedulerDescription { get; set; } = string.Empty;
    #endregion

    public static bool StartInBackground { get; set; } = false;

    public static string? UpdateStagingFolder
    {
        get
        {
            return System.IO.Path.Combine(LocalAppDataFolder, "staging");
        }
    }

    /// <summary>
    /// Recovery folder of the bundle repair.
    /// </summary>
    public static string? BundleRepairFolder
    {
        get
        {
            return System.IO.Path.Combine(LocalAppDataFolder, "bundle-repair");
        }
    }

    /// <summary>
    /// State file of the runtime bundle on this machine.
    /// </summary>
    public static string? BundleStateFilePath
    {
        get
        {
            return System.IO.Path.Combine(LocalAppDataFolder, "bundle.state");
        }
    }

    public static DataStructures.AllBackupSetsList AllBackupSetsList { get; set; } = new DataStructures.AllBackupSetsList();
    public static readonly BusinessLogic.BackupJobCollection RestoreJobs = new BusinessLogic.BackupJobCollection();

    /// <summary>
    /// Recalculate all backups after a setting was changed that could affect the current backups.
    /// </summary>
    public static void ResetAllBackups()
    {
        //Reset AllBackupSets - must be done first
        AllBackupSetsList.Reset();
        //Reset every backup job
        foreach (var task in Settings.BackupJobs)
        {
            task.GetAllBackups();
        }
    }

    /// <summary>
    /// HACK: typically used when getting the list of backups available for restore.
    /// </summary>
    /// <param name="path"></param>
    public static void SetTargetPathTemporarily(string path)
    {
        Settings.Target = new DataStructures.DrivePath(path);
        //Update target of all tasks
        foreach (var task in Settings.BackupJobs)
        {
            // Jobs that already point at the new path keep their own DrivePath instance. The
            // others share the single Settings.Target instance.
            if (task.Target.Path != Settings.Target.Path)
            {
                task.Target = Settings.Target;
            }
        }
        //Recalculate all backups using this new Target
        ResetAllBackups();
        // The temporary target is saved at once with forceSave.
        Save(true);
    }

    #endregion 

    /// <summary>
    /// Moves the legacy sync pairs and backup jobs into the unified pair list, once.
    /// </summary>
    public static bool MigrateToUnifiedPairs()
    {
        try
        {
            if (Settings == null)
                return false;

            if (Settings.PairsSchemaVersion >= 1)
                return false;

            Settings.Pairs = BuildUnifiedPairs(Settings);
            Settings.PairsSchemaVersion = 1;
            // A refused or failed save rolls the version back, but Settings.Pairs keeps the
            // unified list built above. The retry on the next start only happens for a process
            // that loads the file again.
            if (!Save(forceSave: true))
            {
                // Leave the version unset so the migration is retried on the next start instead of being marked as done.
                Settings.PairsSchemaVersion = 0;
                return false;
            }

            Logging.Internals.Log?.Debug($"Migrated {Settings.Pairs.Count} legacy item(s) into the unified Pairs collection.");
            return true;
        }
        catch (Exception ex)
        {
            Logging.Internals.Log?.Error("MigrateToUnifiedPairs", ex);
            if (Settings != null)
                Settings.PairsSchemaVersion = 0;
            return false;
        }
    }

    /// <summary>
    /// Moves the scheduling into the process, once: enabled backup pairs get the hourly cadence.
    /// </summary>
    public static bool MigrateSchedulingToInProcess()
    {
        try
        {
            if (Settings == null)
                return false;

            if (Settings.SchedulingSchemaVersion >= 1)
                return false;

            int migrated = ApplyHourlyCadenceToBackupPairs(Settings);

            Settings.SchedulingSchemaVersion = 1;
            if (!Save(forceSave: true))
            {
                // Leave the version unset so the migration is retried on the next start instead of being marked as done.
                Settings.SchedulingSchemaVersion = 0;
                return false;
            }

            if (migrated > 0)
            {
                Settings.Scheduling.Migrated = true;
                Logging.Internals.Log?.Debug($"Scheduling migration: {migrated} backup pair(s) set to hourly cadence.");
            }
            return true;
        }
        catch (Exception ex)
        {
            Logging.Internals.Log?.Error("MigrateSchedulingToInProcess", ex);
            if (Settings != null)
                Settings.SchedulingSchemaVersion = 0;
            return false;
        }
    }

    /// <summary>
    /// Versioned migration of the settings scope: the recorded destination state and the cloud folder inclusion
    /// move from app-wide settings to the pairs (schema version 1), and the defaults for new pairs are seeded
    /// from the former global settings (schema version 2).
    /// </summary>
    public static bool MigrateSettingsScope()
    {
        try
        {
            if (Settings == null)
                return false;

            if (Settings.SettingsScopeSchemaVersion >= SettingsScopeSchemaCurrent)
                return false;

            int scopeVersion = Settings.SettingsScopeSchemaVersion;
            // Both counters stay 0 when the file is already at scope version 1 or above; they feed
            // only the log lines below.
            int usesRecorded = 0, includedCloudFolders = 0;
            if (scopeVersion < 1)
            {
                // Settings written before this migration carry the blanket switches themselves; their pairs inherit them.
                usesRecorded = ApplyRecordedDestinationStateToPairs(Settings);
                includedCloudFolders = ApplyCloudFolderInclusionToPairs(Settings);
            }
            // && short-circuits, so seeding runs only for files below scope version 2. A file
            // already at version 1 skips the per-pair steps above and gets only the seeding.
            bool defaultsSeeded = scopeVersion < 2 && SeedPairDefaultsFromLegacyGlobals(Settings);

            Settings.SettingsScopeSchemaVersion = SettingsScopeSchemaCurrent;
            if (!Save(forceSave: true))
            {
                // Leave the version unset so the migration is retried on the next start instead of being marked as done.
                Settings.SettingsScopeSchemaVersion = scopeVersion;
                return false;
            }

            if (usesRecorded > 0)
                Logging.Internals.Log?.Info($"Settings scope migration: 'use recorded destination state' taken over by {usesRecorded} pair(s).");
            if (includedCloudFolders > 0)
                Logging.Internals.Log?.Info($"Settings scope migration: 'include cloud folders' taken over by {includedCloudFolders} pair(s).");
            if (defaultsSeeded)
                Logging.Internals.Log?.Info("Settings scope migration: defaults for new pairs seeded from the former global settings.");
            return true;
        }
        catch (Exception ex)
        {
            Logging.Internals.Log?.Error("MigrateSettingsScope", ex);
            if (Settings != null)
                Settings.SettingsScopeSchemaVersion = 0;
            return false;
        }
    }

    /// <summary>
    /// Seeds the defaults for new pairs from the legacy global flags, so newly created pairs keep the global setting
    /// they replace. Returns whether anything changed.
    /// </summary>
    public static bool SeedPairDefaultsFromLegacyGlobals(Settings settings)
    {
        if (settings == null)
            return false;

        settings.Defaults ??= new PairDefaults();

        bool skipHidden = !settings.CopyHiddenFiles;
        bool skipSystem = !settings.CopySystemFiles;
        // A missing CloudFolders section counts as excluded, because null == false is false.
        bool includeCloudFolders = (settings.CloudFolders?.ExcludeOneDriveFolders == false);
        // The flag reports a change only when one of the three values differs from what Defaults
        // already held. A Defaults object that was just created counts as changed only if its own
        // initial values differ.
        bool changed = settings.Defaults.SkipHidden != skipHidden || settings.Defaults.SkipSystem != skipSystem || settings.Defaults.IncludeCloudFolders != includeCloudFolders;
        settings.Defaults.SkipHidden = skipHidden;
        settings.Defaults.SkipSystem = skipSystem;
        settings.Defaults.IncludeCloudFolders = includeCloudFolders;
        return changed;
    }

    /// <summary>
    /// The 'use recorded destination state' switch becomes a per-pair setting: when the global switch was off,
    /// the pairs that use it are switched off too. With the switch on, nothing changes.
    /// </summary>
    public static int ApplyRecordedDestinationStateToPairs(Settings settings)
    {
        if (settings?.Pairs == null)
            return 0;

        bool globallyRecorded = settings.UseRecordedDestinationStateForBackups;
        // This only ever switches pairs off. With the global switch on, the per-pair values are
        // left exactly as stored.
        if (globallyRecorded)
            return 0; // the pairs already follow the default

        int updated = 0;
        foreach (var pair in settings.Pairs)
        {
            if (pair is not null && pair.UseRecordedDestinationState)
            {
                pair.UseRecordedDestinationState = false;
                updated++;
            }
        }
        return updated;
    }

    /// <summary>
    /// The cloud folder inclusion becomes a per-pair setting: when cloud folders were not excluded globally, every
    /// pair includes them. Otherwise nothing changes.
    /// </summary>
    public static int ApplyCloudFolderInclusionToPairs(Settings settings)
    {
        if (settings?.Pairs == null)
            return 0;

        // This only ever switches inclusion on, and only when a CloudFolders section exists and
        // does not exclude.
        if (settings.CloudFolders == null || settings.CloudFolders.ExcludeOneDriveFolders)
            return 0; // nothing recorded, or excluded is also the pair default

        int updated = 0;
        foreach (var pair in settings.Pairs)
        {
            if (pair is not null && !pair.IncludeCloudFolders)
            {
                pair.IncludeCloudFolders = true;
                updated++;
            }
        }
        return updated;
    }

    /// <summary>
    /// Enabled backup pairs with a schedule that is not hourly are set to the hourly cadence; a missing minutes
    /// interval becomes 60 and the next run is recalculated.
    /// </summary>
    public static int ApplyHourlyCadenceToBackupPairs(Settings settings)
    {
        int updated = 0;
        if (settings?.Pairs == null)
            return 0;

        foreach (var pair in settings.Pairs)
        {
            if (pair is null)
                continue;
            if (!pair.IsBackupMode)
                continue;
            if (pair.Schedule == null)
                continue;
            // Disabled schedules and schedules already hourly are left untouched. A positive
            // IntervalMinutes is kept as it is, so an hourly cadence can carry an interval other
            // than 60.
            if (pair.Schedule.Enabled
                && pair.Schedule.Recurrence != Engines.Scheduling.RecurrencePattern.Hourly)
            {
                pair.Schedule.Recurrence = Engines.Scheduling.RecurrencePattern.Hourly;
                if (pair.Schedule.IntervalMinutes <= 0)
                    pair.Schedule.IntervalMinutes = 60;
                // Clearing NextRun makes the scheduler compute the next run afresh from the new
                // cadence.
                pair.Schedule.NextRun = null;
                updated++;
            }
        }
        return updated;
    }

    /// <summary>
    /// Builds the unified pair list from the two legacy collections in <paramref name="settings"/>.
    /// </summary>
    public static BusinessLogic.SyncPairCollection BuildUnifiedPairs(Settings settings)
    {
        var pairs = new BusinessLogic.SyncPairCollection();
        if (settings == null)
            return pairs;

        if (settings.SyncPairs != null)
        {
            foreach (var sp in settings.SyncPairs)
            {
                if (sp is null)
                    continue;
                // Every legacy sync pair is enabled during migration, whatever its previous
                // Enabled value. The same instances are reused, not copied.
                sp.Enabled = true;
                pairs.Add(sp);
            }
        }

        if (settings.BackupJobs != null && settings.BackupJobs.Count > 0)
        {
            // Without a target root, every migrated backup pair gets an empty destination; see
            // BuildMigrationDestination.
            string targetRoot = settings.Target?.Path ?? "";
            var usedDestinations = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var task in settings.BackupJobs)
            {
                if (task is null)
                    continue;

                string displayName = BusinessLogic.DefaultBackupFolders.GetDisplayName(task.Source ?? "");
                if (string.IsNullOrWhiteSpace(displayName))
                    displayName = task.Source ?? "";

                var pair = new BusinessLogic.SyncPair
                {
                    Name = displayName,
                    SyncMode = BusinessLogic.SyncPair.SyncModeEnum.Backup,
                    Source = new DataStructures.DrivePath(task.Source ?? ""),
                    Destination = new DataStructures.DrivePath(BuildMigrationDestination(targetRoot, displayName, usedDestinations)),
                    IncludeSubfolders = task.IncludeSubfolders,
                    Enabled = task.Enabled,
                    Comment = task.Comment ?? "",
                    SkipHidden = !settings.CopyHiddenFiles,
                    SkipSystem = !settings.CopySystemFiles,
                    MinFileSize = settings.MinFileSize,
                    MaxFileSize = settings.MaxFileSize
                };

                // defensive copy: unified pair list must not alias the legacy backup job's collection
                if (task.FileGroupIDs != null)
                    pair.FileGroupIDs = new List<Guid>(task.FileGroupIDs);

                // The legacy job's ID is carried over, so per-pair data keyed by the ID, such as
                // GetSyncBaselineDbPath, stays attached to the migrated pair.
                pair.ID = task.ID;
                pair.DateCreated = task.DateCreated;
                pair.DateLastModified = task.DateLastModified;
                pair.DateLastRun = task.DateLastRun;

                pairs.Add(pair);
            }
        }

        return pairs;
    }

    static string BuildMigrationDestination(string targetRoot, string? name, HashSet<string> usedDestinations)
    {
        if (string.IsNullOrEmpty(targetRoot))
            return "";
        // The name is made safe for one folder level. A name that is empty after trimming falls
        // back to "Backup" and then takes part in the same numbering.
        string safeName = SanitizeFolderName(name);
        if (string.IsNullOrEmpty(safeName))
            safeName = "Backup";
        string destination = Path.Combine(targetRoot, safeName);
        string candidate = destination;
        int n = 2;
        // Duplicate names get numbered suffixes, compared case-insensitively. With root "D:\B" and
        // two jobs named "Photos", the first gets "D:\B\Photos" and the second "D:\B\Photos (2)".
        while (usedDestinations.Contains(candidate))
            candidate = $"{destination} ({n++})";
        usedDestinations.Add(candidate);
        return candidate;
    }

    static string SanitizeFolderName(string? name)
    {
        if (string.IsNullOrEmpty(name))
            return "";
        // Each character that is invalid in a file name becomes '_', so "a/b" turns into "a_b".
        // The trim runs afterwards, so surrounding spaces are removed but replaced characters
        // stay.
        foreach (char c in Path.GetInvalidFileNameChars())
            name = name.Replace(c, '_');
        return name.Trim();
    }
}
