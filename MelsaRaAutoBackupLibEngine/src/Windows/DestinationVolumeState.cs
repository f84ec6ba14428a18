namespace MelsaRa.AutoBackup.LibEngine.Windows;

public enum DestinationVolumeState
{
    /// <summary>
    /// Ok is the zero value, so a default state reads as Ok, not NotConnected.
    /// </summary>
    Ok,
    /// <summary>The drive letter is not mounted at all - nothing plugged into that port.</summary>
    NotConnected,
    /// <summary>The drive letter answers, but it is not the drive this pair runs on (DriveLabel or
    /// VolumeSerial mismatch) - another drive has taken the letter.</summary>
    WrongVolume,
}
