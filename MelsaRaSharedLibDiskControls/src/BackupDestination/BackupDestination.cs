namespace MelsaRa.Shared.Lib.DiskControls.BackupDestination
{
    public enum BackupDestinationType
    {
        LocalDrive,
        NetworkDrive,
        S3,
        WebDav,
    }

    public enum BackupDestinationStatus
    {
        Valid,
        NotAvailable,
    }

    /// <summary>
    /// One place backups can go to: a local folder, a network share, an S3 bucket or a WebDAV
    /// server. Configured destinations are stored by the application; unconfigured ones are
    /// detected drives offered as new locations.
    /// </summary>
    public class BackupDestination
    {
        public string Id { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public BackupDestinationType Type { get; set; }
        public string PathOrUri { get; set; } = string.Empty;
        public bool IsConfigured { get; set; }
        public bool IsAvailable { get; set; }
        public BackupDestinationStatus Status { get; set; }
        public long FreeSpace { get; set; }
        public long TotalSpace { get; set; }
        public bool IsPrimary { get; set; }
        public string S3Region { get; set; } = string.Empty;
        public string S3PathPrefix { get; set; } = string.Empty;
        public bool S3UseSsl { get; set; } = true;
        public string WebDavBasePath { get; set; } = string.Empty;
        public bool WebDavUseSsl { get; set; } = true;

        /// <summary>
        /// Key under which the destination's user name and password are stored: the share root
        /// for a network share, "s3://location/bucket" for S3 and "webdav://host" for WebDAV.
        /// Local folders need no credential and give an empty key.
        /// </summary>
        public string GetCredentialKey()
        {
            string path = (PathOrUri ?? string.Empty).Trim();
            switch (Type)
            {
                case BackupDestinationType.NetworkDrive:
                    return BackupDestinationUri.ShareRootOf(path);
                case BackupDestinationType.S3:
                    return BackupDestinationUri.S3Scheme + BackupDestinationUri.StripScheme(path);
                case BackupDestinationType.WebDav:
                    string host = BackupDestinationUri.StripScheme(path);
                    int slash = host.IndexOf('/');
                    if (slash > 0) host = host.Substring(0, slash);
                    return BackupDestinationUri.WebDavCredentialScheme + host;
                default:
                    return string.Empty;
            }
        }
    }
}
