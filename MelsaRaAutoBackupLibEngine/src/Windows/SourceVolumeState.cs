namespace MelsaRa.AutoBackup.LibEngine.Windows;

/// <summary>Availability of a pair's backup-source folder as confirmed by identity - the dual of
/// DestinationVolumeState.</summary>
public enum SourceVolumeState
{
    /// <summary>
    /// Ok is the zero value, so an unset state reads as Ok. The names and order match
    /// DestinationVolumeState, so equal states have equal numbers.
    /// </summary>
    Ok,

    /// <summary>The volume identity still matches, but Path no longer resolves to that folder - it was
    /// unplugged, renamed, or deleted. Treated like a network blip, not a permanent misconfiguration.</summary>
    NotConnected,

    /// <summary>The folder resolves but is not the one this pair backs up - wrong volume, or the
    /// identity check could not clear the path at all. This keeps a
    /// headless pair from running against the wrong folder.</summary>
    WrongVolume,
}
