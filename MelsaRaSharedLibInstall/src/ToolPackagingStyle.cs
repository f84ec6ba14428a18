namespace MelsaRa.Shared.Lib.Install;

/// <summary>
/// Packaging style of a tool, as declared in the feed's manifest.json ("style").
///
/// portable - a plain package whose file version must match the manifest's version.
/// msi      - a single .msi; its architecture is not read from PE headers.
/// setup    - a setup executable.
/// </summary>
public enum ToolPackagingStyle
{
    /// <summary>
    /// Portable is the only style whose file version is checked against the manifest's version.
    /// </summary>
    Portable,
    Msi,
    Setup,
}
