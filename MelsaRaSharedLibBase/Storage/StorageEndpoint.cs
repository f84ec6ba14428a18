namespace MelsaRa.Shared.Lib.Base.Storage
{
    /// <summary>Connection data for one store; Kind picks the store ("local", "s3", "webdav").</summary>
    public record StorageEndpoint
    {
        public string Kind { get; init; } = string.Empty;
        public string Location { get; init; } = string.Empty;
        public string BucketName { get; init; } = string.Empty;
        public string Region { get; init; } = string.Empty;
        public string Prefix { get; init; } = string.Empty;
        public string UserName { get; init; } = string.Empty;
        public string Secret { get; init; } = string.Empty;
        public bool UseSsl { get; init; }
        public TimeSpan Timeout { get; set; }
        public int TransientRetries { get; set; }
    }
}
