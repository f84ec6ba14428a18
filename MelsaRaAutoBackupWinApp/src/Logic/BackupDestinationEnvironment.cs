/*
 * Serves the configuration dialog's environment interface by passing each call to a platform
 * helper. Folder picking goes to FileDialogs, drive lists come from DiskDrive.GetAllDiskDrives and
 * keep only ready drives, and credential and share calls go straight to WindowsCredentialStore and
 * NetworkShareConnector. The only state is GetSourceDriveRootsCallback, which the window sets so
 * that GetDriveCandidates can flag drives that hold a source folder.
 */
using System.IO;
using MelsaRa.Shared.Lib.DiskControls.BackupDestination;
using MelsaRa.AutoBackup.LibEngine.DataStructures;
using MelsaRa.AutoBackup.LibEngine.Windows;
using MelsaRa.AutoBackup.LibUI.UIElements;

namespace MelsaRa.AutoBackup.WinApp.Logic
{
    /// <summary>
    /// WinApp adapters ("ports") for the configuration dialog: folders from the
    /// WinApp FileDialogs, drives from DiskDrive.GetAllDiskDrives, credentials
    /// and network shares via LibEngine Windows services.
    /// </summary>
    public class BackupDestinationEnvironment : IBackupDestinationEnvironment
    {
        /// <summary>
        /// Supplied by the window: current Source Folder drive roots, used to
        /// decide whether a local drive candidate is the source (write-safety).
        /// </summary>
        public System.Func<System.Collections.Generic.List<string>> GetSourceDriveRootsCallback { get; set; }

        public string BrowseForFolder(string initialPath)
        {
            // A null initial path is passed on as an empty string.
            return FileDialogs.BrowseForFolder(initialPath ?? "");
        }

        public System.Collections.Generic.IReadOnlyList<DestinationDriveCandidate> GetDriveCandidates()
        {
            System.Collections.Generic.List<string> sourceRoots;
            // If the callback is unset, returns null or throws, the source list is empty, so no
            // candidate is flagged as a source drive and the listing still completes.
            try { sourceRoots = GetSourceDriveRootsCallback?.Invoke() ?? new System.Collections.Generic.List<string>(); }
            catch { sourceRoots = new System.Collections.Generic.List<string>(); }

            System.Collections.Generic.List<DestinationDriveCandidate> list = new System.Collections.Generic.List<DestinationDriveCandidate>();
            foreach (DiskDrive drive in DiskDrive.GetAllDiskDrives())
            {
                if (!drive.IsReady) continue;
                // Only fixed, removable and network drives are offered; optical, RAM-disk, unknown
                // and no-root drives are skipped.
                if (drive.DriveType != DriveType.Fixed && drive.DriveType != DriveType.Removable && drive.DriveType != DriveType.Network) continue;

                DestinationDriveKind kind;
                switch (drive.DriveType)
                {
                    case DriveType.Removable: kind = DestinationDriveKind.Removable; break;
                    case DriveType.Network: kind = DestinationDriveKind.Network; break;
                    // A fixed drive that VolumeSecurity reports as a portable device is shown as
                    // removable rather than local.
                    default: kind = MelsaRa.Shared.Lib.Support.VolumeSecurity.IsPortableDevice(drive.Name) ? DestinationDriveKind.Removable : DestinationDriveKind.Local; break;
                }

                string root = drive.Name.TrimEnd('\\');
                // For example, root "D:\" with volume label "Data" gives "Data (D:)", and with no
                // label it gives just "D:".
                string label = string.IsNullOrEmpty(drive.VolumeLabel) ? root : drive.VolumeLabel + " (" + root + ")";
                // The source flag uses an exact List.Contains on drive.Name, such as "D:\" with
                // its trailing backslash, so the callback's roots must be in that same form.
                list.Add(new DestinationDriveCandidate(label, drive.Name, kind, drive.AvailableFreeSpace, drive.TotalSize, sourceRoots.Contains(drive.Name)));
            }
            return list;
        }

        public System.Collections.Generic.IReadOnlyList<RemovableDrive> GetRemovableDrives()
        {
            System.Collections.Generic.List<RemovableDrive> list = new System.Collections.Generic.List<RemovableDrive>();
            foreach (DiskDrive drive in DiskDrive.GetAllDiskDrives())
            {
                // Only DriveType.Removable counts here, so fixed drives that GetDriveCandidates
                // reclassifies as portable are not listed.
                if (!drive.IsReady || drive.DriveType != DriveType.Removable) continue;
                string root = drive.Name.TrimEnd('\\');
                string label = string.IsNullOrEmpty(drive.VolumeLabel) ? root : drive.VolumeLabel + " (" + root + ")";
                list.Add(new RemovableDrive(label, drive.Name));
            }
            return list;
        }

        public bool TryGetCredential(string credentialKey, out string username, out string password)
        {
            return WindowsCredentialStore.TryRead(credentialKey, out username, out password);
        }

        public void SaveCredential(string credentialKey, string username, string password)
        {
            WindowsCredentialStore.Write(credentialKey, username, password);
        }

        public bool ConnectNetworkShare(string uncShareRoot, string username, string password)
        {
            return NetworkShareConnector.Connect(uncShareRoot, username, password);
        }

        public bool IsNetworkShareAccessible(string uncShareRoot)
        {
            // Any exception from the existence check is reported as an inaccessible share.
            try { return Directory.Exists(uncShareRoot); }
            catch { return false; }
        }
    }
}
