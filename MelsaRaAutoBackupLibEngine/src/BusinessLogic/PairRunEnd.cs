namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;

/// <summary>How a sync pair's run ended - surfaced to the UI, the manager and the CLI beside
/// the per-file record list.</summary>
public enum PairRunEnd
{
    /// <summary>Ran through both phases to the end.</summary>
    Done,

    /// <summary>A user (or shutdown) requested stop.</summary>
    Interrupted,

    /// <summary>The machine itself is going down.</summary>
    StoppedBySystem,

    /// <summary>The run could not be carried out; the batch goes on with the next pair.</summary>
    Failed,
}
