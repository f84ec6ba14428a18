using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.DataStructures;
using MelsaRa.AutoBackup.LibEngine.Engines;
using MelsaRa.AutoBackup.LibEngine.Windows;
using MelsaRa.License.SharedLib.Data;
using MelsaRa.Shared.Lib.Base.Logging;
using MelsaRa.Shared.Lib.Base.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace MelsaRa.AutoBackup.LibEngine;

/// <summary>
/// One entry of the activity log.
/// </summary>
[Serializable]
public class ActivityEntry
{
    public DateTime When { get; set; }

    public string Kind { get; set; } = "";

    public string Text { get; set; } = "";
}

/// <summary>
/// A saved backup destination (local folder or S3).
/// One entry per destination, maintained in a combo box next to the textbox.
/// </summary>
[Serializable]
public class BackupDestinationEntry
{
    /// <summary>Unique id — the combo box item display text can change; this stays stable.</summary>
    public string Id { get; set; } = Guid.NewGuid().ToString();

    /// <summary>Display name in the combo box.</summary>
    public string Name { get; set; } = "";

    /// <summary>Local path or the destination in display form.</summary>
    public string Path { get; set; } = "";

    /// <summary>"LocalFolder" or "S3".</summary>
    public string Type { get; set; } = "LocalFolder";

    /// <summary>S3 only: region (e.g. eu-central-1); empty if custom endpoint or unknown.</summary>
    public string Region { get; set; } = "";

    /// <summary>S3 only: bucket prefix, empty if not used.</summary>
    public string Prefix { get; set; } = "";

    /// <summary>S3 only: true = HTTPS, false = HTTP.</summary>
    public bool UseSsl { get; set; } = true;
}

/// <summary>
/// Represents a Settings object.
/// </summary>
[XmlRoot("Settings", Namespace = "https://www.oo-software.com")]
public class Settings : IGeneralSettings, ILogSettings
{
    /// <summary>
    /// A minimum size given in the settings file
    /// </summary>
    public long MinFileSize { get; set; } = 0;

    /// <summary>
    /// A maximum size given in the settings file
    /// </summary>
    public long MaxFileSize { get; set; } = 0;

    /// <summary>
    /// Whether a checksum is to be used to compare files
    /// </summary>
    public bool UseChecksum { get; set; } = false;

    /// <summary>
    /// Whether a subfolder is to be created in the target folder for each copy operation
    /// </summary>
    public bool CreateSubfolderForEachBackup { get; set; } = false;

    /// <summary>
    /// Whether existing files in the target folder are to be overwritten
    /// </summary>
    public bool OverwriteExistingFile { get; set; } = false;

    /// <summary>
    /// Whether free space is to be ignored
    /// </summary>
    public bool IgnoreFreeSpaceOnTarget { get; set; } = false;

    /// <summary>
    /// Whether empty folders are to be created on the target
    /// </summary>
    public bool CreateEmptyFolders { get; set; } = false;

    /// <summary>
    /// Whether empty backups are to be created on target
    /// </summary>
    public bool CreateEmptyBackups { get; set; } = false;

    /// <summary>
    /// whether hidden files are to be backed up
    /// </summary>
    public bool CopyHiddenFiles { get; set; } = false;

    /// <summary>
    /// Whether system files are to be backed up
    /// </summary>
    public bool CopySystemFiles { get; set; } = false;

    /// <summary>
    /// Removed. The property survives so a settings file that still contains the element loads cleanly;
    /// it is never written and nothing reads its value.
    /// </summary>
    public bool RaiseErrorForLockedFiles
    {
        // Always reads false and ignores writes, so an old file still loads.
        get => false;
        set { }
    }

    /// <summary>
    /// XmlSerializer calls ShouldSerializeX by name, so the element is never written.
    /// </summary>
    public bool ShouldSerializeRaiseErrorForLockedFiles() => false;

