using System.Diagnostics;

using static MelsaRa.Shared.Lib.Base.Logging.Internals;

namespace MelsaRa.Shared.Lib.Install;

/// <summary>
/// Talks to the tool feed.
///
/// The feed serves, per product GUID:
///     /v1/{productId}/manifest.json                   what is published, per architecture
///     /v1/{productId}/{version}/{architecture}/{file} the package itself
///
/// CheckAsync fetches the manifest and picks the package for this machine. DownloadPackageAsync
/// stages a package, verifies it against the manifest (size, SHA-256, Authenticode
/// signature, architecture) and only then hands back the staged file. A product without a usable
/// manifest yields null from TryFetchManifestAsync.
/// </summary>
public sealed class ToolManifestClient
{
    /// <summary>Default feed root when none is configured.</summary>
    public static readonly Uri DefaultBaseUri = new("https://feed.vendor.example/");

    /// <summary>Schema segment of the feed paths.</summary>
    public const string SchemaPathSegment = "v1";

    /// <summary>File name of the manifest in a per-product URL folder.</summary>
    public const string ManifestFileName = "manifest.json";

    /// <summary>Suffix of a package that is still being downloaded; it gains its real name only when it is complete.</summary>
    private const string PartialSuffix = ".partial";

    /// <summary>Size of a download buffer.</summary>
    private const int CopyBufferSize = 81920;

    /// <summary>Largest manifest accepted, in bytes.</summary>
    private const long MaxManifestBytes = ToolManifest.MaximumBytes;

    /// <summary>
    /// The connection pool must not be recreated lightly, so the default client shared by all instances lives in a static field.
    /// </summary>
    private static readonly HttpClient SharedHttpClient = new()
                                                          {
#pragma warning disable IDISP014
                                                              // Single instance for the lifetime of the application.
                                                              Timeout = TimeSpan.FromMinutes(  5),
#pragma warning restore IDISP014
                                                          };

    /// <summary>
    /// Either the caller's client or the shared static one; it is never disposed here, so a
    /// caller-supplied client stays owned by the caller.
    /// </summary>
    private readonly HttpClient _http;

    /// <summary>Client for the default feed, <see cref="DefaultBaseUri"/>.</summary>
    public ToolManifestClient()
        : this(null)
    {
    }

    /// <summary>Client for the given feed root.</summary>
    public ToolManifestClient(Uri? baseUri, string? allowedDomain = null, HttpClient? httpClient = null)
    {
        var uri = baseUri ?? DefaultBaseUri;

        // Relative roots are refused because they cannot be combined with the feed paths.
        if (!uri.IsAbsoluteUri)
        {
            throw new ArgumentException("The feed base URI must be absolute.", nameof(baseUri));
        }

        // Manifest and package locations are resolved relative to the root, so it must end in '/'.
        if (!uri.AbsoluteUri.EndsWith('/'))
        {
            uri = new Uri(uri.AbsoluteUri + '/');
        }

        // Blank or whitespace-only domains fall back to the default; others are trimmed before
        // use.
        AllowedDomain = string.IsNullOrWhiteSpace(allowedDomain) ? UpdateSource.DefaultAllowedDomain : allowedDomain.Trim();

        // The feed root can come from configuration - so it gets the same closed list of
        // download locations as every other update source (UpdateSource).
        UpdateSource.Validate(uri, AllowedDomain);

        BaseUri = uri;
        _http   = httpClient ?? SharedHttpClient;
    }

    /// <summary>The (normalized) root of the feed.</summary>
    public Uri BaseUri { get; }

    /// <summary>Domain the feed and the package URLs must come from (default <see cref="UpdateSource.DefaultAllowedDomain"/>, incl. subdomains).</summary>
    public string AllowedDomain { get; }

    /// <summary>URL of a product's manifest - {BaseUri}v1/{productId}/manifest.json.</summary>
    public Uri GetManifestUri(Guid productId)
    {
        RequireProductId(productId);

        // Format "D" gives the hyphenated 36-character GUID without braces, matching the staging
        // folder name.
        return new Uri(BaseUri, $"{SchemaPathSegment}/{productId:D}/{ManifestFileName}");
    }

    /// <summary>
    /// URL of a package as the feed serves it; it is derived from the manifest's version and the
    /// package's architecture and file name.
    /// </summary>
    public Uri GetPackageUri(Guid productId, ToolManifest manifest, ToolPackage package)
    {
        RequireProductId(productId);
        // Only a package object taken from this manifest is accepted, so version and architecture
        // in the URL always belong together.
        RequirePackageOf(manifest, package);

        // Only the file name is escaped; version and architecture name come from the parsed
        // manifest.
        return new Uri(BaseUri, $"{SchemaPathSegment}/{productId:D}/{manifest.Version}/{package.ArchitectureName}/{Uri.EscapeDataString(package.FileName)}");
    }

