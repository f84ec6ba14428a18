using System;
using System.Runtime.InteropServices;
using MelsaRa.Sync.ChangeTracking.Providers.Native;

namespace MelsaRa.Sync.ChangeTracking
{
    /// <summary>
    /// Reads the <see cref="FileIdentity"/> of a file on disk.
    /// </summary>
    public static class FileIdentityProbe
    {
        /// <summary>
        /// The identity of <paramref name="fullPath"/>, or null when it cannot be read or the
        /// platform offers none.
        /// </summary>
        public static FileIdentity? TryCapture(string fullPath)
        {
            if (string.IsNullOrEmpty(fullPath)) return null;
            try
            {
                if (OperatingSystem.IsWindows())
                    return FileIdNative.TryGetWindows(fullPath);
                // The libc stat layout read here (device, then inode, both 64-bit) holds on these two.
                if (OperatingSystem.IsLinux() && RuntimeInformation.ProcessArchitecture is Architecture.X64 or Architecture.Arm64)
                    return FileIdNative.TryGetLinux(fullPath);
            }
            catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException)
            {
            }
            return null;
        }
    }
}
