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

/// <summary>
/// A staged package failed verification - it must not be installed.
/// </summary>
public sealed class ToolPackageVerificationException : Exception
{
    /// <summary>
    /// The failure kind lets callers tell hash, signature, version and other misses apart without
    /// parsing the message.
    /// </summary>
    public ToolPackageVerificationException(ToolPackageVerificationFailure failure, string filePath, string message)
        : base(message)
    {
        Failure  = failure;
        FilePath = filePath;
    }

    /// <summary>
    /// Which check failed; the message carries the actual and expected values.
    /// </summary>
    public ToolPackageVerificationFailure Failure { get; }

    /// <summary>The file that was verified.</summary>
    public string FilePath { get; }
}
