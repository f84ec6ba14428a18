namespace MelsaRa.Shared.Lib.Install;

/// <summary>Which check of a package failed (see <see cref="ToolManifestClient.VerifyPackage"/>).</summary>
public enum ToolPackageVerificationFailure
{
    /// <summary>The file does not exist at all.</summary>
    Missing,
    /// <summary>Wrong byte count.</summary>
    Size,
    /// <summary>Wrong SHA-256.</summary>
    Sha256,
    /// <summary>Not validly signed by the publisher.</summary>
    Signature,
    /// <summary>A packaged file is built for another machine.</summary>
    Architecture,
    /// <summary>A portable package's file version is not the manifest's version.</summary>
    Version,
}
