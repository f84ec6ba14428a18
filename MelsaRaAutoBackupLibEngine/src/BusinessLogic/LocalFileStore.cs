/*
 * Implements IFileStore on the local disk under one root folder. Every relative path passes
 * through Normalize and Resolve: forward slashes become native separators, outer separators are
 * dropped, and an empty path means the root itself. Enumerate goes the other way through
 * ToRelative, which cuts the root off by its length. For that reason the constructor trims
 * trailing separators from the root. SafeEnumerate wraps each listing so that access and I/O
 * errors end the listing instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using MelsaRa.Shared.Lib.Base;
using MelsaRa.Shared.Lib.Base.FileEx;
using MelsaRa.Shared.Lib.Base.Storage;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic
{
    /// <summary>
    /// The <see cref="IFileStore"/> over System.IO and FileOps. Relative paths
    /// may use forward slashes; they are mapped below the root folder.
    /// </summary>
    public sealed class LocalFileStore : IFileStore
    {
        private readonly String _root;

        /// <summary>
        /// Example: "C:\Backup\" becomes "C:\Backup". "C:\" trims to "C:" and gets its separator
        /// back, because a bare "C:" would mean the current folder on that drive.
        /// </summary>
        public LocalFileStore( String root )
        {
            // Trailing separators are trimmed, except one after a drive designator, so that
            // ToRelative can cut the root off by its length; a null root becomes empty and is
            // refused by EnsureAvailable.
            _root = (root ?? String.Empty).TrimEnd( Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar );
            // With a null root, _root is empty, so the first test fails and root.Length is never
            // read.
            if ( _root.Length > 0 && _root.Length < root.Length && _root[_root.Length - 1] == Path.VolumeSeparatorChar )
                _root += Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Registered for "local" when this assembly is loaded.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        public static void Register()
        {
            // The endpoint's Location becomes the root. A null Location gives an empty root.
            FileStoreFactory.Register( "local", endpoint => new LocalFileStore( endpoint.Location ) );
        }

        public String Root => _root;

        public Boolean IsLocalFileSystem => true;
        public Boolean PreservesTimestamps => true;
        public Boolean HasRealDirectories => true;

        /// <summary>
        /// A root that is missing is created here. CreateDirectory returning null counts as failure
        /// and becomes an IOException.
        /// </summary>
        public void EnsureAvailable( CancellationToken cancellationToken = default )
        {
            if ( _root.Length == 0 )
                throw new InvalidOperationException( "No destination path is configured." );
            if ( !FileOps.DirectoryExists( _root ) && FileOps.CreateDirectory( _root ) == null )
                throw new IOException( "The destination folder '" + _root + "' cannot be created." );
        }

        public Boolean FileExists( String relativePath, CancellationToken cancellationToken = default )
            => FileOps.Exists( Resolve( relativePath ) );

        public Boolean DirectoryExists( String relativePath, CancellationToken cancellationToken = default )
            => FileOps.DirectoryExists( Resolve( relativePath ) );

        public void CreateDirectory( String relativePath, CancellationToken cancellationToken = default )
        {
            FileOps.CreateDirectory( Resolve( relativePath ) );
        }

        /// <summary>
        /// A file is checked before a directory, and null means neither exists. Directories report
        /// size 0, and the entry path is the normalized form with native separators.
        /// </summary>
        public FileStoreEntry GetEntry( String relativePath, CancellationToken cancellationToken = default )
        {
            var full = Resolve( relativePath );
            var file = new FileInfo( full );
            if ( file.Exists )
                return new FileStoreEntry( Normalize( relativePath ), isDirectory: false, file.Length, file.LastWriteTimeUtc );
            var directory = new DirectoryInfo( full );
            if ( directory.Exists )
                return new FileStoreEntry( Normalize( relativePath ), isDirectory: true, 0, directory.LastWriteTimeUtc );
            return null;
        }

        /// <summary>
        /// This is a lazy iterator, so nothing is checked until the caller enumerates it. A missing
        /// folder yields nothing. All directories come before all files, and cancellation is
        /// checked before each entry. Setting AttributesToSkip to 0 keeps hidden and system
        /// entries, which the default options would skip.
        /// </summary>
        public IEnumerable<FileStoreEntry> Enumerate( String relativePath, Boolean recursive, CancellationToken cancellationToken = default )
        {
            var full = Resolve( relativePath );
            if ( !Directory.Exists( full ) )
                yield break;
            // A subfolder that cannot be read is passed over, so the rest of the listing still comes.
            var option = new EnumerationOptions { RecurseSubdirectories = recursive, IgnoreInaccessible = true, AttributesToSkip = 0 };
            foreach ( var directory in SafeEnumerate( () => Directory.EnumerateDirectories( full, "*", option ) ) )
            {
                cancellationToken.ThrowIfCancellationRequested();
                var directoryInfo = new DirectoryInfo( directory );
                yield return new FileStoreEntry( ToRelative( directory ), isDirectory: true, 0, directoryInfo.LastWriteTimeUtc );
            }
            foreach ( var file in SafeEnumerate( () => Directory.EnumerateFiles( full, "*", option ) ) )
            {
                cancellationToken.ThrowIfCancellationRequested();
                var fileInfo = new FileInfo( file );
                // Files that vanished since they were listed are skipped.
                if ( fileInfo.Exists )
                    yield return new FileStoreEntry( ToRelative( file ), isDirectory: false, fileInfo.Length, fileInfo.LastWriteTimeUtc );
            }
        }

        public void WriteFile( String localSourcePath, String relativeTargetPath, Boolean overwrite,
            FileStoreProgress progress = null, CancellationToken cancellationToken = default )
        {
            // The progress callback decides per chunk whether the copy goes on;
            // a cancellation or a "false" from it cancels the copy.
            var target = Resolve( relativeTargetPath );
            // The parent folder is created first, so a copy into a subfolder that does not exist
            // yet succeeds.
            var parent = FileOps.GetDirectoryName( target );
            if ( !String.IsNullOrEmpty( parent ) && !FileOps.DirectoryExists( parent ) )
                FileOps.CreateDirectory( parent );
            // Cancellation is tested before the progress callback, so a cancelled token stops the
            // copy even if progress would continue. The callback receives transferred bytes first,
            // then the total.
            FileOps.Copy( localSourcePath, target, overwrite,
                ( source, destination, state, total, transferred ) =>
                    cancellationToken.IsCancellationRequested
                        ? NativeMethodsPublic.CopyFileCallbackAction.Cancel
                        : ( progress == null || progress( transferred, total )
                            ? NativeMethodsPublic.CopyFileCallbackAction.Continue
                            : NativeMethodsPublic.CopyFileCallbackAction.Cancel ), null );
        }

        /// <summary>
        /// An existing file is overwritten, and null content writes an empty file.
        /// </summary>
        public void WriteBytes( String relativePath, Byte[] content, CancellationToken cancellationToken = default )
        {
            var target = Resolve( relativePath );
            var parent = FileOps.GetDirectoryName( target );
            if ( !String.IsNullOrEmpty( parent ) && !FileOps.DirectoryExists( parent ) )
                FileOps.CreateDirectory( parent );
            File.WriteAllBytes( target, content ?? Array.Empty<Byte>() );
        }

        /// <summary>
        /// FileShare.ReadWrite lets the file be read while another handle has it open for writing.
        /// </summary>
        public Stream OpenRead( String relativePath, CancellationToken cancellationToken = default )
            => new FileStream( Resolve( relativePath ), FileMode.Open, FileAccess.Read, FileShare.ReadWrite );

        public void DeleteFile( String relativePath, CancellationToken cancellationToken = default )
            => FileOps.Delete( Resolve( relativePath ) );

        /// <summary>
        /// A missing folder is a no-op. A non-recursive delete of a folder that is not empty throws
        /// an IOException.
        /// </summary>
        public void DeleteDirectory( String relativePath, Boolean recursive, CancellationToken cancellationToken = default )
        {
            var full = Resolve( relativePath );
            if ( Directory.Exists( full ) )
                Directory.Delete( full, recursive );
        }

        public void Move( String relativeSourcePath, String relativeTargetPath, CancellationToken cancellationToken = default )
        {
            FileOps.Move( Resolve( relativeSourcePath ), Resolve( relativeTargetPath ) );
        }

        /// <summary>
        /// Only files get a new time. A directory or a missing path is left as it is.
        /// </summary>
        public void SetLastWriteTimeUtc( String relativePath, DateTime lastWriteTimeUtc, CancellationToken cancellationToken = default )
        {
            var full = Resolve( relativePath );
            if ( File.Exists( full ) )
                File.SetLastWriteTimeUtc( full, lastWriteTimeUtc );
        }

        /// <summary>
        /// Returns null when FileOps yields no drive or the drive is not ready, for example a
        /// removable drive without media.
        /// </summary>
        public (Int64 totalBytes, Int64 availableBytes)? GetCapacity( CancellationToken cancellationToken = default )
        {
            var drive = FileOps.GetDriveInfo( _root );
            return drive != null && drive.IsReady
                ? ( drive.TotalSize, drive.AvailableFreeSpace )
                : (((Int64 totalBytes, Int64 availableBytes)?)null);
        }

        public void Dispose()
        {
            // No persistent state to release.
        }

        /// <summary>
        /// Example: with root "C:\Backup", "sub/a.txt" becomes "sub\a.txt" and resolves to
        /// "C:\Backup\sub\a.txt". Null, "" or "/" all resolve to the root itself.
        /// </summary>
        private String Resolve( String relativePath )
        {
            var relative = Normalize( relativePath );
            return relative.Length == 0
                ? _root
                : FileOps.PathCombine( _root, relative );
        }

        /// <summary>Full path below the root as a path relative to the root.</summary>
        private String ToRelative( String fullPath )
        {
            // The length test keeps the root itself from turning into an empty path, and the
            // prefix test ignores case. "C:\Backup\sub\x" becomes "sub\x" once the leading
            // separator is trimmed. Paths outside the root come back unchanged.
            if ( fullPath.Length > _root.Length && fullPath.StartsWith( _root, StringComparison.OrdinalIgnoreCase ) )
                return fullPath.Substring( _root.Length ).TrimStart( Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar );
            return fullPath;
        }

        /// <summary>
        /// Only forward slashes are replaced. Separators are trimmed at both ends, so "/sub/" and
        /// "sub" map to the same path.
        /// </summary>
        private static String Normalize( String relativePath )
            => (relativePath ?? String.Empty).Replace( '/', Path.DirectorySeparatorChar ).Trim( Path.DirectorySeparatorChar );

        /// <summary>
        /// A yield cannot stand inside a try that has a catch, so MoveNext is guarded on its own
        /// and Current is yielded outside the try. An error while starting yields nothing. An error
        /// partway through ends the listing but keeps the entries already returned, and the
        /// enumerator is disposed either way.
        /// </summary>
        private static IEnumerable<String> SafeEnumerate( Func<IEnumerable<String>> enumerate )
        {
            IEnumerator<String> enumerator;
            try
            {
                enumerator = enumerate().GetEnumerator();
            }
            catch ( UnauthorizedAccessException ) { yield break; }
            catch ( IOException ) { yield break; }
            using ( enumerator )
                while ( true )
                {
                    try
                    {
                        if ( !enumerator.MoveNext() )
                            break;
                    }
                    catch ( UnauthorizedAccessException ) { break; }
                    catch ( IOException ) { break; }
                    yield return enumerator.Current;
                }
        }
    }
}
