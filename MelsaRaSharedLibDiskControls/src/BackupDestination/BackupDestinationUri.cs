using System;

namespace MelsaRa.Shared.Lib.DiskControls.BackupDestination
{
    /// <summary>
    /// Address forms of destinations: S3 as "s3://location/bucket", WebDAV as
    /// "http(s)://host[:port]/basePath", network shares as UNC paths, anything else a local path.
    /// </summary>
    public static class BackupDestinationUri
    {
        internal const string S3Scheme = "s3://";
        internal const string WebDavCredentialScheme = "webdav://";

        public static bool IsRemoteUri(string pathOrUri)
        {
            if (string.IsNullOrWhiteSpace(pathOrUri)) return false;
            string s = pathOrUri.Trim();
            return s.StartsWith(S3Scheme, StringComparison.OrdinalIgnoreCase)
                || s.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                || s.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>A remote address with a host; for S3 also with a bucket.</summary>
        public static bool IsWellFormedRemoteUri(string pathOrUri)
        {
            if (!IsRemoteUri(pathOrUri)) return false;
            if (!Uri.TryCreate(pathOrUri.Trim(), UriKind.Absolute, out Uri? uri) || string.IsNullOrEmpty(uri.Host)) return false;
            if (DetermineType(pathOrUri) == BackupDestinationType.S3)
            {
                string body = StripScheme(pathOrUri.Trim());
                return body.LastIndexOf('/') > 0;
            }
            return true;
        }

        public static BackupDestinationType DetermineType(string? pathOrUri)
        {
            if (string.IsNullOrWhiteSpace(pathOrUri)) return BackupDestinationType.LocalDrive;
            string s = pathOrUri.Trim();
            if (s.StartsWith(S3Scheme, StringComparison.OrdinalIgnoreCase)) return BackupDestinationType.S3;
            if (IsRemoteUri(s))
            {
                return s.Contains(".s3.", StringComparison.OrdinalIgnoreCase) || s.Contains("s3.amazonaws.com", StringComparison.OrdinalIgnoreCase)
                    ? BackupDestinationType.S3
                    : BackupDestinationType.WebDav;
            }
            if (s.StartsWith(@"\\", StringComparison.Ordinal) || s.StartsWith("//", StringComparison.Ordinal)) return BackupDestinationType.NetworkDrive;
            return BackupDestinationType.LocalDrive;
        }

        /// <summary>Fills the S3 or WebDAV fields of <paramref name="destination"/> from its address.</summary>
        public static void Rehydrate(BackupDestination destination)
        {
            string s = (destination.PathOrUri ?? string.Empty).Trim();
            switch (destination.Type)
            {
                case BackupDestinationType.S3:
                    destination.S3UseSsl = !s.StartsWith("http://", StringComparison.OrdinalIgnoreCase);
                    destination.S3Region = RegionOf(StripScheme(s));
                    break;
                case BackupDestinationType.WebDav:
                    if (Uri.TryCreate(s, UriKind.Absolute, out Uri? uri))
                    {
                        destination.WebDavUseSsl = uri.Scheme == Uri.UriSchemeHttps;
                        destination.WebDavBasePath = Uri.UnescapeDataString(uri.AbsolutePath).Trim('/');
                    }
                    break;
            }
        }

        /// <summary>The region in an AWS host name such as "s3.eu-central-1.amazonaws.com", else "".</summary>
        private static string RegionOf(string body)
        {
            int slash = body.IndexOf('/');
            string host = slash >= 0 ? body.Substring(0, slash) : body;
            string[] parts = host.Split('.');
            int s3 = Array.FindIndex(parts, p => p.Equals("s3", StringComparison.OrdinalIgnoreCase));
            if (s3 >= 0 && s3 + 2 < parts.Length && parts[s3 + 1] != "amazonaws") return parts[s3 + 1];
            return string.Empty;
        }

        internal static string StripScheme(string url)
        {
            int schemeIndex = url.IndexOf("://", StringComparison.Ordinal);
            return (schemeIndex < 0 ? url : url.Substring(schemeIndex + 3)).TrimEnd('/');
        }

        /// <summary>"\\server\share" of a UNC path, or "" when the path is not one.</summary>
        internal static string ShareRootOf(string path)
        {
            string p = path.Replace('/', '\\');
            if (!p.StartsWith(@"\\", StringComparison.Ordinal)) return string.Empty;
            string[] parts = p.Substring(2).Split('\\', StringSplitOptions.RemoveEmptyEntries);
            return parts.Length >= 2 ? @"\\" + parts[0] + @"\" + parts[1] : string.Empty;
        }
    }

    public static class BackupDestinationNaming
    {
        /// <summary>Display name of a local folder destination: "Folder (D:)", or the drive for a root.</summary>
        public static string ForLocalFolder(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return string.Empty;
            string trimmed = path.TrimEnd('\\', '/');
            string root = (System.IO.Path.GetPathRoot(path) ?? string.Empty).TrimEnd('\\', '/');
            string leaf = System.IO.Path.GetFileName(trimmed);
            if (string.IsNullOrEmpty(leaf) || string.Equals(trimmed, root, StringComparison.OrdinalIgnoreCase))
            {
                return string.IsNullOrEmpty(root) ? trimmed : root;
            }
            return string.IsNullOrEmpty(root) ? leaf : leaf + " (" + root + ")";
        }
    }
}
