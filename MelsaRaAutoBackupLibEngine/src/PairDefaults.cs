using MelsaRa.AutoBackup.LibEngine.BusinessLogic;

namespace MelsaRa.AutoBackup.LibEngine;

/// <summary>
/// Defaults applied to newly created pairs; existing pairs keep their own choices.
/// </summary>
[System.Serializable]
public class PairDefaults
{
    /// <summary>
    /// These defaults are used only when a pair is created; changing them later leaves existing
    /// pairs alone.
    /// </summary>
    public bool SkipHidden { get; set; } = true;
    public bool SkipSystem { get; set; } = true;
    public bool SkipReadOnly { get; set; }
    public bool UseHash { get; set; }
    public bool UseRecordedDestinationState { get; set; } = true;
    public bool DetectRenames { get; set; }
    /// <summary>
    /// With zero, no size limit is implied; the meaning of zero is decided where these values are
    /// read.
    /// </summary>
    public long MinFileSize { get; set; }
    public long MaxFileSize { get; set; }
    public SyncPair.OnlineFileHandlingEnum OnlineFileHandling { get; set; }
    /// <summary>Include subfolders that live inside the sync folder but are separate cloud containers.</summary>
    public bool IncludeCloudFolders { get; set; }
    public SyncPair.ConflictPolicyEnum ConflictPolicy { get; set; }
    public bool ConfirmDeletions { get; set; } = true;
    public SyncPair.DeletionDisposalEnum DeletionDisposal { get; set; }
}
