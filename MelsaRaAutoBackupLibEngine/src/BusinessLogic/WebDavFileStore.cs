/*
 * Maps the engine's file-store operations onto WebDAV requests against one root collection, which
 * the constructor builds once from the endpoint. Every request goes through Send, which rebuilds
 * the request for each attempt and retries network failures and 5xx answers. The operations then
 * turn 404 into a null entry, an empty listing, a no-op delete or a FileNotFoundException, and
 * turn other refusals into IOException through Failure. PROPFIND answers are parsed by
 * ParseMultiStatus into entries relative to the root, and GetEntry, FileExists, DirectoryExists
 * and Enumerate all rely on that parser. Writes and moves first create missing parent collections,
 * using a cache of known collections that deletes and moves empty again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using MelsaRa.Shared.Lib.Base.Storage;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic
{
    /// <summary>
    /// The <see cref="IFileStore"/> over a WebDAV server (PROPFIND, GET, PUT, MKCOL, MOVE, DELETE)
    /// with basic authentication. The endpoint's location is the server address with its base
    /// path; the prefix (already URL-escaped) is the folder below it that the store works in.
    /// Relative paths use backslashes or forward slashes.
    /// </summary>
    public sealed class WebDavFileStore : IFileStore
    {
        /// <summary>
        /// XML elements in multistatus answers are matched by this namespace, whatever prefix the
        /// server gives it.
        /// </summary>
        private static readonly XNamespace Dav = "DAV:";
        private static readonly HttpMethod PropFind = new( "PROPFIND" );
        private static readonly HttpMethod MkCol = new( "MKCOL" );
        private static readonly HttpMethod MoveMethod = new( "MOVE" );

        private readonly HttpClient _http;
        // The store's root collection, always with a trailing "/".
        private readonly Uri _root;
        /// <summary>
        /// Extra attempts after the first one, never negative; 2 allows up to three sends of one
        /// request.
        /// </summary>
        private readonly Int32 _retries;
        // Collections known to exist, so that writing many files into one folder asks for it once.
        private readonly HashSet<String> _knownCollections = new( StringComparer.Ordinal );

        public WebDavFileStore( StorageEndpoint endpoint )
        {
            ArgumentNullException.ThrowIfNull( endpoint );
            var location = (endpoint.Location ?? String.Empty).Trim();
            // Only the host and base path are kept from the location; any scheme written there is
            // dropped, and UseSsl alone picks http or https.
            int scheme = location.IndexOf( "://", StringComparison.Ordinal );
            var body = (scheme < 0 ? location : location.Substring( scheme + 3 )).Trim( '/' );
            // Backslashes become slashes and outer slashes are trimmed, so a prefix of "a\b\" ends
            // up as the two segments "a/b" below the base path.
            var prefix = (endpoint.Prefix ?? String.Empty).Replace( '\\', '/' ).Trim( '/' );
            // The trailing "/" is what lets UriOf resolve relative paths below the root; without
            // it, the last root segment would be replaced instead of extended.
            _root = new Uri( (endpoint.UseSsl ? "https://" : "http://") + body + "/" + (prefix.Length == 0 ? String.Empty : prefix + "/") );
            _retries = Math.Max( 0, endpoint.TransientRetries );

            _http = new HttpClient();
            if ( endpoint.Timeout > TimeSpan.Zero )
                _http.Timeout = endpoint.Timeout;
            // The credentials are sent as Base64 of the UTF-8 text "user:secret", set once on the
            // client so every request carries them; a null secret gives "user:".
            if ( !String.IsNullOrEmpty( endpoint.UserName ) )
                _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue( "Basic",
                    Convert.ToBase64String( Encoding.UTF8.GetBytes( endpoint.UserName + ":" + (endpoint.Secret ?? String.Empty) ) ) );
        }

        /// <summary>
        /// Registered for "webdav" when this assembly is loaded.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        public static void Register()
        {
            // A module initializer runs when the assembly is loaded, so the factory knows the
            // "webdav" kind before any endpoint is opened.
            FileStoreFactory.Register( "webdav", endpoint => new WebDavFileStore( endpoint ) );
        }

        public Boolean IsLocalFileSystem => false;
        /// <summary>
        /// False because SetLastWriteTimeUtc does nothing here; callers see the server's upload
        /// time instead of the source file's time.
        /// </summary>
        public Boolean PreservesTimestamps => false;
        public Boolean HasRealDirectories => true;

        public void EnsureAvailable( CancellationToken cancellationToken = default )
        {
            // A Depth 0 PROPFIND on the root both checks the credentials and tells whether the
            // root collection exists.
            using var response = Send( () => PropFindRequest( _root, "0", AllProps ), cancellationToken );
            // A missing root collection is created, as a missing local folder is.
            if ( response.StatusCode == HttpStatusCode.NotFound )
            {
                // MKCOL creates only the last level of the root; if a parent of the prefix is
                // missing, the server refuses the request and Failure reports it.
                using var created = Send( () => new HttpRequestMessage( MkCol, _root ), cancellationToken );
                if ( !created.IsSuccessStatusCode )
                    throw Failure( "create the folder", _root, created );
                return;
            }
            if ( !response.IsSuccessStatusCode )
                throw Failure( "open", _root, response );
        }

        /// <summary>
        /// A null entry (404) fails the pattern, so a missing path gives false rather than an
        /// exception.
        /// </summary>
        public Boolean FileExists( String relativePath, CancellationToken cancellationToken = default )
            => GetEntry( relativePath, cancellationToken ) is { IsDirectory: false };

        public Boolean DirectoryExists( String relativePath, CancellationToken cancellationToken = default )
            => GetEntry( relativePath, cancellationToken ) is { IsDirectory: true };

        /// <summary>Creates the collection and every missing one above it (below the store's root).</summary>
        public void CreateDirectory( String relativePath, CancellationToken cancellationToken = default )
        {
            var segments = Segments( relativePath );
            // Each prefix is created in turn; for "a/b/c" the collections "a", "a/b" and "a/b/c"
            // are asked for, in that order, because MKCOL cannot create parents.
            for ( int i = 1; i <= segments.Length; i++ )
            {
                var path = String.Join( "/", segments.Take( i ) );
                if ( _knownCollections.Contains( path ) )
                    continue;
                var uri = UriOf( path, collection: true );
                using var response = Send( () => new HttpRequestMessage( MkCol, uri ), cancellationToken );
                // 405: the collection is already there.
                if ( !response.IsSuccessStatusCode && response.StatusCode != HttpStatusCode.MethodNotAllowed )
                    throw Failure( "create the folder", uri, response );
                // Recorded only after success or 405, so later writes into the same folder skip
                // the MKCOL round trip.
                _knownCollections.Add( path );
            }
        }

        public FileStoreEntry GetEntry( String relativePath, CancellationToken cancellationToken = default )
        {
            // Sent without a trailing slash, so this works for both files and collections; the
            // parsed entry says which one it is.
            var uri = UriOf( S3FileStore.Normalize( relativePath ), collection: false );
            using var response = Send( () => PropFindRequest( uri, "0", AllProps ), cancellationToken );
            if ( response.StatusCode == HttpStatusCode.NotFound )
                return null;
            if ( !response.IsSuccessStatusCode )
                throw Failure( "read", uri, response );
            // With Depth 0 the answer holds just the resource itself, so the first parsed entry is
            // the one asked for; null if the answer had none inside the root.
            return ParseMultiStatus( response, cancellationToken ).FirstOrDefault();
        }

        /// <summary>
        /// Lists a collection level by level (Depth 1), as many servers refuse "Depth: infinity".
        /// A missing collection gives an empty listing.
        /// </summary>
        public IEnumerable<FileStoreEntry> Enumerate( String relativePath, Boolean recursive, CancellationToken cancellationToken = default )
        {
            // A breadth-first queue of folders still to list; as an iterator, nothing is sent
            // until the caller starts enumerating.
            var pending = new Queue<String>();
            pending.Enqueue( S3FileStore.Normalize( relativePath ) );
            while ( pending.Count > 0 )
            {
                cancellationToken.ThrowIfCancellationRequested();
                var folder = pending.Dequeue();
                var uri = UriOf( folder, collection: true );
                List<FileStoreEntry> entries;
                using ( var response = Send( () => PropFindRequest( uri, "1", AllProps ), cancellationToken ) )
                {
                    // A folder that is missing, or vanished while the listing ran, is skipped, so
                    // an absent root gives no entries instead of an error.
                    if ( response.StatusCode == HttpStatusCode.NotFound )
                        continue;
                    if ( !response.IsSuccessStatusCode )
                        throw Failure( "list", uri, response );
                    // The entries are materialised inside the using block, so the response is
                    // disposed before the first yield and no connection is held while the caller
                    // works.
                    entries = ParseMultiStatus( response, cancellationToken ).ToList();
                }
                var self = S3FileStore.ToEngine( folder );
                foreach ( var entry in entries )
                {
                    // The collection itself is part of its Depth 1 answer.
                    if ( String.Equals( entry.RelativePath, self, StringComparison.Ordinal ) )
                        continue;
                    yield return entry;
                    if ( recursive && entry.IsDirectory )
                        pending.Enqueue( entry.RelativePath.Replace( '\\', '/' ) );
                }
            }
        }

        public void WriteFile( String localSourcePath, String relativeTargetPath, Boolean overwrite,
            FileStoreProgress onProgress = null, CancellationToken cancellationToken = default )
        {
            var relative = S3FileStore.Normalize( relativeTargetPath );
            // The existence check is a separate PROPFIND before the upload; with overwrite true,
            // PUT simply replaces the file.
            if ( !overwrite && FileExists( relative, cancellationToken ) )
                throw new IOException( "The file '" + relativeTargetPath + "' already exists on the WebDAV server." );
            CreateParent( relative, cancellationToken );
            var uri = UriOf( relative, collection: false );
            using var response = Send( () =>
            {
                // The file is opened inside the factory because each attempt needs an unread
                // stream; disposing the request disposes the content, and with it this stream.
                var source = new FileStream( localSourcePath, FileMode.Open, FileAccess.Read, FileShare.Read );
                var content = new StreamContent( new ProgressStream( source, onProgress, cancellationToken ) );
                // With the length known up front, HttpClient sends a Content-Length header instead
                // of a chunked body.
                content.Headers.ContentLength = source.Length;
                return new HttpRequestMessage( HttpMethod.Put, uri ) { Content = content };
            }, cancellationToken );
            if ( !response.IsSuccessStatusCode )
                throw Failure( "write", uri, response );
        }

        public void WriteBytes( String relativePath, Byte[] content, CancellationToken cancellationToken = default )
        {
            var relative = S3FileStore.Normalize( relativePath );
            CreateParent( relative, cancellationToken );
            var uri = UriOf( relative, collection: false );
            // No overwrite check here: PUT always replaces the file, and null content writes an
            // empty file.
            using var response = Send( () => new HttpRequestMessage( HttpMethod.Put, uri )
            {
                Content = new ByteArrayContent( content ?? Array.Empty<Byte>() )
            }, cancellationToken );
            if ( !response.IsSuccessStatusCode )
                throw Failure( "write", uri, response );
        }

        /// <summary>
        /// The file is fetched into a temporary file that is deleted when the stream closes, so
        /// the caller gets a seekable stream with a length, as from a local file.
        /// </summary>
        public Stream OpenRead( String relativePath, CancellationToken cancellationToken = default )
        {
            var uri = UriOf( S3FileStore.Normalize( relativePath ), collection: false );
            // ResponseHeadersRead keeps HttpClient from buffering the whole body in memory; the
            // body is streamed into the temporary copy.
            using var response = Send( () => new HttpRequestMessage( HttpMethod.Get, uri ), cancellationToken, HttpCompletionOption.ResponseHeadersRead );
            if ( response.StatusCode == HttpStatusCode.NotFound )
                throw new FileNotFoundException( "The file '" + relativePath + "' is not on the WebDAV server.", relativePath );
            if ( !response.IsSuccessStatusCode )
                throw Failure( "read", uri, response );
            using var body = response.Content.ReadAsStream( cancellationToken );
            return S3FileStore.TempCopy( body, cancellationToken );
        }

        public void DeleteFile( String relativePath, CancellationToken cancellationToken = default )
        {
            var uri = UriOf( S3FileStore.Normalize( relativePath ), collection: false );
            using var response = Send( () => new HttpRequestMessage( HttpMethod.Delete, uri ), cancellationToken );
            // A file that is already gone counts as deleted.
            if ( !response.IsSuccessStatusCode && response.StatusCode != HttpStatusCode.NotFound )
                throw Failure( "delete", uri, response );
        }

        public void DeleteDirectory( String relativePath, Boolean recursive, CancellationToken cancellationToken = default )
        {
            var relative = S3FileStore.Normalize( relativePath );
            // DELETE on a collection always removes its content, so a folder with content is
            // refused here unless asked to be recursive, like a local folder.
            if ( !recursive && Enumerate( relative, recursive: false, cancellationToken ).Any() )
                throw new IOException( "The folder '" + relativePath + "' on the WebDAV server is not empty." );
            var uri = UriOf( relative, collection: true );
            using var response = Send( () => new HttpRequestMessage( HttpMethod.Delete, uri ), cancellationToken );
            if ( !response.IsSuccessStatusCode && response.StatusCode != HttpStatusCode.NotFound )
                throw Failure( "delete", uri, response );
            // The cache is emptied because deleted collections may be listed in it; later writes
            // then ask the server again and recreate them.
            _knownCollections.Clear();
        }

        public void Move( String relativeSourcePath, String relativeTargetPath, CancellationToken cancellationToken = default )
        {
            var target = S3FileStore.Normalize( relativeTargetPath );
            // MOVE does not create parent collections, so the target's folder is made first.
            CreateParent( target, cancellationToken );
            var sourceUri = UriOf( S3FileStore.Normalize( relativeSourcePath ), collection: false );
            var targetUri = UriOf( target, collection: false );
            using var response = Send( () =>
            {
                var request = new HttpRequestMessage( MoveMethod, sourceUri );
                request.Headers.Add( "Destination", targetUri.AbsoluteUri );
                // "T" lets the move replace a file already at the target.
                request.Headers.Add( "Overwrite", "T" );
                return request;
            }, cancellationToken );
            if ( response.StatusCode == HttpStatusCode.NotFound )
                throw new FileNotFoundException( "The file '" + relativeSourcePath + "' is not on the WebDAV server.", relativeSourcePath );
            if ( !response.IsSuccessStatusCode )
                throw Failure( "move", sourceUri, response );
            // The cache is emptied for the same reason as after a delete: a moved path may have
            // been a known collection.
            _knownCollections.Clear();
        }

        /// <summary>The modification time is a protected property in WebDAV; the server sets it at upload.</summary>
        public void SetLastWriteTimeUtc( String relativePath, DateTime lastWriteTimeUtc, CancellationToken cancellationToken = default )
        {
        }

        /// <summary>
        /// The quota of the root collection (RFC 4331): used plus available as the total; null
        /// when the server reports no quota.
        /// </summary>
        public (Int64 totalBytes, Int64 availableBytes)? GetCapacity( CancellationToken cancellationToken = default )
        {
            // Asks for the two quota properties alone, on the root collection only.
            const String quota = "<?xml version=\"1.0\" encoding=\"utf-8\"?><d:propfind xmlns:d=\"DAV:\"><d:prop>"
                + "<d:quota-available-bytes/><d:quota-used-bytes/></d:prop></d:propfind>";
            using var response = Send( () => PropFindRequest( _root, "0", quota ), cancellationToken );
            // A server that refuses this PROPFIND is treated as having no quota, not as an error.
            if ( !response.IsSuccessStatusCode )
                return null;
            var document = XDocument.Load( response.Content.ReadAsStream( cancellationToken ) );
            var available = document.Descendants( Dav + "quota-available-bytes" ).Select( e => e.Value ).FirstOrDefault();
            var used = document.Descendants( Dav + "quota-used-bytes" ).Select( e => e.Value ).FirstOrDefault();
            // A missing property parses from null and fails, so the capacity is null; for used 700
            // and available 300 the result is (1000, 300).
            if ( !Int64.TryParse( available, NumberStyles.Integer, CultureInfo.InvariantCulture, out var free )
                || !Int64.TryParse( used, NumberStyles.Integer, CultureInfo.InvariantCulture, out var taken ) || free < 0 )
                return null;
            return ( taken + free, free );
        }

        public void Dispose() => _http.Dispose();

        /// <summary>
        /// The three properties that ParseMultiStatus reads: collection flag, size and modification
        /// time.
        /// </summary>
        private const String AllProps = "<?xml version=\"1.0\" encoding=\"utf-8\"?><d:propfind xmlns:d=\"DAV:\"><d:prop>"
            + "<d:resourcetype/><d:getcontentlength/><d:getlastmodified/></d:prop></d:propfind>";

        private static HttpRequestMessage PropFindRequest( Uri uri, String depth, String body )
        {
            var request = new HttpRequestMessage( PropFind, uri ) { Content = new StringContent( body, Encoding.UTF8, "application/xml" ) };
            // "0" asks for the resource alone; "1" adds its direct children, as Enumerate needs.
            request.Headers.Add( "Depth", depth );
            return request;
        }

        /// <summary>
        /// Sends a request made fresh for each attempt; a network failure, a timeout or a server
        /// error (5xx) is tried again up to the endpoint's number of transient retries.
        /// </summary>
        private HttpResponseMessage Send( Func<HttpRequestMessage> make, CancellationToken cancellationToken,
            HttpCompletionOption completion = HttpCompletionOption.ResponseContentRead )
        {
            // The loop ends only by returning a response or throwing; a 5xx on the last allowed
            // attempt is returned to the caller, whose status check then throws.
            for ( int attempt = 0; ; attempt++ )
            {
                // A fresh request each time, because a sent HttpRequestMessage cannot be sent
                // again and its content stream has already been read.
                using var request = make();
                HttpResponseMessage response;
                try
                {
                    response = _http.Send( request, completion, cancellationToken );
                }
                catch ( Exception ex ) when ( Canceled( ex ) is { } canceled && canceled != ex )
                {
                    // A stop from the upload's progress callback arrives wrapped by HttpClient.
                    throw canceled;
                }
                catch ( Exception ex ) when ( attempt < _retries && !cancellationToken.IsCancellationRequested
                    && (ex is HttpRequestException || ex is TaskCanceledException) )
                {
                    // The wait grows with each attempt: 500 ms after the first failure, 1000 ms
                    // after the second, and so on.
                    Thread.Sleep( 500 * (attempt + 1) );
                    continue;
                }
                // Only 5xx answers are retried; 4xx answers such as 404 or 405 go straight back,
                // because the operations treat them as meaningful.
                if ( (Int32)response.StatusCode >= 500 && attempt < _retries )
                {
                    // The failed response is disposed before the retry, so its connection is
                    // freed.
                    response.Dispose();
                    Thread.Sleep( 500 * (attempt + 1) );
                    continue;
                }
                return response;
            }
        }

        private static Exception Canceled( Exception ex )
        {
            // Walks the InnerException chain, since HttpClient may nest the exception thrown by
            // the progress callback more than one level deep.
            for ( var e = ex; e != null; e = e.InnerException )
                if ( e is MelsaRa.Shared.Lib.Base.Support.UserCanceledException )
                    return e;
            return null;
        }

        /// <summary>The entries of a multistatus answer, with paths relative to the store's root.</summary>
        private IEnumerable<FileStoreEntry> ParseMultiStatus( HttpResponseMessage response, CancellationToken cancellationToken )
        {
            var document = XDocument.Load( response.Content.ReadAsStream( cancellationToken ) );
            // Unescaped here, as each href is, so that escaped and plain forms of the same path
            // compare equal.
            var rootPath = Uri.UnescapeDataString( _root.AbsolutePath );
            foreach ( var item in document.Descendants( Dav + "response" ) )
            {
                var href = item.Element( Dav + "href" )?.Value;
                if ( String.IsNullOrEmpty( href ) )
                    continue;
                // Resolving against the root accepts both an absolute path and a full URL in href,
                // as servers send either.
                var path = Uri.UnescapeDataString( new Uri( _root, href ).AbsolutePath );
                // Entries outside the root are dropped; appending "/" makes an href of the root
                // without its trailing slash still match.
                if ( !(path.TrimEnd( '/' ) + "/").StartsWith( rootPath, StringComparison.Ordinal ) )
                    continue;
                // For root path "/base/data/" and href "/base/data/a%20b/" this gives "a b"; the
                // root itself gives "", which Enumerate compares against to skip the folder's own
                // entry.
                var relative = path.Length > rootPath.Length ? path.Substring( rootPath.Length ).Trim( '/' ) : String.Empty;
                // Only the properties that were found (200) count.
                var props = item.Elements( Dav + "propstat" )
                    .Where( p => (p.Element( Dav + "status" )?.Value ?? " 200 ").Contains( " 200 " ) )
                    .Select( p => p.Element( Dav + "prop" ) ).Where( p => p != null ).ToList();
                var isDirectory = props.Any( p => p.Element( Dav + "resourcetype" )?.Element( Dav + "collection" ) != null );
                var lengthText = props.Select( p => p.Element( Dav + "getcontentlength" )?.Value ).FirstOrDefault( v => !String.IsNullOrEmpty( v ) );
                var modifiedText = props.Select( p => p.Element( Dav + "getlastmodified" )?.Value ).FirstOrDefault( v => !String.IsNullOrEmpty( v ) );
                // A missing or unreadable length leaves 0; directories are always reported with
                // length 0.
                Int64.TryParse( lengthText, NumberStyles.Integer, CultureInfo.InvariantCulture, out var length );
                // getlastmodified is normally an HTTP date with "GMT"; times without a zone are
                // taken as UTC, and an unreadable value becomes DateTime.MinValue.
                var modified = DateTimeOffset.TryParse( modifiedText, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var time )
                    ? time.UtcDateTime
                    : DateTime.MinValue;
                yield return new FileStoreEntry( S3FileStore.ToEngine( relative ), isDirectory, isDirectory ? 0 : length, modified );
            }
        }

        private void CreateParent( String relative, CancellationToken cancellationToken )
        {
            // The path is already normalized, so "/" is the only separator; for "a/b.txt" the
            // folder "a" is created, and a file at the root needs nothing.
            int slash = relative.LastIndexOf( '/' );
            if ( slash > 0 )
                CreateDirectory( relative.Substring( 0, slash ), cancellationToken );
        }

        /// <summary>The address of a path below the root, each segment escaped; collections end in "/".</summary>
        private Uri UriOf( String relative, Boolean collection )
        {
            var segments = Segments( relative );
            if ( segments.Length == 0 )
                return _root;
            // Each segment is escaped on its own, so spaces, "#" or "?" inside names stay part of
            // the path while the separators stay literal.
            return new Uri( _root, String.Join( "/", segments.Select( Uri.EscapeDataString ) ) + (collection ? "/" : String.Empty) );
        }

        private static String[] Segments( String relativePath )
            => S3FileStore.Normalize( relativePath ).Split( '/', StringSplitOptions.RemoveEmptyEntries );

        private static IOException Failure( String action, Uri uri, HttpResponseMessage response )
        {
            var message = "The WebDAV server refused to " + action + " '" + uri + "': " + (Int32)response.StatusCode + " " + response.ReasonPhrase;
            // 401 and 403 carry an UnauthorizedAccessException as the inner exception, so callers
            // can tell a credential problem apart from other refusals.
            return response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden
                ? new IOException( message, new UnauthorizedAccessException( message ) )
                : new IOException( message );
        }

        /// <summary>
        /// Reads a file for upload and reports each chunk; a "false" from the callback stops the
        /// upload with <see cref="MelsaRa.Shared.Lib.Base.Support.UserCanceledException"/>, as a
        /// local copy does.
        /// </summary>
        private sealed class ProgressStream : Stream
        {
            private readonly FileStream _inner;
            private readonly FileStoreProgress _progress;
            private readonly CancellationToken _cancellationToken;
            /// <summary>
            /// Running total of bytes handed out, passed to the callback together with the file
            /// length.
            /// </summary>
            private Int64 _transferred;

            public ProgressStream( FileStream inner, FileStoreProgress progress, CancellationToken cancellationToken )
            {
                _inner = inner;
                _progress = progress;
                _cancellationToken = cancellationToken;
            }

            public override Int32 Read( Byte[] buffer, Int32 offset, Int32 count )
            {
                // Checked before every chunk, so cancelling stops an upload within one buffer.
                _cancellationToken.ThrowIfCancellationRequested();
                int read = _inner.Read( buffer, offset, count );
                _transferred += read;
                // For a 10 MB file read in 80 KB chunks, the callback sees (81920, 10485760), then
                // (163840, 10485760), and so on, ending with the full length.
                if ( _progress != null && !_progress( _transferred, _inner.Length ) )
                    throw new MelsaRa.Shared.Lib.Base.Support.UserCanceledException();
                return read;
            }

            public override Boolean CanRead => true;
            public override Boolean CanSeek => _inner.CanSeek;
            public override Boolean CanWrite => false;
            public override Int64 Length => _inner.Length;
            /// <summary>
            /// Moving the position resets the running total to that position, so a rewind before a
            /// resend does not count bytes twice.
            /// </summary>
            public override Int64 Position { get => _inner.Position; set { _inner.Position = value; _transferred = value; } }
            public override void Flush() { }
            public override Int64 Seek( Int64 offset, SeekOrigin origin ) { var position = _inner.Seek( offset, origin ); _transferred = position; return position; }
            public override void SetLength( Int64 value ) => throw new NotSupportedException();
            public override void Write( Byte[] buffer, Int32 offset, Int32 count ) => throw new NotSupportedException();

            protected override void Dispose( Boolean disposing )
            {
                if ( disposing )
                    _inner.Dispose();
                base.Dispose( disposing );
            }
        }
    }
}
