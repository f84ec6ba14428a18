using System;
using System.Collections.Generic;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.Windows;
using MelsaRa.Shared.Lib.Base.Storage;
using static MelsaRa.Shared.Lib.Base.Logging.Internals;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;

/// <summary>
/// Resolves a destination path or URL into the storage endpoint the copy has to go through.
///
/// <para>
/// The destination may arrive as a file path (a share) or as a URL. Both forms are matched
/// against the configured destinations, whose stored credentials are then used.
/// </para>
/// </summary>
public static class DestinationEndpointResolver
{
    /// <summary>Credential scheme under which S3 credentials are stored.</summary>
    private const string S3CredentialScheme = "s3://";

    /// <summary>Credential scheme under which WebDAV credentials are stored.</summary>
    private const string WebDavCredentialScheme = "webdav://";

    /// <summary>
    /// The reachable endpoint behind <paramref name="pathOrUri"/> - or <c>null</c> when no
    /// configured destination matches, the path leaves the destination, or credentials are missing.
    ///
    /// <para>
    /// The configured destination whose stored address the candidate starts with is used - the
    /// longest such address; what follows it becomes the sub-path of the backup.
    /// </para>
    /// </summary>
    public static StorageEndpoint Resolve(string pathOrUri)
    {
        if (string.IsNullOrWhiteSpace(pathOrUri)) return null;

        BackupDestinationEntry entry = FindEntry(pathOrUri);
        if (entry == null)
        {
            Log?.Error("No configured destination matches '{0}' - the run cannot open it.", pathOrUri);
            return null;
        }

        // Rejected before any credential lookup, so a path that climbs out with ".." never reaches
        // an endpoint.
        if (!TrySplitSubPath(pathOrUri, entry, out string[] subPath))
        {
            Log?.Error("The destination '{0}' leaves its configured destination '{1}' ('..') - refused.", pathOrUri, entry.Name);
            return null;
        }

        string address = (entry.Path ?? string.Empty).Trim();
        string body = StripScheme(address);

        if (IsS3(entry.Type, address))
        {
            // The last "/" separates location from bucket: "host.example/backups" gives location
            // "host.example" and bucket "backups"; no "/" or one at the start fails.
            int slash = body.LastIndexOf('/');
            if (slash <= 0)
            {
                Log?.Error("The S3 destination '{0}' has no bucket in its address '{1}'.", entry.Name, address);
                return null;
            }

            string location = body.Substring(0, slash);
            string bucket = body.Substring(slash + 1);

            string credentialKey = S3CredentialScheme + location + "/" + bucket;
            WindowsCredentialStore.TryRead(credentialKey, out string accessKey, out string secretKey);

            if (string.IsNullOrEmpty(accessKey) || string.IsNullOrEmpty(secretKey))
            {
                Log?.Error("The S3 destination '{0}' has no stored credentials (key '{1}'). Open it once in the destination dialog to enter them.", entry.Name, credentialKey);
                return null;
            }

            return new StorageEndpoint
            {
                Kind = "s3",
                Location = location,
                BucketName = bucket,
                Region = entry.Region ?? string.Empty,
                Prefix = subPath.Length == 0 ? (entry.Prefix ?? string.Empty) : CombineS3Prefix(entry.Prefix, subPath),
                UserName = accessKey,
                Secret = secretKey,
                UseSsl = UseSslFor(address, entry.UseSsl)
            };
        }

        // WebDAV credentials are stored per host: the address without scheme, up to the first '/'.
        string host = body;
        int firstSeparator = host.IndexOf('/');
        if (firstSeparator > 0) host = host.Substring(0, firstSeparator);

        // WebDAV proceeds even without stored credentials; missing ones become empty strings
        // rather than a refusal.
        WindowsCredentialStore.TryRead(WebDavCredentialScheme + host, out string userName, out string password);

        StorageEndpoint webDav = new()
        {
            Kind = "webdav",
            Location = address,
            Prefix = string.Join("/", Array.ConvertAll(subPath, System.Uri.EscapeDataString)),
            UserName = userName ?? string.Empty,
            Secret = password ?? string.Empty,
            UseSsl = UseSslFor(address, entry.UseSsl)
        };

        // WebDAV has no implicit folder creation: the sub-path's collection is created before the copy uses it.
        if (subPath.Length > 0) EnsurePairCollection(webDav, subPath, entry.Name);

        return webDav;
    }

