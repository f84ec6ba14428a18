using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.DataStructures;
using MelsaRa.AutoBackup.LibEngine.Engines;
using MelsaRa.AutoBackup.LibEngine.Sync;
using MelsaRa.AutoBackup.LibEngine.Windows;
using System.ComponentModel;
using System.Xml.Serialization;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;

/// <summary>
/// A job's persisted settings. Equality and hashing use ID only, so two instances with the same ID
/// compare equal even when their settings differ.
/// </summary>
[Serializable]
public class SyncPair : Base<SyncPair>
{
    /// <summary>
    /// Set once the exact detail element has been read, so the value written for older versions
    /// cannot overwrite it later. Either element order then ends with the exact value.
    /// </summary>
    private bool _lastRunOutcomeDetailRead;
    private bool _lastRunErrorReasonDetailRead;

    #region Public Properties
    public VolumeIdentity? DestinationVolume { get; set; }
    public VolumeIdentity? SourceVolume { get; set; }
    [XmlIgnore]
    public bool IsMultiSource => SourceFolders != null && SourceFolders.Count > 0;
    /// <summary>
    /// Returns true if the path corresponds to a source that points to a file.
    /// Used by tooltips and links to navigate to the containing folder.
    /// </summary>
    public bool SourceIsFile(string path)
    {
        if (string.IsNullOrWhiteSpace(path) || SourceFolders == null) return false;
        // Trailing separators are trimmed on both sides, so "C:\Data\" and "C:\Data" match. The
        // comparison ignores case.
        string normalized = (path ?? string.Empty).TrimEnd('\\', '/');
        foreach (var src in SourceFolders)
        {
            if (src == null || string.IsNullOrWhiteSpace(src.Path)) continue;
            // The first matching source decides; later sources with the same path are not
            // consulted.
            if (string.Equals(src.Path.TrimEnd('\\', '/'), normalized, StringComparison.OrdinalIgnoreCase))
                return src.PointsToFile();
        }
        return false;
    }

    public string Name { get; set; } = "";
    public DrivePath LeftPath { get; set; } = new DrivePath();
    public DrivePath RightPath { get; set; } = new DrivePath();
    [XmlArray("SourceFolders")]
    [XmlArrayItem("Source")]
    public List<PairSource> SourceFolders { get; set; } = new();
    public string Comment { get; set; } = "";
    public SyncModeEnum SyncMode { get; set; }
    private bool _Enabled = true;
    public bool Enabled
    {
        get { return _Enabled; }
        set { _Enabled = value; }
    }
    public bool IncludeSubfolders { get; set; } = true;
    [XmlArray("IncludeFilters")]
    [XmlArrayItem("Filter")]
    public List<string> IncludeFilters { get; set; } = new();
    [XmlArray("ExcludeFilters")]
    [XmlArrayItem("Filter")]
    public List<string> ExcludeFilters { get; set; } = new();
    [XmlArray("FileGroupIDs")]
    [XmlArrayItem("FileGroupID")]
    public List<Guid> FileGroupIDs { get; set; } = new();
    public int LastRunQuietCount { get; set; }
    /// <summary>
    /// Quiet List: per-pair set of specific file paths whose
    /// time-based spill is suppressed entirely on the next run - the
    /// per-file analog of the folder Freeze. A SYNTHESIZED feature:
    /// it adds nothing to the sync algorithm. At plan time, quieted
    /// files are removed from the copy plan before execution as if
    /// they had never been sync candidates, so the universal version
    /// path simply isn't taken for THIS file (the live file stays
    /// live; no older copy moves aside), and THIS pair's retention
    /// (MaxVersionAgeDays and MaxVersionsPerFile, time-based only)
    /// doesn't evaluate THIS file's version history. Size cap,
    /// deletions, renames and scanning all still apply normally.
    /// Entries are normalized full paths, unique per pair, compared
    /// case-insensitively. Persisted on the pair. Per-source
    /// pairs use position-keyed PairSource.Quieted, not this list.
    /// </summary>
    public bool IsQuiet(string fullPath) =>
        !string.IsNullOrEmpty(fullPath) && QuietList != null &&
        QuietList.Any(q => string.Equals(q, fullPath, StringComparison.OrdinalIgnoreCase));

    /// <summary>Add a quiet entry. Returns false if already quieted.</summary>
    public bool AddQuiet(string fullPath)
    {
        // Whitespace-only paths are rejected here, while IsQuiet and RemoveQuiet reject only null
        // or empty. Duplicates are caught ignoring case, so "C:\A.txt" and "c:\a.txt" count as one
        // entry.
        if (string.IsNullOrWhiteSpace(fullPath) || IsQuiet(fullPath)) return false;
        (QuietList ??= new()).Add(fullPath);
        return true;
    }

