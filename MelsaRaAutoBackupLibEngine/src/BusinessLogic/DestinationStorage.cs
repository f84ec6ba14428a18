using System;
using MelsaRa.Shared.Lib.Base.Storage;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;

/// <summary>Tells a remote destination (an address with a scheme: S3, WebDAV) from a folder and opens its store.</summary>
public static class DestinationStorage
{
    /// <summary>True for an address such as "s3://..." or "https://..."; false for drive, share and relative paths.</summary>
    public static bool IsRemote(string? path)
    {
        if (string.IsNullOrWhiteSpace(path)) return false;
        int scheme = path.IndexOf("://", StringComparison.Ordinal);
        // A scheme needs at least two letters, so "C://x" stays a drive path.
        return scheme > 1 && !path.StartsWith(@"\\", StringComparison.Ordinal);
    }

    /// <summary>The store behind a remote destination, or null when no configured destination matches it.</summary>
    public static IFileStore? TryOpen(string root)
    {
        StorageEndpoint? endpoint = DestinationEndpointResolver.Resolve(root);
        return endpoint == null ? null : FileStoreFactory.Create(endpoint);
    }
}