    /// <summary>
    /// Fetches and parses the manifest.json of a product.
    /// </summary>
    /// <exception cref="HttpRequestException">The manifest could not be fetched (-> TryFetchManifestAsync, the normal case for a tool the feed does not serve).</exception>
    /// <exception cref="ToolManifestException">The file was fetched but is not a manifest this host understands.</exception>
    public async Task<ToolManifest> FetchManifestAsync(Guid productId, CancellationToken cancellationToken = default)
    {
        var uri = GetManifestUri(productId);

        // A validated source is a precondition of starting the download, not of its result.
        UpdateSource.Validate(uri, AllowedDomain);

        Log?.Debug($"Tool feed: fetching manifest {uri}");

        using var response = await _http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cancellationToken)
                                        .ConfigureAwait(false);

        // A non-success status throws HttpRequestException, which TryFetchManifestAsync treats as
        // "not available".
        response.EnsureSuccessStatusCode();

        var announced = response.Content.Headers.ContentLength;

        // A Content-Length over the limit is refused before reading, but a missing or lying header
        // is still caught by ReadBoundedAsync.
        if (announced is > MaxManifestBytes)
        {
            throw new ToolManifestException(ToolManifestError.TooLarge, $"Manifest at {uri} announces {announced.Value} bytes, more than the {MaxManifestBytes} bytes a manifest may have.");
        }

        // A manifest is small JSON - a bound against memory blow-ups.
        using var content = await response.Content.ReadAsStreamAsync(cancellationToken)
                                          .ConfigureAwait(false);

        var bytes = await ReadBoundedAsync(content, MaxManifestBytes, cancellationToken)
                          .ConfigureAwait(false);

        // Null means the body exceeded MaxManifestBytes, even when no length was announced.
        if (bytes is null)
        {
            throw new ToolManifestException(ToolManifestError.TooLarge, $"Manifest at {uri} is larger than the {MaxManifestBytes} bytes a manifest may have.");
        }

        var manifest = ToolManifest.Parse(bytes);

        Log?.Debug($"Tool feed: manifest for {productId:D}: {manifest}");

