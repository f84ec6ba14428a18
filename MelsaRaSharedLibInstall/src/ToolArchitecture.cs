namespace MelsaRa.Shared.Lib.Install;

/// <summary>
/// Machine architecture of a tool package, as named in the feed's URL/manifest.json.
/// </summary>
public enum ToolArchitecture
{
    /// <summary>
    /// Names used in URLs and staging paths come from ToolManifest.ArchitectureName, not from these
    /// member names.
    /// </summary>
    X86,
    X64,
    Arm64,
}