    /// <summary>Remove a quiet entry. Returns false if it wasn't there.</summary>
    public bool RemoveQuiet(string fullPath)
    {
        if (string.IsNullOrEmpty(fullPath) || QuietList == null) return false;
        // Removes every case-insensitive match, including duplicates that arrived through the
        // setter or from a loaded file.
        return QuietList.RemoveAll(q =>
            string.Equals(q, fullPath, StringComparison.OrdinalIgnoreCase)) > 0;
    }

    [XmlArray("QuietList")]
    [XmlArrayItem("File")]
    public List<string> QuietList { get; set; } = new();
    public bool UseRecordedDestinationState { get; set; } = true;
    public bool ConfirmDeletions { get; set; } = true;
    public bool DetectRenames { get; set; } = true;
    public bool ManagedRetention { get; set; } = true;

    // ------------------------------------------------------------------
    // Pair filters (optional), persisted per pair
    // ------------------------------------------------------------------
    public bool SkipReadOnly { get; set; }
    public bool SkipHidden { get; set; }
    public bool SkipSystem { get; set; }
    /// <summary>
    /// Minimum file size in bytes. 0 = no minimum. Items smaller than this are
    /// excluded from the operation. Applied during planning (both backup and
    /// sync modes).
    /// Stored as long so existing serialized configs without this field
    /// deserialize cleanly with the default of 0.
    /// </summary>
    public long MinFileSize { get; set; }
    /// <summary>
    /// Maximum file size in bytes. 0 = no maximum. Items larger than this are
    /// excluded from the operation.
    /// </summary>
    public long MaxFileSize { get; set; }
    public ChangeDetectionEnum ChangeDetection { get; set; } = ChangeDetectionEnum.MetadataOnly;
    public ConflictPolicyEnum ConflictPolicy { get; set; } = ConflictPolicyEnum.NewestWins;
    public DeletionDisposalEnum DeletionDisposal { get; set; } = DeletionDisposalEnum.RecycleBin;
    public OnlineFileHandlingEnum OnlineFileHandling { get; set; } = OnlineFileHandlingEnum.Ask;
    public bool IncludeCloudFolders { get; set; }
    public int MaxVersionAgeDays { get; set; }
    public int MaxVersionsPerFile { get; set; }
    public bool EncryptDestination { get; set; }
    /// <summary>
    /// Destination-name obfuscation. When the pair also encrypts, the
    /// destination tree's file and folder NAMES are replaced with opaque
    /// generated names: timestamps and the folder layout are not content,
    /// so they stay visible - an attacker still learns how many items exist,
    /// when they changed, and the shape of the tree.
    /// </summary>
    public bool ObfuscateNames { get; set; }
    /// <summary>
    /// Copy the application's files to the destination so a copy of the
    /// backup drive can restore onto a bare machine - a per-pair local choice.
    /// None = no copy;
    /// Automatic = the program files only for pairs targeting one backup
    /// root, the whole running application folder otherwise;
    /// WholeFolder = always the whole folder;
    /// ProgramFileOnly = always the program files only.
    /// </summary>
    public RecoveryAppCopyEnum RecoveryAppCopy { get; set; }

    /// <summary>Checkbox view of RecoveryAppCopy: any copy mode reads as
    /// checked, None as unchecked. Checking stores Automatic; unchecking
    /// stores None, except while name obfuscation is active, where the
    /// copy always stays Automatic.</summary>
    [XmlIgnore]
    public bool CopyRecoveryApp
    {
        get => RecoveryAppCopy != RecoveryAppCopyEnum.None;
        // Setting false while names are hidden still stores Automatic. Setting true replaces
        // WholeFolder or ProgramFileOnly with Automatic, so the checkbox is not a neutral view of
        // those modes.
        set => RecoveryAppCopy = (value || IsNameObfuscationActive)
            ? RecoveryAppCopyEnum.Automatic
            : RecoveryAppCopyEnum.None;
    }

    [XmlIgnore]
    public LastRunOutcomeEnum LastRunOutcome { get; set; } = LastRunOutcomeEnum.Unknown;