    /// <summary>Newest first; capped so the settings file stays small.</summary>
    public void AddActivity(string kind, string text, DateTime when)
    {
        // A file without the element can leave the list null after loading.
        ActivityLog ??= [];

        // Newest first: a new entry goes to index 0 and the oldest fall off the end; with 40
        // entries the 41st insert drops the last one.
        ActivityLog.Insert(0, new ActivityEntry { When = when, Kind = kind ?? "", Text = text ?? "" });

        if (ActivityLog.Count > MaxActivityEntries)
            ActivityLog.RemoveRange(MaxActivityEntries, ActivityLog.Count - MaxActivityEntries);
    }

    /// <summary>
    /// Schema version of the pair lists. Below 1, the older BackupJobs/SyncPairs lists are serialized.
    /// </summary>
    public int PairsSchemaVersion { get; set; } = 0;

    /// <summary>
    /// True once the retired scheduled tasks have been removed.
    /// </summary>
    public bool LegacyScheduledTasksRemoved { get; set; } = false;

    /// <summary>
    /// Schema version of the recorded scheduling state.
    /// </summary>
    public int SchedulingSchemaVersion { get; set; } = 0;

    /// <summary>
    /// Schema version of the settings scope.
    /// </summary>
    public int SettingsScopeSchemaVersion { get; set; } = 0;

    /// <summary>
    /// Version of the excluded file object defaults.
    /// </summary>
    public int ExcludedFileObjectsDefaultVersion { get; set; } = 0;

    /// <summary>
    /// BackupJobs and SyncPairs remain readable so that older files load; from PairsSchemaVersion 1
    /// on, only Pairs is written.
    /// </summary>
    [XmlArrayItem("Job")]
    public BusinessLogic.BackupJobCollection BackupJobs { get; set; } = [];

    [XmlArray("SyncPairs")]
    [XmlArrayItem("SyncPair")]
    public BusinessLogic.SyncPairCollection SyncPairs { get; set; } = [];

    /// <summary>
    /// The single pair list for backup and sync pairs.
    /// </summary>
    [XmlArray("Pairs")]
    [XmlArrayItem("Pair")]
    public SyncPairCollection Pairs { get; set; } = [];

    /// <summary>
    /// The older lists are only serialized below pair schema version 1.
    /// </summary>
    public bool ShouldSerializeBackupJobs() => PairsSchemaVersion < 1;
    public bool ShouldSerializeSyncPairs() => PairsSchemaVersion < 1;

    /// <summary>Last actions, newest first.</summary>
    [XmlArray("ActivityLog")]
    [XmlArrayItem("Entry")]
    public List<ActivityEntry> ActivityLog { get; set; } = [];

    /// <summary>
    /// MinValue means no protection start has been recorded.
    /// </summary>
    public DateTime ProtectionSince { get; set; } = DateTime.MinValue;

    /// <summary>Excluded file objects.</summary>
    [XmlArrayItem("ExcludedFileObject")]
    [XmlArray("ExcludedFileObjects")]
    public ExcludedFileObjectCollection ExcludedFileObjects { get; set; } = [];

    /// <summary>File groups.</summary>
    [XmlArrayItem("FileGroupObject")]
    [XmlArray("FileGroupObjects")]
    public FileGroupCollection FileGroupObjects { get; set; } = [];

    public bool AppLogEnabled { get; set; } = true;
    /// <summary>
    /// Kept as a plain number; its mapping to log levels is done by the logging code.
    /// </summary>
    public int AppSysLogLevel { get; set; } = 20;
    public bool AppSysLogEnabled { get; set; }

    /// <summary>
    /// The display language, e.g. "de" or "fr" (two-letter codes). Empty means the OS language.
    /// </summary>
    public string Language { get; set; } = "";
    /// <summary>
    /// A file without Defaults keeps this new instance, because XmlSerializer only replaces
    /// properties present in the XML.
    /// </summary>
    public PairDefaults Defaults { get; set; } = new();
    /// <summary>
    /// How finished runs are announced by balloon tips of the tray icon.
    /// </summary>
    public TrayNotificationLevel TrayNotifications { get; set; } = TrayNotificationLevel.ProblemsOnly;

