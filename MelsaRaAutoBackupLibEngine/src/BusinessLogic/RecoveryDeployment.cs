using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

using MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto;
using MelsaRa.Shared.Lib.Base.Logging;
using MelsaRa.Shared.Lib.Base.Storage;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic
{
	/// <summary>
	/// Places the recovery program and its accompanying files next to a backup destination.
	/// </summary>
	/// <remarks>
	/// <para>
	/// A backup that no longer carries this program is one that can quietly stop working: the data written to
	/// it is useless until something restores it, and at that moment there is often no copy of the program to
	/// be found anywhere - the machine that made the backup is gone, the account that had it installed is gone
	/// as well, and a portable copy might never have existed.
	/// </para>
	/// <para>
	/// Placing a copy with the backup removes that dependency. The destination holds the program, a shortcut to
	/// it and a file explaining, in plain language, how to restore.
	/// </para>
	/// <para>
	/// The destination also carries a <see cref="RecoveryLaunchConfig"/>, which marks it as a recoverable
	/// backup.
	/// </para>
	/// </remarks>
	public static class RecoveryDeployment
	{
		/// <summary>
		/// Name of the explanatory file written into the destination folder.
		/// </summary>
		public const string ReadmeFileName = "HOW-TO-RECOVER.txt";

		/// <summary>
		/// Name of the folder that carries the program itself, kept apart from the user's backup data.
		/// </summary>
		public const string ProgramFolderName = "_OOAutoBackup-Recovery";

		private const string DefaultReadme =
			"HOW TO GET YOUR FILES BACK\r\n" +
			"==========================\r\n" +
			"\r\n" +
			"This folder is a backup made by AutoBackup.\r\n" +
			"{ENCRYPTED}\r\n" +
			"\r\n" +
			"THE EASY WAY\r\n" +
			"------------\r\n" +
			"\r\n" +
			"Double-click {APPFILE} in this folder. It opens straight on this backup and\r\n" +
			"lets you pick what to bring back - the whole thing, single folders, single\r\n" +
			"files, and older versions of a file if there are any.\r\n" +
			"\r\n" +
			"Nothing needs to be installed. It does not matter which PC you use or which\r\n" +
			"Windows account you are signed in with, and it does not ask for a licence.\r\n" +
			"Started from here, the program does nothing except restore this backup.\r\n" +
			"\r\n" +
			"If {APPFILE} is missing from this folder, install AutoBackup on any PC,\r\n" +
			"or download it from www.fabrikam-software.example, and point it at this folder.\r\n" +
			"\r\n" +
			"{NAMES}";

		private const string DefaultNamesSection =
			"\r\n" +
			"ABOUT THE FILE NAMES\r\n" +
			"--------------------\r\n" +
			"\r\n" +
			"  report.txt                        the current version\r\n" +
			"  report_[20240102_120000].txt      an older version, replaced at that date\r\n" +
			"                                    and time\r\n" +
			"\r\n" +
			"You can also copy files straight out of this folder with Windows Explorer if\r\n" +
			"they are not encrypted.\r\n";

		private const string DefaultObfuscatedNamesSection =
			"\r\n" +
			"WHY THIS FOLDER LOOKS EMPTY\r\n" +
			"---------------------------\r\n" +
			"\r\n" +
			"This backup also hides the names of your files. They are all stored in\r\n" +
			"\r\n" +
			"  _dradenix-data\r\n" +
			"\r\n" +
			"under random names such as 'a37f9c….dradenix', in no particular order. Which file\r\n" +
			"is which, and what it was called, is kept encrypted in\r\n" +
			"\r\n" +
			"  _dradenix-index.dat\r\n" +
			"\r\n" +
			"and inside each stored file as well. That is on purpose: whoever gets hold of\r\n" +
			"this disk learns neither what your files are called nor how you sorted them.\r\n" +
			"\r\n" +
			"Because of that, picking files out of this folder by hand is not possible -\r\n" +
			"{APPFILE} above is the way in. Do not rename, move or delete anything in\r\n" +
			"_dradenix-data, and keep _dradenix-index.dat where it is. Should the list ever go\r\n" +
			"missing, the program can rebuild it from the stored files themselves.\r\n";

		private const string DefaultEncryptedSection =
			"The files in it are encrypted. Vault ID: {VAULTID}\r\n" +
			"\r\n" +
			"You need either\r\n" +
			"\r\n" +
			"  * the password chosen when this backup was set up, or\r\n" +
			"  * the recovery key you were shown and asked to keep at that time.\r\n" +
			"\r\n" +
			"There is no other way in. Neither Fabrikam Software nor anyone else can open this\r\n" +
			"backup without one of them. That is the point of encrypting it. The Vault ID\r\n" +
			"above also appears on the recovery key sheet, so you can tell which key\r\n" +
			"belongs here.\r\n";

		/// <summary>
		/// File name of the shortcut to the recovery program.
		/// </summary>
		/// <remarks>
		/// Taken from <see cref="ShortcutName"/>, which the host sets to the name the installation uses for
		/// itself.
		/// </remarks>
		public static string ShortcutFileName => (ShortcutName ?? "Recover this backup") + ".lnk";

		/// <summary>
		/// Name under which this installation is known to its user, used for the shortcut.
		/// </summary>
		public static string ShortcutName {
			get;
			set;
		}

		/// <summary>
		/// Description of this installation, used as the shortcut's tool tip.
		/// </summary>
		public static string ShortcutDescription {
			get;
			set;
		}

		/// <summary>
		/// The explanatory file in full, or <see langword="null"/> for the built-in one.
		/// </summary>
		/// <remarks>
		/// May contain <c>{ENCRYPTED}</c> and <c>{NAMES}</c>, which are replaced by the matching section of
		/// the other strings below.
		/// </remarks>
		public static string ReadmeTemplate {
			get;
			set;
		}

		/// <summary>
		/// The encryption section of the explanatory file, or <see langword="null"/> for the built-in one.
		/// May contain <c>{VAULTID}</c>.
		/// </summary>
		public static string ReadmeEncryptedSection {
			get;
			set;
		}

		/// <summary>
		/// The plain-names section of the explanatory file, or <see langword="null"/> for the built-in one.
		/// </summary>
		public static string ReadmeNamesSection {
			get;
			set;
		}

		/// <summary>
		/// The obfuscated-names section of the explanatory file, or <see langword="null"/> for the built-in
		/// one.
		/// </summary>
		public static string ReadmeObfuscatedNamesSection {
			get;
			set;
		}

		/// <summary>
		/// Places the recovery program, shortcut, explanatory file and launch configuration into the backup.
		/// </summary>
		/// <param name="destinationRoot">Destination folder of the backup (local path).</param>
		/// <param name="store">Mirror store of the backup, or <see langword="null"/> for a plain local destination.</param>
		/// <param name="descriptor">The vault descriptor, or <see langword="null"/> when the backup is unencrypted.</param>
		/// <param name="pairName">Name of the backup as configured.</param>
		/// <param name="copyApplication">Whether the program itself is copied next to the backup.</param>
		/// <param name="obfuscatedNames">Whether the backup hides its file names.</param>
		/// <remarks>
		/// Local destinations get the program file, the shortcut, the launcher configuration and the
		/// explanatory file. Mirror destinations get the configuration and the explanatory file only.
		/// </remarks>
		public static void Deploy(string destinationRoot, IFileStore store, VaultDescriptor descriptor,
			string pairName, SyncPair.RecoveryAppCopyEnum copyApplication, bool obfuscatedNames = false)
		{
			if (string.IsNullOrEmpty(destinationRoot)) {
				return;
			}
			if (store == null) {
				try {
					Directory.CreateDirectory(destinationRoot);
				} catch (Exception ex) {
					Internals.Log?.Error("Creating the destination root '" + destinationRoot + "' failed", ex);
					return;
				}
			}

			RecoveryLaunchConfig config = new RecoveryLaunchConfig {
				PairName = pairName ?? string.Empty,
				Encrypted = descriptor != null,
				ObfuscatedNames = obfuscatedNames,
				VaultId = descriptor?.ShortId ?? string.Empty,
				CreatedUtc = DateTime.UtcNow,
				ProductVersion = ProductVersionString()
			};

			try {
				if (store != null) {
					store.WriteBytes(RecoveryLaunchConfig.FileName, config.ToBytes(), CancellationToken.None);
				} else {
					config.Save(destinationRoot);
				}
			} catch (Exception ex) {
				Internals.Log?.Error("Writing '" + RecoveryLaunchConfig.FileName + "' to '" + destinationRoot + "' failed", ex);
			}

			// Before the program copy, on purpose: whatever happens to that below, the backup still
			// explains itself.
			try {
				WriteReadme(destinationRoot, store, config);
			} catch (Exception ex) {
				Internals.Log?.Error("Writing '" + ReadmeFileName + "' to '" + destinationRoot + "' failed", ex);
			}

			if (store != null) {
				// No physical program copy onto cloud storage; configuration + explanation carry the
				// recovery, pointing at the installation.
				return;
			}

			try {
				if (copyApplication == SyncPair.RecoveryAppCopyEnum.None) {
					RemoveApplicationCopy(destinationRoot);
				} else {
					CopyApplication(destinationRoot);
				}
			} catch (Exception ex) {
				Internals.Log?.Error("Placing the program next to the backup at '" + destinationRoot + "' failed", ex);
			}
		}

		/// <summary>
		/// File name of the running program.
		/// </summary>
		public static string ApplicationFileName {
			get {
				string processPath = Environment.ProcessPath;
				if (!string.IsNullOrEmpty(processPath)) {
					return Path.GetFileName(processPath);
				}
				return "OOAutoBackup.exe";
			}
		}

		/// <summary>
		/// Size of the running program in bytes, or 0 when it cannot be determined.
		/// </summary>
		public static long ApplicationFileLength {
			get {
				try {
					string processPath = Environment.ProcessPath;
					return (string.IsNullOrEmpty(processPath) || !File.Exists(processPath))
						? 0
						: new FileInfo(processPath).Length;
				} catch {
					return 0;
				}
			}
		}

		/// <summary>
		/// Whether the running program is the self-contained single-file deployment.
		/// </summary>
		public static bool IsSingleFileDeployment {
			get {
				try {
					if (string.IsNullOrEmpty(Assembly.GetEntryAssembly()?.Location)) {
						return true;
					}
					string processPath = Environment.ProcessPath;
					if (string.IsNullOrEmpty(processPath)) {
						return false;
					}
					string processFolder = Path.GetFullPath(Path.GetDirectoryName(processPath) ?? string.Empty)
						.TrimEnd(Path.DirectorySeparatorChar);
					string baseFolder = Path.GetFullPath(AppContext.BaseDirectory)
						.TrimEnd(Path.DirectorySeparatorChar);
					return !string.Equals(processFolder, baseFolder, StringComparison.OrdinalIgnoreCase);
				} catch {
					return false;
				}
			}
		}

		/// <summary>
		/// Copies the running program into the destination folder and creates a shortcut to it.
		/// </summary>
		private static void CopyApplication(string destinationRoot)
		{
			string source = Environment.ProcessPath;
			if (string.IsNullOrEmpty(source) || !File.Exists(source)) {
				Internals.Log?.Warning(
					"The running program file could not be determined - the backup at '{0}' will not carry a copy.",
					destinationRoot);
				return;
			}
			// If this is already a copy, there is nothing to do. And it must not be copied over itself.
			string programFolder = Path.Combine(destinationRoot, ProgramFolderName);
			if (IsInside(source, programFolder)) {
				return;
			}

			if (!IsSingleFileDeployment) {
				Internals.Log?.Warning(
					"The running program is not a single-file deployment - the copy next to the backup at '{0}' will not start on its own.",
					destinationRoot);
			}

			Directory.CreateDirectory(programFolder);
			
			string copied = Path.Combine(programFolder, Path.GetFileName(source));
			CopyIfDifferent(source, copied);
			CreateShortcut(destinationRoot, copied);

			Internals.Log?.Info("Placed the program file next to the backup at '{0}'.", destinationRoot);
		}

		private static void CopyIfDifferent(string source, string target)
		{
			if (File.Exists(target)) {
				FileInfo sourceInfo = new FileInfo(source);
				FileInfo targetInfo = new FileInfo(target);
				if (targetInfo.Length == sourceInfo.Length
					&& File.GetLastWriteTimeUtc(target) == File.GetLastWriteTimeUtc(source)) {
					return;
				}
			}
			File.Copy(source, target, overwrite: true);
		}

		private static void CreateShortcut(string destinationRoot, string programPath)
		{
			string link = Path.Combine(destinationRoot, ShortcutFileName);
			try {
				Windows.ShellShortcut.Create(link, programPath, ShortcutDescription);
			} catch (Exception ex) {
				Internals.Log?.Error("Creating the shortcut in '" + destinationRoot + "' failed", ex);
			}
		}

		/// <summary>
		/// Removes a program copy that is no longer wanted, so that a setting of "no" actually leaves the
		/// destination without one.
		/// </summary>
		private static void RemoveApplicationCopy(string destinationRoot)
		{
			// Not if the running program is that very copy - the folder holding the running program must
			// not be removed.
			string programFolder = Path.Combine(destinationRoot, ProgramFolderName);
			string processPath = Environment.ProcessPath;
			if (!string.IsNullOrEmpty(processPath) && IsInside(processPath, programFolder)) {
				return;
			}

			try {
				string link = Path.Combine(destinationRoot, ShortcutFileName);
				if (File.Exists(link)) {
					File.Delete(link);
				}
			} catch (Exception ex) {
				Internals.Log?.Debug("Removing the shortcut failed: {0}", ex.Message);
			}

			if (Directory.Exists(programFolder)) {
				Directory.Delete(programFolder, recursive: true);
				Internals.Log?.Info("Removed the program copy next to the backup at '{0}'.", destinationRoot);
			}
		}

		private static bool IsInside(string path, string folder)
		{
			try {
				string normalizedPath = Path.GetFullPath(path);
				string normalizedFolder = Path.GetFullPath(folder).TrimEnd('\\', '/');
				return normalizedPath.StartsWith(normalizedFolder + Path.DirectorySeparatorChar,
					StringComparison.OrdinalIgnoreCase);
			} catch {
				return false;
			}
		}

		private static void WriteReadme(string destinationRoot, IFileStore store, RecoveryLaunchConfig config)
		{
			string template = ReadmeTemplate ?? DefaultReadme;

			string encryptedSection = config.Encrypted
				? Fill(ReadmeEncryptedSection ?? DefaultEncryptedSection, config)
				: string.Empty;
			string namesSection = Fill(config.ObfuscatedNames
				? (ReadmeObfuscatedNamesSection ?? DefaultObfuscatedNamesSection)
				: (ReadmeNamesSection ?? DefaultNamesSection), config);

			string text = Fill(template, config)
				.Replace("{ENCRYPTED}", encryptedSection, StringComparison.Ordinal)
				.Replace("{NAMES}", namesSection, StringComparison.Ordinal);

			byte[] bytes = Encoding.UTF8.GetBytes(text);
			if (store != null) {
				store.WriteBytes(ReadmeFileName, bytes, CancellationToken.None);
			} else {
				Directory.CreateDirectory(destinationRoot);
				File.WriteAllBytes(Path.Combine(destinationRoot, ReadmeFileName), bytes);
			}
		}

		private static string Fill(string text, RecoveryLaunchConfig config)
		{
			return text
				.Replace("{VAULTID}", config.VaultId, StringComparison.Ordinal)
				.Replace("{APPFILE}", ApplicationFileName, StringComparison.Ordinal);
		}

		/// <summary>
		/// Whether a file name is one of the files this component writes into a destination root.
		/// </summary>
		/// <remarks>
		/// The explanatory file, the launch configuration, the program file and any shortcut are matched.
		/// </remarks>
		public static bool IsDeployedFile(string fileName)
		{
			if (string.IsNullOrEmpty(fileName)) {
				return false;
			}
			return string.Equals(fileName, ReadmeFileName, StringComparison.OrdinalIgnoreCase)
				|| string.Equals(fileName, RecoveryLaunchConfig.FileName, StringComparison.OrdinalIgnoreCase)
				|| string.Equals(fileName, ApplicationFileName, StringComparison.OrdinalIgnoreCase)
				|| fileName.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Whether a relative path under the destination root is part of this component's own deployment.
		/// </summary>
		public static bool IsDeployedPath(string relativePath)
		{
			if (string.IsNullOrEmpty(relativePath)) {
				return false;
			}
			string normalized = relativePath.Replace('/', '\\').Trim('\\');
			// Only files directly under the destination root - anything deeper is the user's own data.
			if (normalized.IndexOf('\\') >= 0) {
				return false;
			}
			return IsDeployedFile(normalized);
		}

		/// <summary>
		/// Whether a folder under the destination root carries this component's own program copy.
		/// </summary>
		public static bool IsProgramFolder(string folderName)
		{
			return string.Equals(folderName, ProgramFolderName, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Folder under the destination root that carries the program copy, named <see cref="ProgramFolderName"/>.
		/// </summary>
		public static string ProgramFolderIn(string destinationRoot)
		{
			return Path.Combine(destinationRoot ?? string.Empty, ProgramFolderName);
		}

		private static string ProductVersionString()
		{
			try {
				return Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? string.Empty;
			} catch {
				return string.Empty;
			}
		}
	}
}
