/*
 * On Windows a handle is opened with CreateFileW and its BY_HANDLE_FILE_INFORMATION is read. On
 * Linux, libc stat fills a raw byte buffer and the first two 64-bit values are taken from it.
 * Either method returns null when its native call fails. A library or entry point that can't be
 * found surfaces as an exception, which FileIdentityProbe catches.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace MelsaRa.Sync.ChangeTracking.Providers.Native
{
    /// <summary>
    /// Platform calls behind <see cref="FileIdentityProbe"/>.
    /// </summary>
    internal static class FileIdNative
    {
        /// <summary>
        /// This flag lets CreateFileW open a directory as well as a file, so folders get an
        /// identity too.
        /// </summary>
        private const uint FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;

        /// <summary>
        /// The fields follow the native order; only VolumeSerialNumber and the two FileIndex halves
        /// are used.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct BY_HANDLE_FILE_INFORMATION
        {
            public uint FileAttributes;
            public uint CreationTimeLow, CreationTimeHigh;
            public uint LastAccessTimeLow, LastAccessTimeHigh;
            public uint LastWriteTimeLow, LastWriteTimeHigh;
            public uint VolumeSerialNumber;
            public uint FileSizeHigh, FileSizeLow;
            public uint NumberOfLinks;
            public uint FileIndexHigh, FileIndexLow;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFileW(string fileName, uint desiredAccess, FileShare shareMode,
            IntPtr securityAttributes, FileMode creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetFileInformationByHandle(SafeFileHandle file, out BY_HANDLE_FILE_INFORMATION info);

        [DllImport("libc", EntryPoint = "stat", SetLastError = true)]
        private static extern int Stat(string path, [Out] byte[] buffer);

        /// <summary>Volume serial and file index; the file is opened without read access, so a locked file still answers.</summary>
        internal static FileIdentity? TryGetWindows(string path)
        {
            using SafeFileHandle handle = CreateFileW(path, 0, FileShare.ReadWrite | FileShare.Delete, IntPtr.Zero,
                FileMode.Open, FILE_FLAG_BACKUP_SEMANTICS, IntPtr.Zero);
            // The using declaration disposes the handle on every path, including an invalid one.
            if (handle.IsInvalid || !GetFileInformationByHandle(handle, out BY_HANDLE_FILE_INFORMATION info))
                return null;
            // The two 32-bit halves are joined: high 1 and low 5 give 4294967301.
            return new FileIdentity(info.VolumeSerialNumber, ((ulong)info.FileIndexHigh << 32) | info.FileIndexLow);
        }

        /// <summary>Device and inode number from stat(2); struct stat starts with st_dev and st_ino on x64 and arm64.</summary>
        internal static FileIdentity? TryGetLinux(string path)
        {
            // Only the first 16 bytes of the buffer are read afterwards.
            var buffer = new byte[256];
            if (Stat(path, buffer) != 0) return null;
            // BitConverter reads in the machine's byte order, the same order stat writes in.
            return new FileIdentity(BitConverter.ToUInt64(buffer, 0), BitConverter.ToUInt64(buffer, 8));
        }
    }
}
