using MelsaRa.Shared.Lib.Base.Support;

namespace MelsaRa.Shared.Lib.Base.FileEx
{
    /// <summary>
    /// Path and file helpers. Every method can be called statically (FileOps.Exists(p)) or as a
    /// string extension (p.Exists()).
    /// </summary>
    public static class FileOps
    {
        private const string MaxPathPrefix = @"\\?\";
        private const string MaxPathUncPrefix = @"\\?\UNC\";
        private const int CopyChunkSize = 1024 * 1024;

        private static readonly char[] Separators = { '\\', '/' };

        /// <summary>True when the path names an existing file.</summary>
        public static bool Exists(this string? path) =>
            !string.IsNullOrEmpty(path) && File.Exists(path);

        /// <summary>True when the path names an existing folder.</summary>
        public static bool DirectoryExists(this string? path) =>
            !string.IsNullOrEmpty(path) && Directory.Exists(path);

        /// <summary>Creates the folder (and its parents); null when that fails.</summary>
        public static DirectoryInfo? CreateDirectory(this string path)
        {
            try
            {
                return Directory.CreateDirectory(path);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Deletes a file; false when it could not be deleted. A missing file counts as deleted.</summary>
        public static bool Delete(this string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                    return false;
                if (File.Exists(path))
                {
                    var attributes = File.GetAttributes(path);
                    if ((attributes & FileAttributes.ReadOnly) != 0)
                        File.SetAttributes(path, attributes & ~FileAttributes.ReadOnly);
                    File.Delete(path);
                }
                return !File.Exists(path);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Moves a file, replacing an existing target.</summary>
        public static void Move(string source, string destination)
        {
            File.Move(source, destination, true);
        }

        /// <summary>
        /// Copies a file in chunks and reports after each chunk to the callback. Cancel removes the
        /// partial target and throws <see cref="UserCanceledException"/>; Stop ends the copy the same
        /// way; Quiet goes on without further reports.
        /// </summary>
        public static void Copy(string source, string destination, bool overwrite, NativeMethodsPublic.CopyFileCallback? callback, object? state = null)
        {
            var sourceInfo = new FileInfo(source);
            var destinationInfo = new FileInfo(destination);
            if (!sourceInfo.Exists)
                throw new FileNotFoundException("The file to copy does not exist.", source);
            if (!overwrite && destinationInfo.Exists)
                throw new IOException("The file '" + destination + "' already exists.");

            long total = sourceInfo.Length;
            long copied = 0;
            bool report = callback != null;
            bool canceled = false;
            using (var input = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, 81920, FileOptions.SequentialScan))
            using (var output = new FileStream(destination, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                output.SetLength(0);
                var buffer = new byte[(int)Math.Min(CopyChunkSize, Math.Max(total, 1))];
                if (report && Report(callback!, sourceInfo, destinationInfo, state, total, copied, ref report))
                {
                    canceled = true;
                }
                while (!canceled)
                {
                    int read = input.Read(buffer, 0, buffer.Length);
                    if (read <= 0)
                        break;
                    output.Write(buffer, 0, read);
                    copied += read;
                    if (report && Report(callback!, sourceInfo, destinationInfo, state, total, copied, ref report))
                        canceled = true;
                }
            }

            if (canceled)
            {
                try { File.Delete(destination); } catch (Exception) { }
                throw new UserCanceledException("The copy of '" + source + "' was canceled.");
            }

            try
            {
                File.SetLastWriteTimeUtc(destination, sourceInfo.LastWriteTimeUtc);
                File.SetAttributes(destination, sourceInfo.Attributes);
            }
            catch (Exception)
            {
                // Time stamp and attributes are kept where the file system allows it.
            }
        }

        /// <summary>True when the copy is to end.</summary>
        private static bool Report(NativeMethodsPublic.CopyFileCallback callback, FileInfo source, FileInfo destination, object? state, long total, long copied, ref bool report)
        {
            switch (callback(source, destination, state, total, copied))
            {
                case NativeMethodsPublic.CopyFileCallbackAction.Cancel:
                case NativeMethodsPublic.CopyFileCallbackAction.Stop:
                    return true;
                case NativeMethodsPublic.CopyFileCallbackAction.Quiet:
                    report = false;
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Joins two path parts. Unlike Path.Combine, leading separators of the second part do not
        /// make it rooted, so "C:\x" + "\y\" gives "C:\x\y\". Backslashes count as separators on
        /// every system.
        /// </summary>
        public static string PathCombine(this string path1, string path2)
        {
            path1 ??= string.Empty;
            path2 ??= string.Empty;
            if (path1.Length > 0)
                path2 = path2.TrimStart(Separators);
            if (!OperatingSystem.IsWindows())
                path2 = path2.Replace('\\', Path.DirectorySeparatorChar);
            return Path.Combine(path1, path2);
        }

        public static string GetDirectoryName(this string path) =>
            Path.GetDirectoryName(path) ?? string.Empty;

        /// <summary>Path of the folder that holds the given file or folder; a trailing separator is ignored.</summary>
        public static string GetParent(this string path)
        {
            if (string.IsNullOrEmpty(path))
                return string.Empty;
            var trimmed = Path.TrimEndingDirectorySeparator(path);
            return Path.GetDirectoryName(trimmed) ?? string.Empty;
        }

        /// <summary>The last segment of a path, e.g. "C:\a\b\" gives "b".</summary>
        public static string RemoveParent(this string path)
        {
            if (string.IsNullOrEmpty(path))
                return string.Empty;
            var trimmed = path.TrimEnd(Separators);
            int last = trimmed.LastIndexOfAny(Separators);
            return last < 0 ? trimmed : trimmed.Substring(last + 1);
        }

        /// <summary>The drive the path lies on, or null when it has none (e.g. a share) or is invalid.</summary>
        public static DriveInfo? GetDriveInfo(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                    return null;
                var root = Path.GetPathRoot(RemoveMaxPathPrefix(path));
                if (string.IsNullOrEmpty(root) || root.StartsWith(@"\\", StringComparison.Ordinal))
                    return null;
                if (!OperatingSystem.IsWindows())
                {
                    // The mount point holding the path is the longest matching drive root.
                    var full = Path.GetFullPath(path);
                    return DriveInfo.GetDrives()
                        .Where(d => full.StartsWith(d.RootDirectory.FullName, StringComparison.Ordinal))
                        .OrderByDescending(d => d.RootDirectory.FullName.Length)
                        .FirstOrDefault();
                }
                return new DriveInfo(root);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>True for a rooted path without invalid characters.</summary>
        public static bool IsPathValid(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return false;
            try
            {
                var plain = RemoveMaxPathPrefix(path);
                if (!Path.IsPathRooted(plain) || plain.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                    return false;
                if (OperatingSystem.IsWindows())
                {
                    // Past the drive or share root no ':' and no wildcard may occur.
                    var rest = plain.Substring(Path.GetPathRoot(plain)!.Length);
                    if (rest.IndexOfAny(new[] { ':', '*', '?', '"', '<', '>', '|' }) >= 0)
                        return false;
                }
                Path.GetFullPath(plain);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// True when the folder exists, or when its nearest existing parent lets a folder be
        /// created in it (checked by creating and removing a probe folder).
        /// </summary>
        public static bool CanDirectoryBeCreated(string path)
        {
            if (!IsPathValid(path))
                return false;
            if (Directory.Exists(path))
                return true;
            var parent = GetParent(path);
            while (!string.IsNullOrEmpty(parent) && !Directory.Exists(parent))
                parent = GetParent(parent);
            if (string.IsNullOrEmpty(parent))
                return false;
            var probe = Path.Combine(parent, "~" + Guid.NewGuid().ToString("N"));
            try
            {
                Directory.CreateDirectory(probe);
                Directory.Delete(probe);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Cuts trailing separators, but keeps a bare root such as "/" or "C:\" usable ("C:").</summary>
        public static string RemoveLastDirectorySeparator(string? path)
        {
            if (string.IsNullOrEmpty(path))
                return string.Empty;
            var trimmed = path.TrimEnd(Separators);
            return trimmed.Length == 0 ? path.Substring(0, 1) : trimmed;
        }

        public static string AddMissingDirectorySeparator(this string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;
            return path.EndsWith('\\') || path.EndsWith('/') ? path : path + Path.DirectorySeparatorChar;
        }

        /// <summary>Adds the long-path prefix ("\\?\" or "\\?\UNC\") to a rooted Windows path; other paths stay as they are.</summary>
        public static string PrependMaxPathPrefix(this string path)
        {
            if (string.IsNullOrEmpty(path) || !OperatingSystem.IsWindows() || path.StartsWith(MaxPathPrefix, StringComparison.Ordinal))
                return path;
            if (path.StartsWith(@"\\", StringComparison.Ordinal))
                return MaxPathUncPrefix + path.Substring(2);
            if (path.Length >= 2 && path[1] == ':')
                return MaxPathPrefix + path;
            return path;
        }

        /// <summary>Removes a long-path prefix, giving "\\server\share" back for the UNC form.</summary>
        public static string RemoveMaxPathPrefix(this string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;
            if (path.StartsWith(MaxPathUncPrefix, StringComparison.OrdinalIgnoreCase))
                return @"\\" + path.Substring(MaxPathUncPrefix.Length);
            if (path.StartsWith(MaxPathPrefix, StringComparison.Ordinal))
                return path.Substring(MaxPathPrefix.Length);
            return path;
        }

        /// <summary>Removes the drive colon so the path can sit under another folder ("C:\x" gives "C\x").</summary>
        public static string RemoveColonFromPath(this string path) =>
            string.IsNullOrEmpty(path) ? path : RemoveMaxPathPrefix(path).Replace(":", string.Empty);

        /// <summary>
        /// The part of the file path below the root path; a file outside the root keeps its whole
        /// path, without the drive colon.
        /// </summary>
        public static string ConvertPathInFilename(string sourcePathFile, string rootPath)
        {
            var source = RemoveMaxPathPrefix(sourcePathFile ?? string.Empty);
            var root = RemoveMaxPathPrefix(rootPath ?? string.Empty).TrimEnd(Separators);
            if (root.Length > 0 && source.Length > root.Length
                && source.StartsWith(root, StringComparison.OrdinalIgnoreCase)
                && Array.IndexOf(Separators, source[root.Length]) >= 0)
                return source.Substring(root.Length + 1);
            return RemoveColonFromPath(source).TrimStart(Separators);
        }
    }
}
