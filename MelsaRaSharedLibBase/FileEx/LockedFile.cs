namespace MelsaRa.Shared.Lib.Base.FileEx
{
    /// <summary>Opens files that other threads or processes may be writing at the same time.</summary>
    public static class LockedFile
    {
        private const int WaitTimeoutMs = 5000;
        private const int RetryDelayMs = 50;

        /// <summary>Creates (or truncates) a file for writing, with its folder; no one else may open it meanwhile.</summary>
        public static FileStream CreateTextFile(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
            return new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);
        }

        /// <summary>
        /// Waits until the file can be opened for reading, for at most a few seconds; false when it
        /// does not exist or stays locked.
        /// </summary>
        public static bool WaitForFileToRead(string path)
        {
            var deadline = Environment.TickCount64 + WaitTimeoutMs;
            while (true)
            {
                if (!File.Exists(path))
                    return false;
                try
                {
                    using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                        return true;
                }
                catch (FileNotFoundException)
                {
                    return false;
                }
                catch (DirectoryNotFoundException)
                {
                    return false;
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
                catch (IOException)
                {
                    if (Environment.TickCount64 >= deadline)
                        return false;
                    Thread.Sleep(RetryDelayMs);
                }
            }
        }
    }
}
