/*
 * Adapts an S3 bucket, on AWS or an S3-compatible service, to the engine's file store interface,
 * mapping backslash-separated relative paths to object keys below one configured prefix. The
 * constructor turns the storage endpoint into one client and a transfer helper, and every
 * operation then goes through the private key builders and the blocking Run helpers, so callers
 * see synchronous methods. Folders exist only as key prefixes or empty "name/" marker objects, so
 * existence checks, enumeration and deletion all work by listing keys under a prefix. Reads are
 * staged in a temporary file, and uploads can be stopped from their progress callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using MelsaRa.Shared.Lib.Base.Storage;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic
{
    /// <summary>
    /// The <see cref="IFileStore"/> over an S3 bucket (AWS or an S3-compatible service). Relative
    /// paths use backslashes or forward slashes and become keys below the endpoint's prefix;
    /// folders are key prefixes, so the store has no real directories and keeps no timestamps of
    /// its own (an object's time is the time of its upload).
    /// </summary>
    public sealed class S3FileStore : IFileStore
    {
        /// <summary>
        /// Shared by every operation and by the transfer helper; both are released in Dispose.
        /// </summary>
        private readonly AmazonS3Client _client;
        private readonly TransferUtility _transfer;
        private readonly String _bucket;
        private readonly String _location;
        // "" or the prefix with a trailing "/", e.g. "backups/pc1/".
        private readonly String _prefix;

        public S3FileStore( StorageEndpoint endpoint )
        {
            ArgumentNullException.ThrowIfNull( endpoint );
            // An empty bucket name is allowed here and only rejected by EnsureAvailable.
            _bucket = endpoint.BucketName ?? String.Empty;
            _location = (endpoint.Location ?? String.Empty).Trim().TrimEnd( '/' );
            // A prefix like "\backups\pc1\" becomes "backups/pc1", then "backups/pc1/" below, so
            // every key can be built by plain concatenation.
            var prefix = (endpoint.Prefix ?? String.Empty).Replace( '\\', '/' ).Trim().Trim( '/' );
            _prefix = prefix.Length == 0 ? String.Empty : prefix + "/";

            var config = new AmazonS3Config
            {
                // Only the service's own host names know buckets as sub-domains; any other
                // S3-compatible service is addressed as host/bucket/key.
                ForcePathStyle = !_location.Contains( "amazonaws.com", StringComparison.OrdinalIgnoreCase ),
                MaxErrorRetry = Math.Max( 0, endpoint.TransientRetries ),
                // S3-compatible services often do not know the newer checksum headers.
                RequestChecksumCalculation = RequestChecksumCalculation.WHEN_REQUIRED,
                ResponseChecksumValidation = ResponseChecksumValidation.WHEN_REQUIRED
            };
            if ( _location.Length > 0 )
            {
                int scheme = _location.IndexOf( "://", StringComparison.Ordinal );
                var host = scheme < 0 ? _location : _location.Substring( scheme + 3 );
                config.ServiceURL = (endpoint.UseSsl ? "https://" : "http://") + host;
                // Request signing still needs a region name, so "us-east-1" is used when none is
                // given.
                config.AuthenticationRegion = String.IsNullOrEmpty( endpoint.Region ) ? "us-east-1" : endpoint.Region;
            }
            else
                config.RegionEndpoint = RegionEndpoint.GetBySystemName( String.IsNullOrEmpty( endpoint.Region ) ? "us-east-1" : endpoint.Region );
            // Set in both branches, so UseSsl also decides the scheme when the regional endpoint
            // is used.
            config.UseHttp = !endpoint.UseSsl;
            // A zero or negative timeout leaves the client's default in place.
            if ( endpoint.Timeout > TimeSpan.Zero )
                config.Timeout = endpoint.Timeout;

            _client = new AmazonS3Client( new BasicAWSCredentials( endpoint.UserName ?? String.Empty, endpoint.Secret ?? String.Empty ), config );
            _transfer = new TransferUtility( _client );
        }

        /// <summary>
        /// Registered for "s3" when this assembly is loaded.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        public static void Register()
        {
            // Lets the factory create this store for endpoints of kind "s3", without any code
            // referring to the class directly.
            FileStoreFactory.Register( "s3", endpoint => new S3FileStore( endpoint ) );
        }

        public Boolean IsLocalFileSystem => false;
        public Boolean PreservesTimestamps => false;
        public Boolean HasRealDirectories => false;

        public void EnsureAvailable( CancellationToken cancellationToken = default )
        {
            // Checked before any request, so a missing bucket gives a clear message instead of a
            // service error.
            if ( _bucket.Length == 0 )
                throw new InvalidOperationException( "No S3 bucket is configured." );
            try
            {
                // One listing of at most one key proves the address, the credentials and the bucket.
                Run( _client.ListObjectsV2Async( new ListObjectsV2Request { BucketName = _bucket, Prefix = _prefix, MaxKeys = 1 }, cancellationToken ) );
            }
            catch ( AmazonServiceException ex )
            {
                // Service errors are rethrown as IOException, the same type a local store would
                // raise for an unreachable target.
                throw new IOException( "The S3 bucket '" + _bucket + "' at '" + _location + "' cannot be reached: " + ex.Message, ex );
            }
        }

        public Boolean FileExists( String relativePath, CancellationToken cancellationToken = default )
            => Head( Key( relativePath ), cancellationToken ) != null;

        public Boolean DirectoryExists( String relativePath, CancellationToken cancellationToken = default )
        {
            var directory = DirectoryKey( relativePath );
            // The root of the store always exists, even when nothing has been stored below the
            // prefix yet.
            if ( directory == _prefix )
                return true;
            // A folder counts as present when any key starts with its prefix, whether that key is
            // a marker or a file deeper down.
            var response = Run( _client.ListObjectsV2Async( new ListObjectsV2Request { BucketName = _bucket, Prefix = directory, MaxKeys = 1 }, cancellationToken ) );
            return response.S3Objects != null && response.S3Objects.Count > 0;
        }

        /// <summary>A folder is kept as an empty "name/" object, so that an empty one can be listed.</summary>
        public void CreateDirectory( String relativePath, CancellationToken cancellationToken = default )
        {
            var directory = DirectoryKey( relativePath );
            // The root needs no marker, because DirectoryExists treats it as present anyway.
            if ( directory == _prefix )
                return;
            Run( _client.PutObjectAsync( new PutObjectRequest { BucketName = _bucket, Key = directory, ContentBody = String.Empty }, cancellationToken ) );
        }

        public FileStoreEntry GetEntry( String relativePath, CancellationToken cancellationToken = default )
        {
            var relative = Normalize( relativePath );
            // The root has no object of its own, because its key would be the bare prefix, so it
            // skips the HEAD request and goes straight to the folder check.
            if ( relative.Length > 0 )
            {
                // A file wins over a folder of the same name, since the folder check only runs
                // when no object exists at the exact key.
                var head = Head( Key( relativePath ), cancellationToken );
                if ( head != null )
                    return new FileStoreEntry( ToEngine( relative ), isDirectory: false, head.ContentLength, ToUtc( head.LastModified ) );
            }
            return DirectoryExists( relativePath, cancellationToken )
                ? new FileStoreEntry( ToEngine( relative ), isDirectory: true, 0, DateTime.MinValue )
                : null;
        }

        public IEnumerable<FileStoreEntry> Enumerate( String relativePath, Boolean recursive, CancellationToken cancellationToken = default )
        {
            var listed = DirectoryKey( relativePath );
            // Folders below the listed one that only exist as key prefixes are reported once each.
            var directories = new HashSet<String>( StringComparer.Ordinal );
            // Without recursion the "/" delimiter makes the service return direct subfolders as
            // common prefixes and only the direct files as objects. With recursion, every key
            // below is returned and folders are derived from the keys.
            var request = new ListObjectsV2Request { BucketName = _bucket, Prefix = listed, Delimiter = recursive ? null : "/" };
            ListObjectsV2Response response;
            do
            {
                cancellationToken.ThrowIfCancellationRequested();
                response = Run( _client.ListObjectsV2Async( request, cancellationToken ) );
                foreach ( var common in response.CommonPrefixes ?? new List<String>() )
                {
                    // A common prefix such as "backups/pc1/x/a/" becomes "x/a", the same form the
                    // key loop below produces, so the set removes duplicates between the two
                    // sources.
                    var directory = common.Substring( _prefix.Length ).TrimEnd( '/' );
                    if ( directories.Add( directory ) )
                        yield return new FileStoreEntry( ToEngine( directory ), isDirectory: true, 0, DateTime.MinValue );
                }
                foreach ( var item in response.S3Objects ?? new List<S3Object>() )
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Any key no longer than the listed prefix can only be that prefix itself.
                    if ( item.Key.Length <= listed.Length )
                        continue;   // the listed folder's own marker
                    // The relative path is measured from the store's prefix, not from the listed
                    // folder, so entries keep their full path from the store root.
                    var relative = item.Key.Substring( _prefix.Length );
                    // Every folder between the listed one and the key, e.g. "a/" and "a/b/" for "a/b/c.txt".
                    for ( int slash = relative.IndexOf( '/', listed.Length - _prefix.Length ); slash >= 0; slash = relative.IndexOf( '/', slash + 1 ) )
                    {
                        // With prefix "backups/pc1/", listed "backups/pc1/x/" and key
                        // "backups/pc1/x/a/b/c.txt", relative is "x/a/b/c.txt". The search starts
                        // at index 2, finds slashes at 3 and 5, and yields "x\a" and "x\a\b".
                        var directory = relative.Substring( 0, slash );
                        if ( directories.Add( directory ) )
                            yield return new FileStoreEntry( ToEngine( directory ), isDirectory: true, 0, DateTime.MinValue );
                    }
                    // Marker objects ending in "/" have already been reported as folders by the
                    // loop above.
                    if ( !relative.EndsWith( "/", StringComparison.Ordinal ) )
                        yield return new FileStoreEntry( ToEngine( relative ), isDirectory: false, item.Size ?? 0, ToUtc( item.LastModified ) );
                }
                // Results arrive in pages; the token carries the listing forward until the service
                // reports it complete.
                request.ContinuationToken = response.NextContinuationToken;
            } while ( response.IsTruncated == true );
        }

        public void WriteFile( String localSourcePath, String relativeTargetPath, Boolean overwrite,
            FileStoreProgress onProgress = null, CancellationToken cancellationToken = default )
        {
            var key = Key( relativeTargetPath );
            // Without overwrite, an existing object is reported as an error, as a local copy would
            // do.
            if ( !overwrite && Head( key, cancellationToken ) != null )
                throw new IOException( "The file '" + relativeTargetPath + "' already exists in the S3 bucket '" + _bucket + "'." );

            // A "false" from the progress callback cancels the upload like the token does.
            using var stop = CancellationTokenSource.CreateLinkedTokenSource( cancellationToken );
            var request = new TransferUtilityUploadRequest { BucketName = _bucket, Key = key, FilePath = localSourcePath };
            if ( onProgress != null )
                request.UploadProgressEvent += ( sender, e ) =>
                {
                    // The callback gets transferred and total bytes; its "false" cancels only the
                    // linked source, not the caller's token.
                    if ( !onProgress( e.TransferredBytes, e.TotalBytes ) )
                        stop.Cancel();
                };
            try
            {
                Run( _transfer.UploadAsync( request, stop.Token ) );
            }
            catch ( OperationCanceledException ) when ( !cancellationToken.IsCancellationRequested )
            {
                // Only a stop requested through the callback ends here. When the caller's token
                // was cancelled, the OperationCanceledException passes through unchanged.
                throw new MelsaRa.Shared.Lib.Base.Support.UserCanceledException();
            }
        }

        public void WriteBytes( String relativePath, Byte[] content, CancellationToken cancellationToken = default )
        {
            // A null array stores an empty object.
            using var stream = new MemoryStream( content ?? Array.Empty<Byte>(), writable: false );
            // The using statement owns the stream, so the request must not close it.
            Run( _client.PutObjectAsync( new PutObjectRequest { BucketName = _bucket, Key = Key( relativePath ), InputStream = stream, AutoCloseStream = false }, cancellationToken ) );
        }

        /// <summary>
        /// The object is fetched into a temporary file that is deleted when the stream closes, so
        /// the caller gets a seekable stream with a length, as from a local file.
        /// </summary>
        public Stream OpenRead( String relativePath, CancellationToken cancellationToken = default )
        {
            GetObjectResponse response;
            try
            {
                response = Run( _client.GetObjectAsync( new GetObjectRequest { BucketName = _bucket, Key = Key( relativePath ) }, cancellationToken ) );
            }
            catch ( AmazonS3Exception ex ) when ( ex.StatusCode == HttpStatusCode.NotFound )
            {
                // A missing object is reported as FileNotFoundException, the same type a local
                // file open raises.
                throw new FileNotFoundException( "The file '" + relativePath + "' is not in the S3 bucket '" + _bucket + "'.", relativePath, ex );
            }
            // The response and its network stream are released once the copy is done, so the
            // caller holds only the temporary file.
            using ( response )
                return TempCopy( response.ResponseStream, cancellationToken );
        }

        public void DeleteFile( String relativePath, CancellationToken cancellationToken = default )
            => Run( _client.DeleteObjectAsync( new DeleteObjectRequest { BucketName = _bucket, Key = Key( relativePath ) }, cancellationToken ) );

        public void DeleteDirectory( String relativePath, Boolean recursive, CancellationToken cancellationToken = default )
        {
            var directory = DirectoryKey( relativePath );
            var keys = new List<String>();
            var request = new ListObjectsV2Request { BucketName = _bucket, Prefix = directory };
            ListObjectsV2Response response;
            do
            {
                response = Run( _client.ListObjectsV2Async( request, cancellationToken ) );
                // All keys are collected first, including the folder's own marker. A folder that
                // does not exist yields no keys and deletes nothing without error.
                keys.AddRange( (response.S3Objects ?? new List<S3Object>()).Select( o => o.Key ) );
                request.ContinuationToken = response.NextContinuationToken;
            } while ( response.IsTruncated == true );

            // Like a local folder, a folder with content is only removed when asked to be recursive.
            if ( !recursive && keys.Any( k => k != directory ) )
                throw new IOException( "The folder '" + relativePath + "' in the S3 bucket '" + _bucket + "' is not empty." );
            // Each bulk delete request can name at most 1000 keys, so the keys are sent in groups
            // of that size.
            foreach ( var batch in keys.Chunk( 1000 ) )
                Run( _client.DeleteObjectsAsync( new DeleteObjectsRequest
                {
                    BucketName = _bucket,
                    Objects = batch.Select( k => new KeyVersion { Key = k } ).ToList()
                }, cancellationToken ) );
        }

        /// <summary>S3 has no rename: the object is copied to its new key, then the old key is deleted.</summary>
        public void Move( String relativeSourcePath, String relativeTargetPath, CancellationToken cancellationToken = default )
        {
            var source = Key( relativeSourcePath );
            var target = Key( relativeTargetPath );
            try
            {
                // When the copy fails, the source is left in place.
                Run( _client.CopyObjectAsync( new CopyObjectRequest
                {
                    SourceBucket = _bucket, SourceKey = source, DestinationBucket = _bucket, DestinationKey = target
                }, cancellationToken ) );
            }
            catch ( AmazonS3Exception ex ) when ( ex.StatusCode == HttpStatusCode.NotFound )
            {
                throw new FileNotFoundException( "The file '" + relativeSourcePath + "' is not in the S3 bucket '" + _bucket + "'.", relativeSourcePath, ex );
            }
            // The source is deleted only after the copy succeeded, so between the two calls both
            // keys exist.
            Run( _client.DeleteObjectAsync( new DeleteObjectRequest { BucketName = _bucket, Key = source }, cancellationToken ) );
        }

        /// <summary>An object's time is set by the service at upload; it cannot be changed.</summary>
        public void SetLastWriteTimeUtc( String relativePath, DateTime lastWriteTimeUtc, CancellationToken cancellationToken = default )
        {
        }

        /// <summary>S3 reports no capacity.</summary>
        public (Int64 totalBytes, Int64 availableBytes)? GetCapacity( CancellationToken cancellationToken = default ) => null;

        public void Dispose()
        {
            // The transfer helper is built on the client, so it is disposed first.
            _transfer.Dispose();
            _client.Dispose();
        }

        private GetObjectMetadataResponse Head( String key, CancellationToken cancellationToken )
        {
            try
            {
                // Only a 404 means "absent"; access or network errors propagate to the caller.
                return Run( _client.GetObjectMetadataAsync( new GetObjectMetadataRequest { BucketName = _bucket, Key = key }, cancellationToken ) );
            }
            catch ( AmazonS3Exception ex ) when ( ex.StatusCode == HttpStatusCode.NotFound )
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the object key for a file; an empty path gives the bare prefix.
        /// </summary>
        private String Key( String relativePath ) => _prefix + Normalize( relativePath );

        /// <summary>The key prefix of a folder: "" or "prefix/" for the root, "prefix/a/b/" below it.</summary>
        private String DirectoryKey( String relativePath )
        {
            var relative = Normalize( relativePath );
            return relative.Length == 0 ? _prefix : _prefix + relative + "/";
        }

        /// <summary>Backslashes become "/" and separators at both ends are cut, e.g. "\a\b\" becomes "a/b".</summary>
        internal static String Normalize( String relativePath )
            => (relativePath ?? String.Empty).Replace( '\\', '/' ).Trim( '/' );

        /// <summary>A key below the prefix in the engine's form, with backslashes.</summary>
        internal static String ToEngine( String relative ) => relative.Replace( '/', '\\' );

        /// <summary>
        /// A missing time becomes DateTime.MinValue, the same value used for folders.
        /// </summary>
        private static DateTime ToUtc( DateTime? time )
            => time.HasValue ? time.Value.ToUniversalTime() : DateTime.MinValue;

        internal static Stream TempCopy( Stream source, CancellationToken cancellationToken )
        {
            // DeleteOnClose removes the temporary file when the returned stream is disposed,
            // whether by the caller or by the catch below.
            var temp = new FileStream( Path.GetTempFileName(), FileMode.Create, FileAccess.ReadWrite, FileShare.None,
                81920, FileOptions.DeleteOnClose );
            try
            {
                source.CopyToAsync( temp, 81920, cancellationToken ).GetAwaiter().GetResult();
                // Rewound so the caller reads from the start.
                temp.Position = 0;
                return temp;
            }
            catch
            {
                temp.Dispose();
                throw;
            }
        }

        /// <summary>
        /// GetAwaiter().GetResult() blocks and rethrows the task's own exception rather than an
        /// AggregateException, which lets the callers' filters on AmazonS3Exception and
        /// OperationCanceledException match.
        /// </summary>
        private static T Run<T>( System.Threading.Tasks.Task<T> task ) => task.GetAwaiter().GetResult();

        private static void Run( System.Threading.Tasks.Task task ) => task.GetAwaiter().GetResult();
    }
}
