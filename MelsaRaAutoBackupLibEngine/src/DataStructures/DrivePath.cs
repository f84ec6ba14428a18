/*
 * Records a path together with a snapshot of the volume it lies on, so that a stored backup target
 * can later be matched to the same physical drive even if its drive letter changed. DiskDrive
 * copies name, type, label, serial and sizes from DriveInfo, and its XML form keeps name, type,
 * label, serial and total size. RelocateDevice and RelocatePath compare these snapshots and swap
 * the drive root in a path string. Remote or invalid paths get a DiskDrive with empty fields.
 */
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.Shared.Lib.Base.FileEx;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace MelsaRa.AutoBackup.LibEngine.DataStructures
{
	[Serializable]
	public class DrivePath
	{
		/// <summary>
		/// Creates an empty path, whose DiskDrive has an empty name, Unknown type and IsReady
		/// false.
		/// </summary>
		public DrivePath() {
			SetPath("");
		}

		public DrivePath(string path) {
			SetPath(path);
		}


		public string Path { get; set; } = "";

		public DiskDrive DiskDrive { get; set; }

		/// <summary>
		/// Strips the long-path prefix first, so the stored path and drive lookup work on the plain
		/// form. When called from the constructors, DiskDrive is still null, so the snapshot is
		/// always taken.
		/// </summary>
		private void SetPath(string path) {
			path = path.RemoveMaxPathPrefix() ?? "";
			if (Path != path || DiskDrive == null) {
				Path = path;
				DiskDrive = new DiskDrive(TryGetDriveInfo(Path));
			}
		}

		/// <summary>
		/// Returns null for empty, remote, or DriveInfo-rejected paths. DiskDrive then gets
		/// all-empty fields, and RelocatePath treats that as a path whose root cannot be swapped.
		/// </summary>
		private static DriveInfo TryGetDriveInfo(string path) {
			if (string.IsNullOrEmpty(path)) {
				return null;
			}

			if (DestinationStorage.IsRemote(path)) {
				return null;
			}

			try {
				return new DriveInfo(path);
			} catch (ArgumentException) {
				// Invalid drive name, UNC path, etc. — no drive info available
				return null;
			}
		}

		/// <summary>
		/// Retakes the drive snapshot, for example to refresh free space or readiness, without
		/// touching Path.
		/// </summary>
		public void Update() {
			if (string.IsNullOrEmpty(Path)) {
				return;
			}
			DiskDrive = new DiskDrive(TryGetDriveInfo(Path));
		}
	}


	[Serializable]
	public class DiskDrive
	{
		public DiskDrive() {
			Init(null);
		}

		public DiskDrive(DriveInfo driveInfo) {
			Init(driveInfo);
		}

		/// <summary>
		/// Resets every field before filling it, so a drive that is not ready keeps an empty label
		/// and serial and zero sizes.
		/// </summary>
		private void Init(DriveInfo driveInfo) {
			Name = "";
			VolumeLabel = "";
			VolumeSerial = "";
			DriveType = DriveType.Unknown;
			IsReady = false;
			AvailableFreeSpace = 0;
			TotalSize = 0;

			if (driveInfo != null) {
				Name = driveInfo.Name;
				DriveType = driveInfo.DriveType;
				IsReady = driveInfo.IsReady;
				if (IsReady) {
					try {
						VolumeLabel = driveInfo.VolumeLabel;
						AvailableFreeSpace = driveInfo.AvailableFreeSpace;
						TotalSize = driveInfo.TotalSize;
						VolumeSerial = Windows.VolumeIdentity.ForPath(Name)?.Serial ?? "";
					} catch {
						// ignore exceptions like -> System.IO.IOException: The device is not ready.
						VolumeLabel = "";
						VolumeSerial = "";

						// A drive that fails while being read is treated as not ready, with all
						// volume details cleared.
						AvailableFreeSpace = TotalSize = 0;
						IsReady = false;
					}
				}
			}
		}

		public string Name { get; set; } = "";

		public DriveType DriveType { get; set; }

		public string VolumeLabel { get; set; } = "";

		// Hardware serial number of the volume.
		// Most reliable cross-machine identity since drive letters can change.
		public string VolumeSerial { get; set; } = "";

		/// <summary>
		/// These XmlIgnore members are not stored. After deserialization the parameterless
		/// constructor leaves IsReady false and free space 0.
		/// </summary>
		[XmlIgnore]
		public bool IsReady { get; set; }

		[XmlIgnore]
		public long AvailableFreeSpace { get; set; }

		public long TotalSize { get; set; }

		

		[XmlIgnore]
		public bool IsFixed => DriveType == DriveType.Fixed;

		/// <summary>
		/// Lists every drive except optical ones, including drives that are not ready.
		/// </summary>
		public static List<DiskDrive> GetAllDiskDrives() {
			List<DiskDrive> drivesList = [];

			DriveInfo[] drives = DriveInfo.GetDrives();
			foreach (DriveInfo drive in drives) {
				DiskDrive diskDrive = new(drive);
				if (diskDrive.DriveType != DriveType.CDRom) {
					drivesList.Add(diskDrive);
				}
			}

			return drivesList;
		}

		/// <summary>
		/// Matches only on serial when both sides have one. Otherwise type, label and total size
		/// must all match, so two drives of equal size and label with no serial count as the same
		/// device.
		/// </summary>
		public bool IsSameDevice(DiskDrive otherDevice) {
			if (otherDevice == null) {
				return false;
			}

			// Prefer volume serial when both sides have one. Hardware serial is unique per volume
			// and stable across machines, unlike drive letters or volume labels which can collide
			// (two external drives both labeled "Backup") or change (a user reformats).
			if (VolumeSerial.Length > 0 && otherDevice.VolumeSerial.Length > 0) {
				return string.Equals(VolumeSerial, otherDevice.VolumeSerial, StringComparison.OrdinalIgnoreCase);
			}

			// Fallback: older configurations or serial lookup failed on one side.
			return (DriveType == otherDevice.DriveType) &&
			       (VolumeLabel == otherDevice.VolumeLabel) &&
			       (TotalSize == otherDevice.TotalSize);
		}

		/// <summary>
		/// Stricter than IsSameDevice because it also compares Name. The same volume moved from E:
		/// to F: is therefore not Equal, but it can still be IsSameDevice.
		/// </summary>
		public override bool Equals(object obj) {
			DiskDrive otherDevice = obj as DiskDrive;

			return otherDevice != null &&
			       (Name == otherDevice.Name) &&
			       (DriveType == otherDevice.DriveType) &&
			       (VolumeLabel == otherDevice.VolumeLabel) &&
			       (VolumeSerial == otherDevice.VolumeSerial) &&
			       (TotalSize == otherDevice.TotalSize);
		}

		/// <summary>
		/// Hashes the same five fields that Equals compares, so equal drives hash alike.
		/// </summary>
		public override int GetHashCode() {
			int hashCode = 1101497244;
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
			hashCode = hashCode * -1521134295 + DriveType.GetHashCode();
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(VolumeLabel);
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(VolumeSerial);
			hashCode = hashCode * -1521134295 + TotalSize.GetHashCode();
			return hashCode;
		}

		/// <summary>
		/// If the drive at the stored path still equals the saved snapshot, the path is returned
		/// unchanged. Otherwise the first ready drive that IsSameDevice matches supplies its root.
		/// For example, with a saved E:\ and a matching drive now at F:\, E:\Backup becomes
		/// F:\Backup. If nothing matches, the stored path is returned as it is.
		/// </summary>
		public static string RelocateDevice(DrivePath origTarget) {
			if (origTarget == null) {
				throw new ArgumentNullException(nameof(origTarget));
			}

			if (origTarget.DiskDrive == null) {
				throw new ArgumentNullException("DiskDrive");
			}


			// Skip Relocation
			DrivePath currentTargetPath = new(origTarget.Path);
			if (origTarget.DiskDrive.Equals(currentTargetPath.DiskDrive)) {
				return origTarget.Path;
			}

			// Identify the disk drive
			foreach (DiskDrive diskDrive in GetAllDiskDrives()) {
				if (diskDrive.IsReady) {
					if (origTarget.DiskDrive.IsSameDevice(diskDrive)) {
						return origTarget.Path.Replace(origTarget.DiskDrive.Name, diskDrive.Name);
					}
				}
			}
			return origTarget.Path;
		}

		/// <summary>
		/// Puts the drive root of the alternative path onto the original path. For example,
		/// D:\Data\x with alternative E:\y gives E:\Data\x. A path without a drive name, or two
		/// paths on an equal drive, leave the original unchanged.
		/// </summary>
		public static string RelocatePath(string origPathname, string alternativePathname) {
			if (origPathname == null) {
				throw new ArgumentNullException(nameof(origPathname));
			}

			if (alternativePathname == null) {
				throw new ArgumentNullException(nameof(alternativePathname));
			}

			DrivePath orig = new(origPathname);
			DrivePath alternative = new(alternativePathname);

			// Same drive, or a path without drive info (a share) whose root cannot be swapped - do nothing
			if (orig.DiskDrive.Equals(alternative.DiskDrive) || orig.DiskDrive.Name.Length == 0 || alternative.DiskDrive.Name.Length == 0) {
				return origPathname;
			}

			return origPathname.Replace(orig.DiskDrive.Name, alternative.DiskDrive.Name);
		}

		/// <summary>
		/// Returns true for a null file, for any exception, or for a folder whose drive is not
		/// ready. A file with no directory name ends up on an empty DiskDrive and so also counts as
		/// missing.
		/// </summary>
		public static bool IsDriveMissing(FileInfo file) {
			try {
				if (file == null) {
					return true;
				}

				DrivePath drivePath = new(file.DirectoryName ?? "");
				return drivePath.DiskDrive.IsReady == false;
			} catch {
				return true;
			}
		}
	}
}
