using System;

namespace MelsaRa.Shared.Lib.Install;

/// <summary>
/// Thrown when a downloaded file does not match its manifest entry.
/// </summary>
/// <remarks>
/// The reason is in <see cref="Failure"/>, so the caller can react without parsing the message.
/// </remarks>
public sealed class ToolPackageVerificationException : Exception
{
    /// <summary>
    /// The machine-readable reason, so callers can branch on it instead of on the message text;
    /// the message carries the actual and expected values.
    /// </summary>
    public ToolPackageVerificationFailure Failure { get; }

    /// <summary>
    /// Path of the file that failed, <see langword="null"/> when there is none.
    /// </summary>
    public string? FilePath { get; }

    /// <summary>
    /// The failure kind lets callers tell hash, signature, version and other misses apart without
    /// parsing the message.
    /// </summary>
    public ToolPackageVerificationException(ToolPackageVerificationFailure failure, string? filePath, string message)
        : base(message)
    {
        Failure = failure;
        FilePath = filePath;
    }
}
