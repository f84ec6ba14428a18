namespace MelsaRa.Shared.Lib.Base.FileEx
{
    public static class SymbolicLinks
    {
        /// <summary>
        /// The final target of a symbolic link or junction; the path itself when it is no link or
        /// cannot be resolved.
        /// </summary>
        public static string? GetTarget(string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;
            try
            {
                FileSystemInfo info = Directory.Exists(path) ? new DirectoryInfo(path) : new FileInfo(path);
                if (info.LinkTarget == null)
                    return path;
                return info.ResolveLinkTarget(true)?.FullName ?? path;
            }
            catch (Exception)
            {
                return path;
            }
        }
    }
}
