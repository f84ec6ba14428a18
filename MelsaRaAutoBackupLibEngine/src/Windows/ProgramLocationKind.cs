namespace MelsaRa.AutoBackup.LibEngine.Windows;

/// <summary>
/// What kind of place the running executable lives in - the basis for deciding whether it is a
/// sensible target for autostart and pinning.
/// </summary>
public enum ProgramLocationKind
{
    /// <summary>No location could be determined (empty base directory).</summary>
    Unknown,

    /// <summary>A fixed local drive - the usual home of an installed program.</summary>
    Permanent,

    /// <summary>Under the machine's standard install folder (Program Files / ProgramData).</summary>
    Installed,

    /// <summary>Wherever the user chose to unpack it - non-obvious but deliberate, so the UI asks rather than warns.</summary>
    UserChosen,

    /// <summary>Under the Downloads known folder - the classic trap for a portable app.</summary>
    Downloads,

    /// <summary>Under a temp folder (%TEMP%, LocalAppData\Temp) - the classic trap for a program run out of a zip.</summary>
    Temporary,

    /// <summary>Removable or CD-ROM drive - the program vanishes while the pair keeps running.</summary>
    Removable,

    /// <summary>UNC path - a scheduled run then depends on the share being mounted.</summary>
    Network,
}