    /// <summary>
    /// Whether closing the window moves the program into the tray instead of closing it.
    /// </summary>
    public bool StayResidentInTray { get; set; } = true;

    /// <summary>
    /// Minutes; default is one minute after start.
    /// </summary>
    public int StartupDelayMinutes { get; set; } = 1;

    public bool AnnounceStartupRun { get; set; } = true;

    /// <summary>Backup destinations the user saved; persisted across restarts.</summary>
    [XmlArray("BackupDestinations")]
    [XmlArrayItem("Destination")]
    public List<BackupDestinationEntry> BackupDestinations { get; set; } = [];

    /// <summary>
    /// Target starts as an empty DrivePath, so the getter never returns null for a new Settings.
    /// </summary>
    private DrivePath _Target = new();

    public Statistics Statistics { get; set; } = new Statistics();

    public Scheduling Scheduling { get; set; } = new Scheduling();
    public string WindowPlacement { get; set; } = "";

    public CloudFolderCollection CloudFolders { get; set; } = [];

    public UpdateCheck UpdateCheck { get; set; } = new UpdateCheck();

    public AppViewModeEnum AppViewMode { get; set; } = AppViewModeEnum.system;
    /// <summary>
    /// The two enums are cast by numeric value, so their members must stay in the same order.
    /// </summary>
    SettingsBase.AppViewModeEnum IGeneralSettings.AppViewMode
    {
        get => (SettingsBase.AppViewModeEnum)AppViewMode;
        set => AppViewMode = (AppViewModeEnum)value;
    }

    /// <summary>
    /// Must stay equal to the merge cap so that a merged save never keeps more entries than
    /// AddActivity would.
    /// </summary>
    private const int MaxActivityEntries = 40;

    /// <summary>
    /// How many entries the activity log keeps; the merge of concurrent saves (<see cref="ConfigMerge"/>) uses the same capacity.
    /// </summary>
    internal const int MaxActivityEntriesForMerge = MaxActivityEntries;

    bool ILogSettings.LogEnabled
    {
        get => AppLogEnabled;
        set => AppLogEnabled = value;
    }

    /// <summary>
    /// Always true: this application always offers the diagnostic log.
    /// </summary>
    bool ILogSettings.HasDiagnosticLog => true;

    bool ILogSettings.DiagnosticLogEnabled
    {
        get => AppSysLogEnabled;
        set => AppSysLogEnabled = value;
    }

    /// <summary>
    /// The folder holding the log file.
    /// </summary>
    string ILogSettings.DiagnosticLogLocation => Path.GetDirectoryName(AppConfig.LoggingFilenamePath)!;

    /// <summary>
    /// How the engine runs resident.
    /// </summary>
    public Windows.AutostartMode AutostartMode { get; set; }

    /// <summary>True once the machine has been set up for the current autostart mode.</summary>
    public bool AutostartConfigured { get; set; }

    /// <summary>True once the one-time notice about running in the background has been shown.</summary>
    public bool BackgroundNoticeShown { get; set; }

    /// <summary>True when the user has ticked "don't ask me again" in the notice box.</summary>
    public bool BackgroundRunPromptSuppressed { get; set; }

    /// <summary>
    /// Whether due runs may prevent the machine from falling asleep while the engine runs resident.
    /// </summary>
    public bool PreventIdleSleepForSchedule { get; set; } = false;

    /// <summary>Whether a due run may start while the machine is on battery power.</summary>
    public bool RunOnBattery { get; set; }

    /// <summary>Whether a due run only starts while the user is idle.</summary>
    public bool RunOnlyWhenIdle { get; set; } = false;