        return manifest;
    }

    /// <summary>
    /// Like <see cref="FetchManifestAsync"/>, but null for a tool without a usable manifest -
    /// no manifest at all (the common case for a tool the feed does not serve) or one this host
    /// does not understand (both logged, not thrown).
    /// </summary>
    public async Task<ToolManifest?> TryFetchManifestAsync(Guid productId, CancellationToken cancellationToken = default)
    {
        try
        {
            return await FetchManifestAsync(productId, cancellationToken)
                        .ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is passed on rather than turned into "no manifest", so callers can stop
            // a check.
            throw;
        }
        catch (ToolManifestException exception)
        {
            // A rejected manifest is logged at Info because the feed served something wrong,
            // unlike a plain absence.
            Log?.Info($"Tool feed: manifest for {productId:D} rejected ({exception.Error}): {exception.Message}");

            return null;
        }
        catch (Exception exception)
        {
            // Network and HTTP failures are expected for unserved tools and only logged at Debug.
            Log?.Debug($"Tool feed: manifest for {productId:D} not available: {exception.Message}");

            return null;
        }
    }

    /// <summary>
    /// Fetches the manifest and resolves the package for this machine - the check half of the
    /// transaction.
    /// </summary>
    public async Task<ToolUpdateCheck> CheckAsync(Guid productId, Version? installedVersion, CancellationToken cancellationToken = default)
    {
        var manifest = await FetchManifestAsync(productId, cancellationToken)
                              .ConfigureAwait(false);

        // Package is null when the manifest has no entry for this machine's architecture; the
        // installed version is carried along, not compared.
        return new ToolUpdateCheck(productId, manifest, manifest.FindPackageForThisMachine(), installedVersion);
    }

    /// <summary>
    /// The directory a product's packages are staged in - <paramref name="stagingDirectory"/>\{productId}.
    /// DownloadPackageAsync keeps versions, architectures and files below it, and
    /// DiscardStagedPackages removes it.
    /// </summary>
    public static string GetStagingDirectory(Guid productId, string stagingDirectory)
    {
        RequireProductId(productId);

        if (string.IsNullOrWhiteSpace(stagingDirectory))
        {
            throw new ArgumentException("A staging directory is required.", nameof(stagingDirectory));
        }

        // Example: staging "C:\s" and a product GUID give "C:\s\{guid in D format}".
        return Path.Combine(stagingDirectory, productId.ToString("D"));
    }

    /// <summary>
    /// Deletes <i>all</i> packages staged for a product - every version and architecture ever
    /// downloaded for it. Best effort: failures are logged, not thrown.
    /// </summary>
    public static void DiscardStagedPackages(Guid productId, string stagingDirectory)
    {
        try
        {
            // Argument errors here are swallowed too, since the whole method is best effort.
            var productStaging = GetStagingDirectory(productId, stagingDirectory);

            if (Directory.Exists(productStaging))
            {
                Directory.Delete(productStaging, recursive: true);
            
                Log?.Debug($"Tool feed: staged packages of {productId:D} discarded ({productStaging}).");
            }

            // Remove parent directories left empty (see PruneEmptyDirectories).
            PruneEmptyDirectories(Path.GetDirectoryName(productStaging), stagingDirectory);
        }
        catch (Exception exception)
        {
            Log?.Debug($"Tool feed: staged packages of {productId:D} could not be discarded: {exception.Message}");
        }
    }

    /// <summary>
    /// Removes empty directories upward from <paramref name="start"/> until the first one that is
    /// not empty (or missing), bounded by <paramref name="stopInclusive"/> - never beyond or
    /// beside it.
    /// </summary>
    private static void PruneEmptyDirectories(string? start, string stopInclusive)
    {
        // Trailing separators are trimmed so the equality check below matches "C:\s\" and "C:\s".
        var stop = Path.GetFullPath(stopInclusive).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        var dir  = start is null ? null : Path.GetFullPath(start).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

        while (dir is not null)
        {
            // Never outside the staging location.
            if (!dir.StartsWith(stop, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            if (!Directory.Exists(dir))
            {
                return;
            }

            // Only empty folders go.
            using (var entries = Directory.EnumerateFileSystemEntries(dir).GetEnumerator())
            {
                // One entry is enough to keep the folder, so enumeration stops after the first.
                if (entries.MoveNext())
                {
                    break;
                }
            }

            // Non-recursive delete; it throws if an entry appears meanwhile, which the caller's
            // catch absorbs.
            Directory.Delete(dir);

            Log?.Debug($"Tool feed: empty directory {dir} removed.");

            // The staging root is the last directory that may be removed.
            if (string.Equals(dir, stop, StringComparison.OrdinalIgnoreCase))
            {
                break;
            }

            // GetDirectoryName returns null at a drive root, which ends the loop.
            dir = Path.GetDirectoryName(dir);
        }
    }

    /// <summary>
    /// Stages a package of the manifest - the download half of the transaction.
    /// The file goes to <paramref name="stagingDirectory"/>\{productId}\{version}\{architecture}\{file},
    /// so it can be discarded later (<see cref="DiscardStagedPackages"/>).
    ///
    /// The file is verified against the manifest <b>before</b> the method returns:
    /// on a mismatch the staged file is removed and an exception is thrown. A file already
    /// staged for the same manifest and verifying is reused without downloading again; an
    /// interrupted transfer leaves nothing behind.
    /// </summary>
    /// <exception cref="ToolPackageVerificationException">The downloaded package did not verify - the kind (hash, signature, ...) in <see cref="ToolPackageVerificationException.Failure"/>.</exception>
    public async Task<string> DownloadPackageAsync(Guid productId, ToolManifest manifest, ToolPackage package,
                                                   string stagingDirectory, IProgress<Download.Progress>? progress = null, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(stagingDirectory))
        {
            throw new ArgumentException("A staging directory is required.", nameof(stagingDirectory));
        }

        var uri = GetPackageUri(productId, manifest, package);

        // A validated source is a precondition of starting the download, not of its result.
        UpdateSource.Validate(uri, AllowedDomain);

        // Version and architecture in the path keep packages of different versions and machines
        // apart.
        var directory = Path.Combine(GetStagingDirectory(productId, stagingDirectory), manifest.Version.ToString(), package.ArchitectureName);
        var target    = Path.Combine(directory, package.FileName);
        // The download writes only to the ".partial" name, so a file under the real name is never
        // a half transfer.
        var partial   = target + PartialSuffix;

        // A package of this manifest can already be staged - it is reused only if it verifies.
        if (IsPackageValid(target, manifest, package))
        {
            Log?.Debug($"Tool feed: {target} already staged and valid.");

            // -1 for both sizes marks a reused package with no transfer to report.
            progress?.Report(new Download.Progress(Download.ResultEnum.Success, -1L, -1L));

            return target;
        }

        Log?.Debug($"Tool feed: downloading {uri} to {target}");

        try
        {
            // The directory must exist before the FileStream opens the partial file.
            Directory.CreateDirectory(directory);

            using (var response = await _http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cancellationToken)
                                             .ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();

                var announced = response.Content.Headers.ContentLength;

                // An announced length that disagrees with the manifest fails before any byte is
                // written.
                if (announced is not null && announced != package.Size)
                {
                    throw new ToolPackageVerificationException(ToolPackageVerificationFailure.Size, target, $"Server announces {announced} bytes, manifest says {package.Size}.");
                }

                using (var content = await response.Content.ReadAsStreamAsync(cancellationToken)
                                                   .ConfigureAwait(false))
                using (var file = new FileStream(partial, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    var buffer = new byte[CopyBufferSize];
                    var total  = 0L;
                    int count;

                    while ((count = await content.ReadAsync(buffer, cancellationToken)
                                                 .ConfigureAwait(false)) > 0)
                    {
                        total += count;

                        // Checked before writing, so the file never grows beyond the manifest
                        // size; a short body is caught by VerifyPackage.
                        if (total > package.Size)
                        {
                            throw new ToolPackageVerificationException(ToolPackageVerificationFailure.Size, target, $"Server sends more than the {package.Size} bytes the manifest says.");
                        }

                        await file.WriteAsync(buffer.AsMemory(0, count), cancellationToken)
                                  .ConfigureAwait(false);

                        // Progress reports the manifest size as the total, not the server's
                        // announced length.
                        progress?.Report(new Download.Progress(Download.ResultEnum.Running, package.Size, total));
                    }
                }
            }

            // Only a complete package ever carries the package name.
            File.Move(partial, target, overwrite: true);

            // Size, SHA-256, signature and architecture must match what the
            // manifest describes; a mismatch removes the package (catch below).
            VerifyPackage(target, manifest, package);

            Log?.Info($"Tool feed: {target} downloaded and verified ({package.Size} bytes, {manifest.StyleName}, {package.ArchitectureName}).");

            progress?.Report(new Download.Progress(Download.ResultEnum.Success, -1L, -1L));

            return target;
        }
        catch (OperationCanceledException)
        {
            // A half-finished package is good for nothing.
            TryDelete(partial);
            // The target is deleted as well because cancellation can come after the move.
            TryDelete(target);

            progress?.Report(new Download.Progress(Download.ResultEnum.Cancelled, -1L, -1L));

            throw;
        }
        catch (Exception exception)
        {
            TryDelete(partial);
            // A package that failed verification is removed so it is never reused or installed.
            TryDelete(target);

            Log?.Error($"Tool feed: download of {uri} failed: {exception.Message}");

            progress?.Report(new Download.Progress(Download.ResultEnum.Error, -1L, -1L));

            // The original exception is rethrown after cleanup; the progress report only signals
            // the outcome.
            throw;
        }
    }

    /// <summary>
    /// Checks a package file against the manifest: size, SHA-256, Authenticode signature,
    /// the architecture read from the PE headers (not for .msi packages) and, for portable
    /// packages, the file version.
    /// </summary>
    /// <exception cref="ToolPackageVerificationException">The file missed the contract.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="manifest"/> or <paramref name="package"/> is null.</exception>
    public static void VerifyPackage(string filePath, ToolManifest manifest, ToolPackage package)
    {
        if (manifest is null)
        {
            throw new ArgumentNullException(nameof(manifest));
        }

        if (package is null)
        {
            throw new ArgumentNullException(nameof(package));
        }

        if (string.IsNullOrWhiteSpace(filePath))
        {
            throw new ArgumentException("A file path is required.", nameof(filePath));
        }

        var file = new FileInfo(filePath);

        if (!file.Exists)
        {
            throw new ToolPackageVerificationException(ToolPackageVerificationFailure.Missing, filePath, $"{filePath} does not exist.");
        }

        // Size is checked first because it is cheap and rules out hashing a wrong file.
        if (file.Length != package.Size)
        {
            throw new ToolPackageVerificationException(ToolPackageVerificationFailure.Size, filePath, $"{filePath} is {file.Length} bytes, manifest says {package.Size}.");
        }

        var checksum = SHA.ComputeFileSha256Hash(filePath);

        // Case is ignored so upper- and lowercase hex digests both match.
        if (!string.Equals(checksum, package.Sha256, StringComparison.OrdinalIgnoreCase))
        {
            throw new ToolPackageVerificationException(ToolPackageVerificationFailure.Sha256, filePath, $"{filePath} has SHA-256 {checksum}, manifest says {package.Sha256}.");
        }

        if (!OOSignature.IsOurFile(filePath))
        {
            throw new ToolPackageVerificationException(ToolPackageVerificationFailure.Signature, filePath, $"{filePath} is not validly signed by Fabrikam Inc.");
        }

        // The packaged file must be built for the manifest's architecture. An .msi is not a PE
        // file, so its architecture cannot be read from headers.
        if (manifest.Style != ToolPackagingStyle.Msi)
        {
            var architecture = PortableExecutable.TryReadArchitecture(filePath);

            // A null architecture (unreadable headers) never equals the package's, so it fails.
            if (architecture != package.Architecture)
            {
                throw new ToolPackageVerificationException(ToolPackageVerificationFailure.Architecture, filePath, $"{filePath} is built for {(architecture is null ? "an unknown machine" : ToolManifest.ArchitectureName(architecture.Value))}, manifest says {package.ArchitectureName}.");
            }
        }

        // A portable package's file version must be the manifest's version.
        if (manifest.Style == ToolPackagingStyle.Portable)
        {
            var version = ReadFileVersion(filePath);

            // A file with no version info or an all-zero version reads as null and therefore
            // fails.
            if (version != manifest.Version)
            {
                throw new ToolPackageVerificationException(ToolPackageVerificationFailure.Version, filePath, $"{filePath} has file version {version?.ToString() ?? "(none)"}, manifest says {manifest.Version}.");
            }
        }
    }

    /// <summary>The file verifies - equivalent to <see cref="VerifyPackage"/> without the exception.</summary>
    public static bool IsPackageValid(string filePath, ToolManifest manifest, ToolPackage package)
    {
        try
        {
            VerifyPackage(filePath, manifest, package);
            return true;
        }
        catch (Exception)
        {
            // Every failure, including argument errors and I/O exceptions, counts as "not valid".
            return false;
        }
    }

    private static void RequireProductId(Guid productId)
    {
        // Guid.Empty has no feed folder and no staging folder.
        if (productId == Guid.Empty)
        {
            throw new ArgumentException("A tool without a product GUID has no feed.", nameof(productId));
        }
    }

    private static void RequirePackageOf(ToolManifest manifest, ToolPackage package)
    {
        if (manifest is null)
        {
            throw new ArgumentNullException(nameof(manifest));
        }

        if (package is null)
        {
            throw new ArgumentNullException(nameof(package));
        }

        foreach (var candidate in manifest.Packages)
        {
            // Reference identity, not equality: an equal package from another manifest object is
            // rejected.
            if (ReferenceEquals(candidate, package))
            {
                return;
            }
        }

        throw new ArgumentException("The package does not belong to this manifest.", nameof(package));
    }

    /// <param name="stream">The (raw) response stream to read from.</param>
    /// <param name="limit">
    /// Maximum number of bytes read — one byte more and the read stops with <c>null</c> (too large).
    /// </param>
    /// <param name="cancellationToken"></param>
    /// <returns>The bytes read, or <c>null</c> if the limit has been exceeded.</returns>
    private static async Task<byte[]?> ReadBoundedAsync(Stream stream, long limit, CancellationToken cancellationToken)
    {
        using var buffer = new MemoryStream();

        var chunk = new byte[8192];

        for (;;)
        {
            var count = await stream.ReadAsync(chunk, cancellationToken)
                                    .ConfigureAwait(false);

            // A read of zero is end of stream.
            if (count <= 0)
            {
                break;
            }

            // Checked before appending, so at most limit bytes are buffered; exactly limit bytes
            // is still accepted.
            if (buffer.Length + count > limit)
            {
                return null;
            }

#pragma warning disable IDISP004
            // MemoryStream.Write never returns < count.
            buffer.Write(chunk, 0, count);
#pragma warning restore IDISP004
        }

        return buffer.ToArray();
    }

    private static Version? ReadFileVersion(string filePath)
    {
        try
        {
            var info = FileVersionInfo.GetVersionInfo(filePath);

            // All four parts zero is treated as no version at all.
            if (info.FileMajorPart == 0 && info.FileMinorPart == 0 && info.FileBuildPart == 0 && info.FilePrivatePart == 0)
            {
                return null;
            }

            return new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static void TryDelete(string path)
    {
        try
        {
            // A missing file is not an error, so cleanup can run on paths that were never created.
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception)
        {
            // Best effort - a stale partial package is overwritten by the next transaction.
        }
    }
}
