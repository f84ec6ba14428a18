using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Serialization;

namespace MelsaRa.AutoBackup.LibEngine.Windows
{
    /// <summary>
    /// Who a volume is: its serial number and the name it is shown by. Saved with a pair so a
    /// drive can be recognised again under another letter, or told apart from a different one.
    /// </summary>
    public sealed class VolumeIdentity
    {
        /// <summary>The volume serial as "XXXX-XXXX"; empty when it could not be read.</summary>
        public string Serial { get; set; } = "";

        /// <summary>The label and the root, e.g. "Backup (E:)", or the root alone.</summary>
        public string DisplayName { get; set; } = "";

        /// <summary>Whether the serial tells this volume apart from others.</summary>
        [XmlIgnore]
        public bool IsUnique => !string.IsNullOrEmpty(Serial) && Serial != "0000-0000";

        /// <summary>
        /// The identity of the volume holding <paramref name="root"/>, or null when there is no
        /// such volume or it is not ready. Off Windows the serial stays empty.
        /// </summary>
        public static VolumeIdentity? ForPath(string root)
        {
            if (string.IsNullOrWhiteSpace(root))
                return null;
            try
            {
                string? volumeRoot = Path.GetPathRoot(Path.GetFullPath(root));
                if (string.IsNullOrEmpty(volumeRoot))
                    return null;
                if (OperatingSystem.IsWindows())
                {
                    if (!volumeRoot.EndsWith("\\", StringComparison.Ordinal))
                        volumeRoot += "\\";
                    var label = new StringBuilder(261);
                    if (!GetVolumeInformation(volumeRoot, label, label.Capacity, out uint serial, out _, out _, null, 0))
                        return null;
                    return new VolumeIdentity
                    {
                        Serial = string.Format(CultureInfo.InvariantCulture, "{0:X4}-{1:X4}", serial >> 16, serial & 0xFFFF),
                        DisplayName = NameOf(label.ToString(), volumeRoot.TrimEnd('\\')),
                    };
                }
                var drive = new DriveInfo(volumeRoot);
                if (!drive.IsReady)
                    return null;
                return new VolumeIdentity { DisplayName = NameOf(drive.VolumeLabel, drive.Name) };
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string NameOf(string label, string root) =>
            string.IsNullOrEmpty(label) || label == root ? root : label + " (" + root + ")";

        public override string ToString() =>
            string.IsNullOrEmpty(Serial) ? DisplayName : DisplayName + " [" + Serial + "]";

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetVolumeInformation(string lpRootPathName, StringBuilder lpVolumeNameBuffer, int nVolumeNameSize,
            out uint lpVolumeSerialNumber, out uint lpMaximumComponentLength, out uint lpFileSystemFlags,
            StringBuilder? lpFileSystemNameBuffer, int nFileSystemNameSize);
    }
}