    // Short timeout for creating the collection, so that an unreachable destination does not hold up the run.
    private static readonly TimeSpan PairCollectionTimeout = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Creates a pair's collection on its WebDAV destination before the copy uses it, under its own
    /// short timeout and a single attempt - the failure is logged, never thrown.
    /// </summary>
    private static void EnsurePairCollection(StorageEndpoint pairEndpoint, string[] subPath, string destinationName)
    {
        try
        {
            // The probe is a copy with an empty prefix, so the sub-path is created relative to the
            // destination root and the returned endpoint keeps its prefix.
            StorageEndpoint probe = pairEndpoint with { Prefix = string.Empty };
            // The shorter of the endpoint's timeout and 30 s is used, so a smaller configured
            // timeout is never raised.
            probe.Timeout = pairEndpoint.Timeout > PairCollectionTimeout ? PairCollectionTimeout : pairEndpoint.Timeout;
            probe.TransientRetries = 0;

            using IFileStore store = FileStoreFactory.Create(probe);
            store.CreateDirectory(string.Join("\\", subPath));
        }
        catch (Exception ex)
        {
            Log?.Warning("Creating the folder '{0}' on the WebDAV destination '{1}' failed: {2}", string.Join("/", subPath), destinationName, ex.Message);
        }
    }

    /// <summary>
    /// The configured destination the candidate starts with - the longest matching stored
    /// address, and only where the candidate really opens that folder: at the end of it or
    /// with a sub-path behind it.
    /// </summary>
    private static BackupDestinationEntry FindEntry(string pathOrUri)
    {
        BackupDestinationEntry best = null;
        int bestLength = -1;

        foreach (BackupDestinationEntry entry in AppConfig.Settings.BackupDestinations)
        {
            if (entry == null || string.IsNullOrWhiteSpace(entry.Path)) continue;

            string address = TrimAddress(entry.Path);
            if (!pathOrUri.StartsWith(address, StringComparison.OrdinalIgnoreCase)) continue;

            // The candidate must end at the address or continue with a separator, so
            // "\\srv\backup2" does not match the entry "\\srv\backup".
            if (pathOrUri.Length > address.Length && !IsSeparator(pathOrUri[address.Length])) continue;

            // Strictly longer wins; between entries with equal address length the first one in
            // configuration order is kept.
            if (address.Length > bestLength)
            {
                best = entry;
                bestLength = address.Length;
            }
        }

        return best;
    }

    /// <summary>
    /// What the candidate adds beyond the entry's address, as sub-path segments - empty when
    /// it opens the destination itself. A <c>..</c> segment is rejected, so that every accepted
    /// candidate stays inside the destination.
    /// </summary>
    private static bool TrySplitSubPath(string pathOrUri, BackupDestinationEntry entry, out string[] subPath)
    {
        // The Min guards against a shorter candidate, though FindEntry only returns entries whose
        // trimmed address the candidate starts with.
        string rest = pathOrUri.Substring(Math.Min(TrimAddress(entry.Path).Length, pathOrUri.Length));
        List<string> parts = new();

        foreach (string raw in rest.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
        {
            string part = raw.Trim();
            // Empty and "." segments are dropped, so "a/./b" and "a//b" both give the sub-path
            // a/b.
            if (part.Length == 0 || part == ".") continue;
            if (part == "..")
            {
                subPath = Array.Empty<string>();
                return false;
            }

            parts.Add(part);
        }

        subPath = parts.ToArray();
        return true;
    }

    /// <summary>The entry's S3 prefix with the candidate's sub-path below it.</summary>
    private static string CombineS3Prefix(string entryPrefix, string[] subPath)
    {
        string prefix = (entryPrefix ?? string.Empty).Replace('\\', '/').Trim().Trim('/');
        string rest = string.Join("/", subPath);

        return prefix.Length == 0 ? rest : prefix + "/" + rest;
    }

    private static string TrimAddress(string path) => path.Trim().TrimEnd('/', '\\');

    private static bool IsSeparator(char c) => c == '/' || c == '\\';

    private static bool IsS3(string type, string address)
    {
        if (!string.IsNullOrEmpty(type))
        {
            // An explicit type overrides the address heuristics below; any other type falls
            // through to them.
            if (type.Equals("S3Compatible", StringComparison.OrdinalIgnoreCase) || type.Equals("S3", StringComparison.OrdinalIgnoreCase)) return true;
            if (type.Equals("WebDav", StringComparison.OrdinalIgnoreCase)) return false;
        }

        return address.StartsWith(S3CredentialScheme, StringComparison.OrdinalIgnoreCase)
            || address.Contains(".s3.", StringComparison.OrdinalIgnoreCase)
            || address.Contains("s3.amazonaws.com", StringComparison.OrdinalIgnoreCase);
    }

    private static bool UseSslFor(string address, bool fallback)
    {
        if (address.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) return true;
        if (address.StartsWith("http://", StringComparison.OrdinalIgnoreCase)) return false;
        return fallback;
    }

    private static string StripScheme(string url)
    {
        int schemeIndex = url.IndexOf("://", StringComparison.Ordinal);
        // Trailing "/" is removed so the bucket split and host extraction do not see an empty last
        // segment.
        return (schemeIndex < 0 ? url : url.Substring(schemeIndex + 3)).TrimEnd('/');
    }
}
