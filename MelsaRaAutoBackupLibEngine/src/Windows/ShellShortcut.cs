using System;

namespace MelsaRa.AutoBackup.LibEngine.Windows
{
    /// <summary>
    /// Writes Windows shell links (.lnk).
    /// </summary>
    public static class ShellShortcut
    {
        /// <summary>
        /// Creates or overwrites the link at <paramref name="linkPath"/> pointing at
        /// <paramref name="targetPath"/>, starting in the target's folder. Throws when the link
        /// cannot be written, which includes any system other than Windows.
        /// </summary>
        public static void Create(string linkPath, string targetPath, string description)
        {
            if (!OperatingSystem.IsWindows())
                throw new PlatformNotSupportedException("Shell links can only be created on Windows.");
            Type shellType = Type.GetTypeFromProgID("WScript.Shell")
                ?? throw new InvalidOperationException("The Windows script host shell is not available.");
            dynamic shell = Activator.CreateInstance(shellType)!;
            try
            {
                dynamic link = shell.CreateShortcut(linkPath);
                try
                {
                    link.TargetPath = targetPath;
                    link.WorkingDirectory = System.IO.Path.GetDirectoryName(targetPath) ?? "";
                    link.Description = description ?? "";
                    link.Save();
                }
                finally
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(link);
                }
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(shell);
            }
        }
    }
}
