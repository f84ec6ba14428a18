/*
 * Builds the fixed names used for backup-set and log files: a prefix, a second-resolution
 * timestamp and an extension. The backup-set subfolder uses the same text as the backup file
 * extension, and the scan pattern is the set-file template with "*" in place of the timestamp.
 */
using System;

namespace MelsaRa.AutoBackup.LibEngine.DataStructures
{
	public static class FilesAndFolders
	{
		static public string BackupFileExtension {
			get { return ".dradenix"; }
		}

		/// <summary>
		/// A subfolder with the same name as the backup extension, ".dradenix".
		/// </summary>
		static public string BackupSetSubfolderForAppData {
			get { return FilesAndFolders.BackupFileExtension; }
		}
		
		static public string LogFileExtension {
			get { return ".log"; }
		}

		/// <summary>
		/// Gives "backup_*.dradenix", which matches every file produced by GetBackupSetFilename.
		/// </summary>
		static public string BackupSetFilenameForScan {
			get { return string.Format(BackupSetFilenameTemplate, "*"); }
		}
		static private string BackupSetFilenameTemplate {
			get { return @"backup_{0}" + FilesAndFolders.BackupFileExtension; }
		}

		/// <summary>
		/// Backup and restore logs differ only by their prefix and share the ".log" extension.
		/// </summary>
		static private string BackupLogFilenameTemplate {
			get { return @"backup_{0}" + FilesAndFolders.LogFileExtension; }
		}

		static private string RestoreLogFilenameTemplate {
			get { return @"restore_{0}" + FilesAndFolders.LogFileExtension; }
		}

		static public string GetBackupSetFilename(DateTime timestamp) {
			return GetFilename(FilesAndFolders.BackupSetFilenameTemplate, timestamp);
		}
		static public string GetBackupLogFilename(DateTime timestamp) {
			return GetFilename(FilesAndFolders.BackupLogFilenameTemplate, timestamp);
		}
		static public string GetRestoreLogFilename(DateTime timestamp) {
			return GetFilename(FilesAndFolders.RestoreLogFilenameTemplate, timestamp);
		}

		/// <summary>
		/// Timestamp at second resolution, e.g. 2024-03-05 14:07:09 gives
		/// backup_20240305_140709.dradenix. Two names made within the same second are identical.
		/// </summary>
		static private string GetFilename(string template, DateTime timestamp) {
			return string.Format(template, timestamp.ToString("yyyyMMdd_HHmmss"));
		}
	}
}
