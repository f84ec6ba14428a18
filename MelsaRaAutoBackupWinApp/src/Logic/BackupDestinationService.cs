/*
 * Maps the configuration's BackupDestinationEntry list to the shared BackupDestination model used
 * by the dialog, and maps it back again. Every method works on
 * AppConfig.Settings.BackupDestinations through Entries, and changes stay in memory until
 * SaveChanges runs. List order is priority, with index 0 as the primary. GetAll converts each
 * entry, rehydrates fields from its path or URI, applies type-specific extras and probes
 * availability, then appends unconfigured drives detected on the machine.
 */
using System.Collections.Generic;
using System.IO;
using MelsaRa.Shared.Lib.DiskControls.BackupDestination;
using MelsaRa.AutoBackup.LibEngine;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.DataStructures;
using MelsaRa.AutoBackup.LibEngine.Windows;

namespace MelsaRa.AutoBackup.WinApp.Logic
{
    /// <summary>
    /// WinApp save/load of the <c>BackupDestination</c> DLL over
    /// <see cref="BackupDestinationEntry"/> (plain mapping: Name→Name,
    /// PathOrUri→Path, Type→Type).
    /// GetAll() = configured destinations + available drive candidates not yet
    /// configured (IsConfigured=false). Add → AddDestination; Remove → remove
    /// entry (+ stored credential deletion where applicable); SetPrimary /
    /// MovePriority → reorder entries; SaveChanges → AppConfig.Save(true).
    /// </summary>
    public class BackupDestinationService : IBackupDestinationService
    {
        /// <summary>
        /// All reads and changes go through this property, and the order of its list is the
        /// priority order that SetPrimary and MovePriority rearrange.
        /// </summary>
        private List<BackupDestinationEntry> Entries
        {
            get { return AppConfig.Settings.BackupDestinations; }
        }

        /// <summary>
        /// Marks the Ids of detected, unconfigured drives; drive E:\ becomes "candidate::E:\".
        /// </summary>
        private const string CandidateIdPrefix = "candidate::";

        public List<MelsaRa.Shared.Lib.DiskControls.BackupDestination.BackupDestination> GetAll()
        {
            List<MelsaRa.Shared.Lib.DiskControls.BackupDestination.BackupDestination> all = new List<MelsaRa.Shared.Lib.DiskControls.BackupDestination.BackupDestination>();

            foreach (BackupDestinationEntry entry in Entries)
            {
                // Null or blank-path entries are left out of the result but stay in the
                // configuration list.
                if (entry == null || string.IsNullOrWhiteSpace(entry.Path)) continue;

                // If the stored Type string does not parse, the type is inferred from the path.
                BackupDestinationType type = ParseType(entry.Type, entry.Path);

                // Local-drive names are regenerated from the path by BackupDestinationNaming, and
                // the stored Name is ignored; all other types keep the stored Name.
                MelsaRa.Shared.Lib.DiskControls.BackupDestination.BackupDestination bd =
                    new MelsaRa.Shared.Lib.DiskControls.BackupDestination.BackupDestination
                    {
                        Id = entry.Id,
                        Name = type == BackupDestinationType.LocalDrive ? MelsaRa.Shared.Lib.DiskControls.BackupDestination.BackupDestinationNaming.ForLocalFolder(entry.Path) : entry.Name,
                        Type = type,
                        PathOrUri = entry.Path,
                        IsConfigured = true
                    };
                // Extras are applied after Rehydrate, so the entry's own values win wherever both
                // set the same property.
                MelsaRa.Shared.Lib.DiskControls.BackupDestination.BackupDestinationUri.Rehydrate(bd);

                //Non-path settings live on the entry, not PathOrUri
                ApplyEntryExtras(bd, entry);

                // Availability is probed again on every GetAll call; nothing here keeps a cached
                // status.
                RefreshRuntimeState(bd);
                all.Add(bd);
            }

            //Append detected drives/network mounts not yet configured, so they
            //can be offered as new backup locations.
            all.AddRange(BuildDetectedCandidates(all));

            // Configured entries come first in priority order, followed by the unconfigured
            // candidates.
            return all;
        }

