namespace MelsaRa.AutoBackup.LibEngine.Sync;

/// <summary>What a saved RunReport document describes.</summary>
public enum RunReportKind
{
    /// <summary>
    /// Members have no explicit values, so reordering them renumbers any kind stored as a number.
    /// </summary>
    Backup,
    Sync,
    Restore,
}
