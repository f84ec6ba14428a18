namespace MelsaRa.AutoBackup.LibEngine.Sync;

/// <summary>
/// Why an item of a sync run did not complete - the machine-readable mirror of the free-text
/// RunIssue.Message (which stays for the human reader's full detail). A downstream UI (Gui.AutoBackup's
/// restore summary) maps each reason to a friendly line itself rather than showing the message.
/// </summary>
public enum RunIssueReason
{
    /// <summary>No issue: the last run had no failure to name.</summary>
    None = -1,

    /// <summary>Unclassified failure.</summary>
    Failed = 0,

    /// <summary>A download did not fit in the temporary download space (Downloads folder).</summary>
    NoSpaceToDownload = 1,

    /// <summary>A provider download failed outright.</summary>
    DownloadFailed = 2,

    /// <summary>Cancelled before this item completed (stop, time limit or low battery).</summary>
    Interrupted = 3,

    /// <summary>Not enough free disk space on the destination.</summary>
    DestinationFull = 4,

    /// <summary>The source file was locked and could not be read.</summary>
    Locked = 5,

    /// <summary>The source file vanished while being read.</summary>
    Vanished = 6,

    /// <summary>The source/destination root was unavailable (drive or network share gone).</summary>
    SideUnavailable = 7,

    /// <summary>A defensive filter refused an item because its parent folder was on a different volume than the pair's root.</summary>
    SourceVolumeMismatch = 8,

    /// <summary>The local source folder itself (the backed-up/restored folder) is missing - unplugged, drive letter changed, or folder renamed/moved.</summary>
    SourceUnavailable = 9,
}