        private static List<MelsaRa.Shared.Lib.DiskControls.BackupDestination.BackupDestination> BuildDetectedCandidates(List<MelsaRa.Shared.Lib.DiskControls.BackupDestination.BackupDestination> configured)
        {
            List<MelsaRa.Shared.Lib.DiskControls.BackupDestination.BackupDestination> candidates = new List<MelsaRa.Shared.Lib.DiskControls.BackupDestination.BackupDestination>();

            //Roots already configured (a file destination already covers that drive)
            System.Collections.Generic.HashSet<string> configuredRoots = new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
            foreach (MelsaRa.Shared.Lib.DiskControls.BackupDestination.BackupDestination bd in configured)
            {
                try
                {
                    // "D:\Backups" yields "D:\", so a destination inside a drive hides that whole
                    // drive from the candidates; paths that throw or have no root are skipped.
                    string root = System.IO.Path.GetPathRoot(bd.PathOrUri);
                    if (!string.IsNullOrEmpty(root)) configuredRoots.Add(root);
                }
                catch { }
            }

            foreach (MelsaRa.AutoBackup.LibEngine.DataStructures.DiskDrive drive in MelsaRa.AutoBackup.LibEngine.DataStructures.DiskDrive.GetAllDiskDrives())
            {
                if (!drive.IsReady) continue;

                // Plain internal fixed disks are never offered; a fixed drive qualifies only when
                // it is reported as a portable device.
                bool isCandidate = drive.DriveType == System.IO.DriveType.Network || drive.DriveType == System.IO.DriveType.Removable || MelsaRa.Shared.Lib.Support.VolumeSecurity.IsPortableDevice(drive.Name);
                if (!isCandidate) continue;

                // The set ignores case, so drive "E:\" is hidden when a configured root is "e:\".
                if (configuredRoots.Contains(drive.Name)) continue;

                string root = drive.Name.TrimEnd('\\');
                string label = string.IsNullOrEmpty(drive.VolumeLabel) ? root : drive.VolumeLabel + " (" + root + ")";

                //Network drives map to NetworkDrive, everything else to LocalDrive
                var candidate = new MelsaRa.Shared.Lib.DiskControls.BackupDestination.BackupDestination
                {
                    Id = CandidateIdPrefix + drive.Name,
                    Name = label,
                    Type = drive.DriveType == System.IO.DriveType.Network ? BackupDestinationType.NetworkDrive : BackupDestinationType.LocalDrive,
                    PathOrUri = drive.Name,
                    IsConfigured = false,
                    IsAvailable = true,
                    Status = BackupDestinationStatus.Valid,
                    FreeSpace = drive.AvailableFreeSpace,
                    TotalSpace = drive.TotalSize
                };
                // Candidates are marked available and valid without further probing, because the
                // drive already reported IsReady.
                candidates.Add(candidate);
            }

            return candidates;
        }

        public void Add(MelsaRa.Shared.Lib.DiskControls.BackupDestination.BackupDestination destination)
        {
            // The new entry is appended, so it starts with the lowest priority.
            Entries.Add(ToEntry(destination));

            // When it is marked primary it is moved to index 0; as the only entry it is already
            // first.
            if (destination.IsPrimary && Entries.Count > 1)
            {
                SetPrimary(destination.Id);
            }
        }

        public void Update(MelsaRa.Shared.Lib.DiskControls.BackupDestination.BackupDestination destination)
        {
            // An unknown Id leaves the list unchanged.
            int idx = Entries.FindIndex(e => e.Id == destination.Id);

            if (idx >= 0)
            {
                Entries[idx] = ToEntry(destination);

                // Clearing IsPrimary on the entry at index 0 does not demote it, because primary
                // status is only its position in the list.
                if (destination.IsPrimary && idx > 0)
                {
                    SetPrimary(destination.Id);
                }
            }
        }

        public void Remove(string id)
        {
            // The entry is looked up before RemoveAll so its path and type are still available to
            // build the credential key; RemoveAll then drops every entry with that Id.
            BackupDestinationEntry entry = Entries.Find(e => e.Id == id);
            if (entry != null) DeleteStoredCredential(entry);
            Entries.RemoveAll(e => e.Id == id);
        }

        private static void ApplyEntryExtras(MelsaRa.Shared.Lib.DiskControls.BackupDestination.BackupDestination destination, BackupDestinationEntry entry)
        {
            // Types other than S3 and WebDav receive no extras.
            switch (destination.Type)
            {
                case BackupDestinationType.S3:
                    destination.S3Region = entry.Region ?? "";
                    destination.S3PathPrefix = entry.Prefix ?? "";
                    destination.S3UseSsl = entry.UseSsl;
                    break;
                case BackupDestinationType.WebDav:
                    destination.WebDavBasePath = entry.Prefix ?? "";
                    destination.WebDavUseSsl = entry.UseSsl;
                    break;
            }
        }

        //Removing a destination drops its stored credential (network share root,
        //or the WebDav/S3 credential key).
        private static void DeleteStoredCredential(BackupDestinationEntry entry)
        {
            BackupDestinationType type = ParseType(entry.Type, entry.Path);

            if (type == BackupDestinationType.NetworkDrive)
            {
                string root = NetworkShareConnector.ShareRootOf(entry.Path);
                // An empty share root means there is no share credential to delete.
                if (root.Length == 0) return;

                //Only delete if no other remaining destination uses that share
                bool stillUsed =
                    MelsaRa.AutoBackup.LibEngine.Configuration.AppConfig.Settings.BackupDestinations.Exists(other => other != null && other.Id != entry.Id
                    && string.Equals(NetworkShareConnector.ShareRootOf(other.Path), root, System.StringComparison.OrdinalIgnoreCase));

                // With "\\nas\backup\a" and "\\nas\backup\b" both configured, removing one keeps
                // the shared credential. The entry being removed is still in the list at this
                // point and is excluded by its Id.
                if (!stillUsed) WindowsCredentialStore.Delete(root);
                return;
            }

            // Local drives have no stored credential.
            if (type != BackupDestinationType.WebDav && type != BackupDestinationType.S3) return;

            //Rebuild the credential key exactly as the dialog saves it
            MelsaRa.Shared.Lib.DiskControls.BackupDestination.BackupDestination temp = new MelsaRa.Shared.Lib.DiskControls.BackupDestination.BackupDestination
            {
                Type = type
            };
            // The temporary destination carries only the type and the path, so Rehydrate and
            // GetCredentialKey see the same inputs from which the key was built.
            temp.PathOrUri = entry.Path ?? string.Empty;
            MelsaRa.Shared.Lib.DiskControls.BackupDestination.BackupDestinationUri.Rehydrate(temp);
            WindowsCredentialStore.Delete(temp.GetCredentialKey());
        }

