namespace MelsaRa.Shared.Lib.Install;

/// <summary>Why a manifest.json is not a manifest this client accepts.</summary>
public enum ToolManifestError
{
    /// <summary>Not JSON, or the top level is not an object.</summary>
    InvalidJson,
    /// <summary>A required field is absent or has the wrong type.</summary>
    MissingField,
    /// <summary>The schema version is not supported.</summary>
    UnsupportedSchema,
    /// <summary>The style is none of the styles this host understands.</summary>
    UnsupportedStyle,
    /// <summary>The version is malformed.</summary>
    InvalidVersion,
    /// <summary>The changelog URL is malformed or not an allowed update source.</summary>
    InvalidChangelog,
    /// <summary>No package for any architecture.</summary>
    NoPackages,
    /// <summary>A package entry is malformed.</summary>
    InvalidPackage,
    /// <summary>One architecture is listed twice.</summary>
    DuplicateArchitecture,
    /// <summary>The manifest is larger than a manifest can be.</summary>
    TooLarge,
}
