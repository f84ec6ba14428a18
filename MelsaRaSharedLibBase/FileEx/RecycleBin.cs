namespace MelsaRa.Shared.Lib.Base.FileEx
{
    public static class RecycleBin
    {
        /// <summary>
        /// Moves a file or folder to the Windows recycle bin. Elsewhere there is no recycle bin, so
        /// this fails with an error text and the caller keeps the item its own way.
        /// </summary>
        public static bool TryRecycle(string path, out string error)
        {
            error = string.Empty;
            if (!OperatingSystem.IsWindows())
            {
                error = "No recycle bin is available on this system.";
                return false;
            }
            try
            {
                if (Directory.Exists(path))
                    Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(path,
                        Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs,
                        Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                else if (File.Exists(path))
                    Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(path,
                        Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs,
                        Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                else
                {
                    error = "The item '" + path + "' does not exist.";
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }
    }
}