        public void SetPrimary(string id)
        {
            int idx = Entries.FindIndex(e => e.Id == id);

            // Index 0 is already primary and -1 means not found, so both leave the list as it is.
            if (idx > 0)
            {
                BackupDestinationEntry item = Entries[idx];
                Entries.RemoveAt(idx);
                Entries.Insert(0, item);
            }
        }

        public void MovePriority(string id, int direction)
        {
            int idx = Entries.FindIndex(e => e.Id == id);
            if (idx < 0) return;

            // Moving index 2 with direction -1 gives index 1, which is higher priority. A move
            // past either end, such as moving the first entry up, is ignored, and a larger
            // direction moves several places at once.
            int newIdx = idx + direction;
            if (newIdx < 0 || newIdx >= Entries.Count) return;

            BackupDestinationEntry item = Entries[idx];
            Entries.RemoveAt(idx);
            Entries.Insert(newIdx, item);
        }

        public void SaveChanges()
        {
            // Add, Update, Remove and the reorder methods change only the in-memory list until
            // this runs.
            AppConfig.Save(true);
        }

        /// <summary>
        /// Returns the first configured destination that has a path, or null.
        /// </summary>
        public static BackupDestinationEntry GetDefaultDestination()
        {
            // Null and blank-path entries are skipped, so the default is the first usable entry,
            // which may not be at index 0.
            return AppConfig.Settings.BackupDestinations.Find(e => e != null && !string.IsNullOrWhiteSpace(e.Path));
        }

        private static BackupDestinationEntry ToEntry(MelsaRa.Shared.Lib.DiskControls.BackupDestination.BackupDestination destination)
        {
            // Types other than WebDav and S3 get an empty Prefix and Region and UseSsl true. Type
            // is stored as the enum name, which ParseType reads back.
            return new BackupDestinationEntry
            {
                Id = destination.Id,
                Name = destination.Name,
                Path = destination.PathOrUri,
                Type = destination.Type.ToString(),
                //Type-specific extras live on the entry
                Prefix = destination.Type == BackupDestinationType.WebDav ? destination.WebDavBasePath : destination.Type == BackupDestinationType.S3 ? destination.S3PathPrefix : "",
                UseSsl = destination.Type == BackupDestinationType.WebDav ? destination.WebDavUseSsl : destination.Type == BackupDestinationType.S3 ? destination.S3UseSsl : true,
                Region = destination.Type == BackupDestinationType.S3 ? destination.S3Region : ""
            };
        }

        private static BackupDestinationType ParseType(string type, string pathOrUri = null)
        {
            // A null or unrecognised Type string falls through to inference from the path, which
            // may itself be null.
            if (System.Enum.TryParse<BackupDestinationType>(type, out var parsed)) return parsed;
            return MelsaRa.Shared.Lib.DiskControls.BackupDestination.BackupDestinationUri.DetermineType(pathOrUri);
        }

        /// <summary>
        /// Refreshes availability and free space. Remote (WebDAV/S3) destinations
        /// have no local path, so they report no free space and are treated as
        /// available. Local paths and network shares use the free-space lookup,
        /// falling back to a directory existence check.
        /// </summary>
        private static void RefreshRuntimeState(MelsaRa.Shared.Lib.DiskControls.BackupDestination.BackupDestination destination)
        {
            if (destination.Type == BackupDestinationType.WebDav || destination.Type == BackupDestinationType.S3)
            {
                //No browsable free space; treated as present
                destination.FreeSpace = 0;
                destination.TotalSpace = 0;
                destination.IsAvailable = true;
                destination.Status = BackupDestinationStatus.Valid;
                return;
            }

            long free, total;
            // A successful lookup sets both sizes and marks the destination valid.
            if (DestinationFreeSpace.TryGet(destination.PathOrUri, out free, out total))
            {
                destination.FreeSpace = free;
                destination.TotalSpace = total;
                destination.IsAvailable = true;
                destination.Status = BackupDestinationStatus.Valid;
            }
            else
            {
                // On this fallback the sizes are not touched, so an existing folder whose space
                // could not be read is valid but has no size figures.
                bool exists = false;
                try { exists = Directory.Exists(destination.PathOrUri); } catch { }

                destination.IsAvailable = exists;
                destination.Status = exists ? BackupDestinationStatus.Valid : BackupDestinationStatus.NotAvailable;
            }
        }
    }
}
