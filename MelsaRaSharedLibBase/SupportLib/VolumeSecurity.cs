using System.Management;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace MelsaRa.Shared.Lib.Support
{
    /// <summary>Drive encryption and device-type facts about the volume a path lies on.</summary>
    public static class VolumeSecurity
    {
        /// <summary>
        /// The BitLocker state of the path's volume (Windows, WMI Win32_EncryptableVolume); Unknown
        /// when it cannot be read, e.g. without rights, for shares or on other systems.
        /// </summary>
        public static VolumeEncryptionStatus GetEncryptionStatus(string path)
        {
            var letter = DriveLetter(path);
            if (!OperatingSystem.IsWindows() || letter == null)
                return VolumeEncryptionStatus.Unknown;
            try
            {
                using var searcher = new ManagementObjectSearcher(
                    @"root\CIMV2\Security\MicrosoftVolumeEncryption",
                    "SELECT ConversionStatus FROM Win32_EncryptableVolume WHERE DriveLetter = '" + letter + "'");
                foreach (ManagementObject volume in searcher.Get())
                {
                    using (volume)
                    {
                        switch (Convert.ToInt32(volume["ConversionStatus"]))
                        {
                            case 0: return VolumeEncryptionStatus.NotEncrypted;
                            case 1: return VolumeEncryptionStatus.Encrypted;
                            case 2:
                            case 4: return VolumeEncryptionStatus.EncryptionInProgress;
                            case 3:
                            case 5: return VolumeEncryptionStatus.DecryptionInProgress;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // No rights or no BitLocker provider: not determinable.
            }
            return VolumeEncryptionStatus.Unknown;
        }

        /// <summary>True when data written to the volume ends up encrypted.</summary>
        public static bool MeansProtected(VolumeEncryptionStatus status) =>
            status == VolumeEncryptionStatus.Encrypted || status == VolumeEncryptionStatus.EncryptionInProgress;

        /// <summary>
        /// True for a volume on a removable or USB-attached device (USB hard disks report as fixed
        /// drives, so the bus type is asked on Windows).
        /// </summary>
        public static bool IsPortableDevice(string driveOrPath)
        {
            try
            {
                if (string.IsNullOrEmpty(driveOrPath))
                    return false;
                var root = Path.GetPathRoot(driveOrPath);
                if (string.IsNullOrEmpty(root) || root.StartsWith(@"\\", StringComparison.Ordinal))
                    return false;
                if (!OperatingSystem.IsWindows())
                {
                    var drive = MelsaRa.Shared.Lib.Base.FileEx.FileOps.GetDriveInfo(driveOrPath);
                    return drive != null && drive.DriveType == DriveType.Removable;
                }
                if (new DriveInfo(root).DriveType == DriveType.Removable)
                    return true;
                var letter = DriveLetter(driveOrPath);
                return letter != null && BusTypeOf(letter) == BusTypeUsb;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static string? DriveLetter(string path)
        {
            if (string.IsNullOrEmpty(path) || path.Length < 2 || path[1] != ':' || !char.IsLetter(path[0]))
                return null;
            return char.ToUpperInvariant(path[0]) + ":";
        }

        private const int BusTypeUsb = 7;
        private const uint IOCTL_STORAGE_QUERY_PROPERTY = 0x002D1400;

        private static int BusTypeOf(string driveLetter)
        {
            using SafeFileHandle handle = CreateFile(@"\\.\" + driveLetter, 0, 3, IntPtr.Zero, 3, 0, IntPtr.Zero);
            if (handle.IsInvalid)
                return -1;
            // StorageDeviceProperty (0), PropertyStandardQuery (0)
            var query = new byte[12];
            var buffer = new byte[1024];
            if (!DeviceIoControl(handle, IOCTL_STORAGE_QUERY_PROPERTY, query, query.Length, buffer, buffer.Length, out _, IntPtr.Zero))
                return -1;
            // STORAGE_DEVICE_DESCRIPTOR.BusType sits at offset 28.
            return BitConverter.ToInt32(buffer, 28);
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes, uint creationDisposition, uint flags, IntPtr template);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeviceIoControl(SafeFileHandle device, uint ioControlCode, byte[] inBuffer, int inSize, byte[] outBuffer, int outSize, out int bytesReturned, IntPtr overlapped);
    }
}