    /// <summary>Idle time in minutes used by the idle checks.</summary>
    public int IdleThresholdMinutes { get; set; } = 5;

    /// <summary>How far back (hours) a run missed while the machine was off may still count as due on the next start.</summary>
    public int MissedRunCatchUpHours { get; set; } = 12;

    public bool StartMenuShortcut { get; set; } = true;

    /// <summary>When true, backups use the recorded state of the destination instead of reading every file there.</summary>
    public bool UseRecordedDestinationStateForBackups { get; set; } = true;

    /// <summary>
    /// Whether a path is added on the target device.
    /// </summary>
    public bool AddPathToTargetDevice { get; set; } = true;

    /// <summary>Templates for the destination folder (empty = the built-in default): backup, sync and restore.</summary>
    public string TargetFolderTemplateBackup { get; set; } = "";

    public string TargetFolderTemplateSync { get; set; } = "";

    public string TargetFolderTemplateRestore { get; set; } = "";

    /// <summary>
    /// Whether the relocate tool targets the current drive path or just its device id root path.
    /// </summary>
    public bool RelocateTargetDevice { get; set; } = true;

    /// <summary>
    /// Last target path used.
    /// </summary>
    public DrivePath? LastTargetUsed { get; set; }

    public string? License { get; set; }
    /// <summary>
    /// XmlSerializer calls ShouldSerializeLicense by name; the licence is written into the settings
    /// only while no valid licence file is stored.
    /// </summary>
    public bool ShouldSerializeLicense() => !AppConfig.License.IsValid;

    /// <summary>
    /// Whether the <see cref="Target"/> path contains the username
    /// </summary>
    public bool AddUserNameToTargetPath { get; set; } = true;

    /// <summary>
    /// Whether the <see cref="Target"/> path contains the machine name
    /// </summary>
    public bool AddMachineNameToTargetPath { get; set; } = true;

    /// <summary>
    /// The target drive path
    /// </summary>
    public DrivePath Target
    {
        get
        {
            return _Target;
        }

        set
        {
            // Reference comparison unless DrivePath overloads !=; either way RestoreFrom is still
            // checked below.
            if (value != _Target)
            {
                _Target = value;
            }

            // Keep RestoreFrom in step with the target; only when the path actually differs.
            if (_Target != null && (AppConfig.RestoreFrom == null || _Target.Path != AppConfig.RestoreFrom.Path))
                AppConfig.RestoreFrom = new DrivePath(_Target.Path);
        }
    }

    /// <summary>
    /// Whether the licence agreement has been accepted by the user
    /// </summary>
    public bool EULAWasAcceptedByUser { get; set; } = false;

    /// <summary>
    /// Whether a desktop shortcut is wanted.
    /// </summary>
    public bool DesktopShortcut { get; set; } = false;

    /// <summary>
    /// Whether a notice is shown shortly before a due run starts.
    /// </summary>
    public bool AnnounceRunsBeforeStart { get; set; } = false;

    /// <summary>
    /// Whether a permanent program location is wanted.
    /// </summary>
    public bool PermanentLocationWanted { get; set; } = false;

    /// <summary>True once the program location question has been settled.</summary>
    public bool ProgramLocationConfigured { get; set; } = false;

    /// <summary>
    /// Lower-case names are what XmlSerializer writes; renaming them breaks loading of existing
    /// files.
    /// </summary>
    public enum AppViewModeEnum
    {
        system,
        light,
        dark
    }

    /// <summary>
    /// How finished runs are announced by balloon tips of the tray icon.
    /// </summary>
    public enum TrayNotificationLevel
    {
        /// <summary>A tip for every finished run.</summary>
        Everything,
        /// <summary>Tips for finished runs and problems.</summary>
        RunsAndProblems,
        /// <summary>Only problems.</summary>
        ProblemsOnly,
        /// <summary>No balloon tip, ever.</summary>
        Nothing
    }
}
