/*
 * Wraps a DiskDrive for drive selection lists, copying its label, name, free space and type once
 * in the constructor, so later changes on the drive itself are not reflected. Recommendation is
 * recomputed on every read from two optional callbacks: one supplies the space a backup needs, the
 * other the drives already used for backup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MelsaRa.Shared.Lib.UI.MVVM;
using System.Windows.Media;
using MelsaRa.AutoBackup.LibEngine.DataStructures;
using MelsaRa.Shared.Lib.UI.Support.Icons;

namespace MelsaRa.AutoBackup.WinApp.ViewModels
{
    class DiskDriveVM : ObservableObject
    {
        #region Public properties

        public Func<Int64> GetRequiredFreeDiskSpaceCallback { get; set; } = null;
        public Func<List<string>> GetListOfBackupDrivesCallback { get; set; } = null;
        public string VolumeLabel { get; set; }
        public string Name { get; set; }
        public Int64 AvailableFreeSpace { get; set; }
        public DriveType DriveType { get; set; }

        public ImageSource IconPath => IconHelper.FindIconForFolder(Name, IconReader.IconSize.Small);

        #endregion

        #region Recommendation

        public RecommendationType Recommendation
        {
            get
            {
                // Without the required-space callback no advice is given at all, even when the
                // drive-list callback is set.
                if (GetRequiredFreeDiskSpaceCallback == null)
                {
                    return RecommendationType.None;
                }

                Int64? requiredDiskSpace = GetRequiredFreeDiskSpaceCallback?.Invoke();
                Int64 availableSpace = AvailableFreeSpace;
                // Lack of space outranks every other result. Example: needing 50 GB on a drive
                // with 40 GB free gives NotEnoughFreeSpace.
                if (requiredDiskSpace > availableSpace)
                {
                    return RecommendationType.NotEnoughFreeSpace;
                }
                else
                {
                    if (GetListOfBackupDrivesCallback != null)
                    {
                        List<string> backupDrives = GetListOfBackupDrivesCallback?.Invoke();
                        // The drive's Name must match a list entry exactly, and that match is
                        // checked before drive type. Removable and network drives are recommended
                        // only while the list callback is set; otherwise any drive with room is
                        // just Suitable.
                        if (backupDrives != null && backupDrives.Contains(Name))
                        {
                            return RecommendationType.SamePartition;
                        }
                        else if (DriveType == DriveType.Removable || DriveType == DriveType.Network)
                        {
                            return RecommendationType.SuitableAndRecommended;
                        }
                    }
                    return RecommendationType.Suitable;
                }
            }
        }
        #endregion

        public DiskDriveVM(DiskDrive diskDrive)
        {
            VolumeLabel = diskDrive.VolumeLabel;
            Name = diskDrive.Name;
            AvailableFreeSpace = diskDrive.AvailableFreeSpace;
            DriveType = diskDrive.DriveType;
        }
    }
}
