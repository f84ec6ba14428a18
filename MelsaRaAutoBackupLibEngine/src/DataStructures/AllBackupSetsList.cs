/*
 * Finds compressed backup-set files under a folder, loads them into a cache keyed by file path,
 * and returns their backup sets, either all of them or only those with one ID. GetBackupSet fills
 * the cache through ReadAllBackupSets only while the cache is null, so the path counts only on the
 * first call after construction or Reset. ScanFolder lists the files and Read deserializes each
 * one. A file that fails to read is logged and left out.
 */
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.Shared.Lib.Base.FileEx;
using MelsaRa.Shared.Lib.Base.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Xml.Serialization;

namespace MelsaRa.AutoBackup.LibEngine.DataStructures
{
	public class AllBackupSetsList
	{
		/// <summary>
		/// Null until the first lookup. After a scan it holds one entry per readable file, and it
		/// may have none.
		/// </summary>
		Dictionary<string, BackupSetList> BackupSetsList;

		/// <summary>
		/// Drops the cache so the next GetBackupSet scans the disk again.
		/// </summary>
		public void Reset() {
			BackupSetsList = null;
		}

		public BackupSetList GetBackupSet(string path, Guid? sourceID) {
			if (path == null) {
				throw new ArgumentNullException(nameof(path));
			}
			if (BackupSetsList == null) {
				ReadAllBackupSets(path);
			}

			BackupSetList backupSetlist = [];
			foreach (KeyValuePair<string, BackupSetList> kvp in BackupSetsList) {
				foreach (BackupSet backupSet in kvp.Value) {
					if (sourceID != null) {
						if (backupSet.ID != (Guid)sourceID) {
							continue;
						}
					}
					// FixParents runs on every set that is returned, on every call, before the set
					// is handed out.
					backupSet.FixParents();
					backupSetlist.Add(backupSet);
				}
			}

			return backupSetlist;
		}

		private void ReadAllBackupSets(string path) {
			try {
				// Set to empty before anything can fail, so a missing folder or a failed scan
				// leaves an empty cache rather than null, and no rescan happens until Reset.
				BackupSetsList = [];

				if (!FileOps.DirectoryExists(path)) {
					return;
				}

				// For a non-empty path the Replace swaps the whole string for the combined one, so
				// the search starts in path plus the backup-set subfolder.
				List<string> files = ScanFolder(path.Replace(path, Path.Combine(path, FilesAndFolders.BackupSetSubfolderForAppData)), FilesAndFolders.BackupSetFilenameForScan);
				foreach (string file in files) {
					try {
						BackupSetsList.Add(file, Read(file));
					} catch (Exception exc) {
						Internals.Log?.Error("Backup file not valid", exc);
					}
				}
			} catch {
				// Ignore exceptions when the Source has not been validated.
			}
		}


		/// <summary>
		/// Decompresses the gzip file into memory, expects a BackupSetList root element, and
		/// deserializes each child element as one BackupSet. Any other root gives an empty list.
		/// </summary>
		private static BackupSetList Read(string backupFileName) {
			using FileStream fileStream = new(backupFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			using GZipStream gZipStream = new(fileStream, CompressionMode.Decompress);
			using MemoryStream memoryStream = new();

			gZipStream.CopyTo(memoryStream);
			// Rewinds the stream so the XML reader starts at the first decompressed byte.
			_ = memoryStream.Seek(0, SeekOrigin.Begin);

			XmlSerializerNamespaces ns = new();
			ns.Add("", "");

			XmlSerializer serializer = new(typeof(BackupSet));

			BackupSetList backupSetList = [];
			using XmlReader reader = XmlReader.Create(memoryStream);
			if (reader.IsStartElement("BackupSetList")) {
				// Steps past the root start tag so the loop begins at the first child element.
				_ = reader.Read();

				while (reader.MoveToContent() == XmlNodeType.Element) {
					BackupSet backupSet = (BackupSet)serializer.Deserialize(reader);
					backupSet.RelocatePath(backupFileName);
					backupSetList.Add(backupSet);
				}
			}
			return backupSetList;
		}

		/// <summary>
		/// Walks the folder tree depth first with an explicit stack. Subfolders come off the stack
		/// in reverse order, so the results follow that walk and not name order.
		/// </summary>
		private static List<string> ScanFolder(string folder, string fileToFind, bool recursive = true) {
			List<string> foundList = [];

			Stack<DirectoryInfo> dirsInFolder = new();

			DirectoryInfo localFolderRootInfo = new(folder.PrependMaxPathPrefix());

			dirsInFolder.Push(localFolderRootInfo);

			while (dirsInFolder.Count > 0) {
				DirectoryInfo currentDir = dirsInFolder.Pop();

				try {
					foreach (FileInfo fileInfo in currentDir.GetFiles(fileToFind)) {
						foundList.Add(fileInfo.FullName);
					}
				} catch (Exception exc) {
					// A folder whose files cannot be listed is logged and skipped, and its
					// subfolders are still visited.
					Internals.Log?.Debug(exc.ToString());
				}

				try {
					if (recursive) {
						foreach (DirectoryInfo di in currentDir.GetDirectories()) {
							dirsInFolder.Push(di);
						}
					}
				} catch (DirectoryNotFoundException) {
					// Aborts the whole scan. In ReadAllBackupSets this leaves the cache empty,
					// because files are added only after the scan returns.
					throw;
				} catch (Exception exc) {
					Internals.Log?.Debug(exc.ToString());
				}
			}

			return foundList;
		}
	}
}
