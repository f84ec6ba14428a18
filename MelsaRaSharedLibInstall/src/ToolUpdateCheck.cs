using System;

namespace MelsaRa.Shared.Lib.Install;

/// <summary>
/// What comparing a manifest with the installed version came down to, detached from any UI.
/// </summary>
/// <remarks>
/// Whether there is an update is not the client's question - the client only fetches; it is
/// answered here.
/// - <strong>No update</strong> (<see cref="UpdateAvailable"/> <see langword="false"/>, <see cref="IsNewer"/>
///   <see langword="false"/>): the latest version <em>is</em> the installed one.
/// - <strong>Update</strong> (<see cref="UpdateAvailable"/> <see langword="true"/>): newer, and there is a
///   package for this machine.
/// - <strong>No package for this machine</strong> (<see cref="UpdateAvailable"/> <see langword="false"/>,
///   <see cref="IsNewer"/> <see langword="true"/>, <see cref="IsAvailableForThisMachine"/> <see langword="false"/>):
///   newer, but the manifest has no package for this machine's architecture.
/// </remarks>
public sealed class ToolUpdateCheck
{
    /// <summary>
    /// The product the check was made for.
    /// </summary>
    public Guid ProductId { get; }

    public ToolManifest Manifest { get; }

    /// <summary>
    /// <see langword="null"/> when the manifest has no package for this machine, see
    /// <see cref="ToolManifest.FindPackageForThisMachine"/>.
    /// </summary>
    public ToolPackage? Package { get; }

    /// <summary>
    /// <see langword="null"/> when no installed version is known: then the manifest counts as newer.
    /// </summary>
    public System.Version? InstalledVersion { get; }

    /// <summary>
    /// The manifest version is newer than the installed version.
    /// </summary>
    public bool IsNewer => Manifest.IsNewerThan(InstalledVersion);

    /// <summary>
    /// The manifest has a package for this machine.
    /// </summary>
    public bool IsAvailableForThisMachine => Package != null;

    /// <summary>
    /// <see langword="true"/> exactly when something can actually be offered for download; <see cref="IsNewer"/>
    /// alone is not enough for it.
    /// </summary>
    public bool UpdateAvailable => IsNewer && IsAvailableForThisMachine;

    /// <summary>
    /// Package is expected to be the manifest's package for this machine, or null. UpdateAvailable
    /// and IsAvailableForThisMachine depend only on it, so passing some other package would make
    /// them give wrong answers.
    /// </summary>
    internal ToolUpdateCheck(
        Guid productId,
        ToolManifest manifest
        , ToolPackage? package, System.Version? installedVersion) {
        ProductId = productId;
        Manifest = manifest;
        Package = package;
        InstalledVersion = installedVersion;
    }
}