    /// <summary>The outcome as written for older versions, which read this
    /// element directly. Values an older version cannot represent are mapped
    /// by OlderVersionCompatibility; the exact value travels in
    /// LastRunOutcomeDetail. When reading, a detail already read wins.</summary>
    [XmlElement("LastRunOutcome")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public LastRunOutcomeEnum LastRunOutcomeForOlderVersions
    {
        get => OlderVersionCompatibility.ForOlderVersions(LastRunOutcome);
        // Ignored once the detail has supplied the exact value.
        set { if (!_lastRunOutcomeDetailRead) LastRunOutcome = value; }
    }

    /// <summary>Exact LastRunOutcome as text. Present only when the value
    /// written for older versions differs from it; otherwise null. The setter
    /// ignores values that cannot be read.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public string? LastRunOutcomeDetail
    {
        // XmlSerializer omits a null string element, so the detail is only written when the
        // mapping changed the value.
        get => LastRunOutcomeForOlderVersions == LastRunOutcome ? null : LastRunOutcome.ToString();
        set
        {
            // A missing or unreadable detail leaves the older-version value in place and does not
            // set the flag.
            if (!OlderVersionCompatibility.TryReadDetail(value, out LastRunOutcomeEnum outcome)) return;
            LastRunOutcome = outcome;
            _lastRunOutcomeDetailRead = true;
        }
    }
    public int LastRunErrorCount { get; set; }
    [XmlIgnore]
    public RunIssueReason LastRunErrorReason { get; set; } = RunIssueReason.None;

    /// <summary>Same rule for the error reason: written in a form older
    /// versions can read; the detail carries the exact reason.</summary>
    [XmlElement("LastRunErrorReason")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public RunIssueReason LastRunErrorReasonForOlderVersions
    {
        get => OlderVersionCompatibility.ForOlderVersions(LastRunErrorReason);
        // Same guard as the outcome: a detail already read wins.
        set { if (!_lastRunErrorReasonDetailRead) LastRunErrorReason = value; }
    }

    /// <summary>Exact LastRunErrorReason as text, present only when it differs
    /// from the value written for older versions.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public string? LastRunErrorReasonDetail
    {
        get => LastRunErrorReasonForOlderVersions == LastRunErrorReason ? null : LastRunErrorReason.ToString();
        set
        {
            // Unreadable text is ignored, so the older-version value stays.
            if (!OlderVersionCompatibility.TryReadDetail(value, out RunIssueReason reason)) return;
            LastRunErrorReason = reason;
            _lastRunErrorReasonDetailRead = true;
        }
    }
    public string LastRunError { get; set; } = "";
    public int LastRunLockedCount { get; set; }
    public int LastRunGoneCount { get; set; }
    public int LastRunSkippedCount { get; set; }
    public long LastRunSkippedBytes { get; set; }
    public long LastRunDestinationShortfall { get; set; }

    /// <summary>
    /// The FIRST actual error from the last completed run, verbatim
    /// "DisplayPath: exception message" (no synthetic ops wrapper).
    /// Distinct from LastRunError, which keeps the grouped summary
    /// for tooltips. Empty if there was no error.
    /// </summary>
    public string LastRunErrorExample { get; set; } = "";
    public DateTime LastRunEnd { get; set; } = DateTime.MinValue;

    /// <summary>
    /// Full path of the single run-report log file produced for the
    /// last run, or empty if no run has been logged yet.
    /// </summary>
    public string LastReportFile { get; set; } = "";
    public long ArchiveFileCount { get; set; }
    public long ArchiveBytes { get; set; }
    public long ArchiveVersionCount { get; set; }
    public long ArchiveFolderCount { get; set; }
    /// <summary>
    /// When the cached archive totals (ArchiveFileCount/Bytes/VersionCount/
    /// FolderCount) were last recomputed. MinValue if never.
    /// </summary>
    public DateTime ArchiveTotalsAsOf { get; set; } = DateTime.MinValue;
    public PairOriginEnum Origin { get; set; } = PairOriginEnum.Custom;
    public Scheduling Schedule { get; set; } = new();

    // ----- Backward-compatibility aliases -----
    [XmlIgnore]
    public bool IsBackupMode => SyncMode == SyncModeEnum.Backup;

    // Encryption is available to backup-mode pairs only.
    [XmlIgnore]
    public bool IsEncryptionAllowed => IsBackupMode;

    /// <summary>
    /// Effective destination encryption: the user's EncryptDestination
    /// preference, applied only where the pair's mode allows encryption.
    /// </summary>
    [XmlIgnore]
    public bool IsDestinationEncrypted => EncryptDestination && IsEncryptionAllowed;

    /// <summary>
    /// True when file and folder names in the destination should be opaque:
    /// the obfuscation preference AND an active destination encryption.
    /// </summary>
    [XmlIgnore]
    public bool IsNameObfuscationActive => ObfuscateNames && IsDestinationEncrypted;

    /// <summary>
    /// Locks as soon as any HasEverRun signal is present: a last-run date, archived files, a
    /// stamped LastRunEnd, or any known outcome. A Failed or Cancelled outcome also locks it.
    /// </summary>
    [XmlIgnore]
    public bool CanChangeEncryption => !HasEverRun;

    /// <summary>
    /// True once this pair has ever produced an actual run outcome. The first
    /// successful run normally creates a destination archive and stamps
    /// LastRunEnd.
    /// </summary>
    [XmlIgnore]
    public bool HasEverRun => DateLastRun != default || ArchiveFileCount > 0 || LastRunEnd != DateTime.MinValue || LastRunOutcome != LastRunOutcomeEnum.Unknown;

    // ----- Friendly aliases -----
    [XmlIgnore]
    public DrivePath Source { get => LeftPath; set => LeftPath = value; }
    [XmlIgnore]
    public DrivePath Destination { get => RightPath; set => RightPath = value; }
    /// <summary>
    /// Left and Right return "" rather than null when the path object is null.
    /// </summary>
    [XmlIgnore]
    public string Left => LeftPath?.Path ?? "";
    [XmlIgnore]
    public string Right => RightPath?.Path ?? "";
    /// <summary>
    /// Merge counts as two-way along with Synchronize; Contribute and Echo do not.
    /// </summary>
    [XmlIgnore]
    public bool IsTwoWay =>
        SyncMode == SyncModeEnum.Synchronize || SyncMode == SyncModeEnum.Merge;

    // Origin - telling My Backups (auto) pairs from your own.
    // Custom by default, so an old or foreign file that never recorded
    // origins is treated as yours - the safe side to be on.
    public enum PairOriginEnum
    {
        Custom = 0,
        MyFiles = 1,
        CloudFiles = 2
    }

    /// <summary>
    /// XmlSerializer writes enum members by name, so renaming a member stops existing files from
    /// loading that value.
    /// </summary>
    public enum SyncModeEnum
    { Backup = 0, Contribute = 1, Echo = 2, Synchronize = 3, Merge = 4 }
    public enum ChangeDetectionEnum { MetadataOnly = 0, MetadataPlusHash = 1 }
    public enum ConflictPolicyEnum { NewestWins, LeftWins, RightWins, KeepBoth, Skip }
    public enum DeletionDisposalEnum { RecycleBin, VersionedArchive, PermanentDelete }

    /// <summary>
    /// How much of the application is copied to the destination for
    /// restoring onto a bare machine.
    /// </summary>
    public enum RecoveryAppCopyEnum
    {
        None,
        Automatic,
        ProgramFileOnly,
        WholeFolder
    }
    public enum LastRunOutcomeEnum
    {
        // Values are persisted in configuration files; keep the numbers stable.
        Unknown = 0,
        Success = 1,
        CompletedWithErrors = 2,
        /// <summary>Hard failure: the run could not complete.</summary>
        Failed = 3,
        Cancelled = 4,
        CompletedWithSkipped = 5,
        CompletedWithWarnings = 6
    }

    /// <summary>What a pair does when one of its files has never been
    /// downloaded from a cloud drive (OneDrive Files On-Demand).</summary>
    public enum OnlineFileHandlingEnum { Ask, DownloadAll, Skip, Smart }
    #endregion

    #region Constructors

    /// <summary>
    /// XmlSerializer needs this parameterless constructor.
    /// </summary>
    public SyncPair()
    { }

    /// <summary>
    /// Null arguments become empty strings; every other setting keeps its default.
    /// </summary>
    public SyncPair(string name, string left, string right, SyncModeEnum mode = SyncModeEnum.Backup)
    {
        Name = name ?? "";
        LeftPath = new DrivePath(left ?? "");
        RightPath = new DrivePath(right ?? "");
        SyncMode = mode;
    }
    #endregion

    #region Equality by identity
    public static bool operator ==(SyncPair? a, SyncPair? b)
    {
        // Two nulls are equal. Otherwise the comparison defers to Equals, which compares ID only.
        if (a is null) return b is null; else return a.Equals(b);
    }

    public static bool operator !=(SyncPair? a, SyncPair? b)
    {
        return !(a == b);
    }

    public bool Equals(SyncPair? syncPair)
    {
        // Because only the ID is compared, an edited copy still equals the original.
        // ContainsSyncPair relies on this.
        return syncPair is not null && ID == syncPair.ID;
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as SyncPair);
    }

    public override int GetHashCode()
    {
        // Matches Equals. Changing ID while the pair sits in a hash set or dictionary key makes it
        // unfindable.
        return ID.GetHashCode();
    }
    #endregion
}
