namespace MelsaRa.AutoBackup.LibEngine.Support;

/// <summary>
/// How much an ETA deserves to be believed right now — drives both the live display
/// (firm reads as-is, rough and stalled render hedged) and the status bar's
/// conservatism guard (only a settled estimate is trusted to turn it yellow).
/// </summary>
public enum EtaConfidence
{
    /// <summary>
    /// Unknown is the zero value, so an unset field reads as Unknown.
    /// </summary>
    Unknown,
    Stalled,
    Rough,
    Settled,
}
