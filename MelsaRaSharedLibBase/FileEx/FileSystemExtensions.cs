namespace MelsaRa.Shared.Lib.Base.FileEx
{
    public static class FileSystemExtensions
    {
        /// <summary>Deletes the folder when it exists and is empty; errors are ignored.</summary>
        public static void DeleteEmptyFolder(this DirectoryInfo directory)
        {
            try
            {
                directory.Refresh();
                if (directory.Exists && !directory.EnumerateFileSystemInfos().Any())
                    directory.Delete();
            }
            catch (Exception)
            {
                // A folder that cannot be deleted stays.
            }
        }

        /// <summary>
        /// Deletes empty folders below and including the folder, then its empty parents up to,
        /// but not including, the stop folder.
        /// </summary>
        public static void DeleteEmptyFoldersRecursiveUpToParent(this DirectoryInfo directory, DirectoryInfo stopAt)
        {
            try
            {
                if (directory.Exists)
                    foreach (var sub in directory.EnumerateDirectories())
                        DeleteEmptySubfolders(sub);
            }
            catch (Exception)
            {
                // Folders that cannot be listed stay.
            }

            var stop = Path.TrimEndingDirectorySeparator(stopAt.FullName);
            var current = directory;
            while (current != null
                && !string.Equals(Path.TrimEndingDirectorySeparator(current.FullName), stop, StringComparison.OrdinalIgnoreCase)
                && current.FullName.StartsWith(stop, StringComparison.OrdinalIgnoreCase))
            {
                current.DeleteEmptyFolder();
                current.Refresh();
                if (current.Exists)
                    break;
                current = current.Parent;
            }
        }

        private static void DeleteEmptySubfolders(DirectoryInfo directory)
        {
            foreach (var sub in directory.EnumerateDirectories())
                DeleteEmptySubfolders(sub);
            directory.DeleteEmptyFolder();
        }

        /// <summary>
        /// The path an I/O exception names in its message (the text between the first and the last
        /// quote); empty when there is none.
        /// </summary>
        public static string GetPath(this IOException ex)
        {
            var message = ex?.Message ?? string.Empty;
            int first = message.IndexOf('\'');
            int last = message.LastIndexOf('\'');
            return first >= 0 && last > first ? message.Substring(first + 1, last - first - 1) : string.Empty;
        }
    }
}
