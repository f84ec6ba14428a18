using System;
using System.IO;
using MelsaRa.Shared.Lib.Base.FileEx;

namespace MelsaRa.AutoBackup.LibEngine.DataStructures;

public class CloudFileInfo
{
	public FileInfo FileInfo { get; private set; }

	public FileAttributes FileAttributes { get; private set; }

	public enum Attribute {
		/// <summary>Try to recall this file when opened</summary>
		FILE_ATTRIBUTE_RECALL_ON_OPEN = 0x00040000,

		/// <summary>Not enabled when looking for 'online only'.</summary>
		FILE_ATTRIBUTE_UNPINNED = 0x00100000,

		/// <summary>Needs to be keep avaibale.</summary>
		FILE_ATTRIBUTE_PINNED = 0x00080000,

		/// <summary>Not available locally - needs to be downloaded. Value is dirived from WinAPI Documentation.</summary>
		FILE_ATTRIBUTE_RECALL_ON_DATA_ACCESS = 0x00400000,
	}

	public CloudFileInfo(FileInfo fileInfo) {
		if (fileInfo == null) {
			throw new ArgumentNullException(nameof(fileInfo));
		}

		Init(fileInfo);
	}

	/// <summary>
	/// When the path is empty or the file does not exist, FileInfo stays null and FileAttributes
	/// stays 0, so IsAvailableOnlineOnly reads false.
	/// </summary>
	public CloudFileInfo(string path) {
		// Ensure File Exists
		if (!string.IsNullOrEmpty(path) && FileOps.Exists(path)) {
			FileInfo fileInfo = new(path);
			Init(fileInfo);
		}
	}

	private void Init(FileInfo fileInfo) {
		FileInfo = fileInfo;
		// Reads attributes through the long-path prefix so paths past the classic length limit
		// still work.
		FileAttributes = System.IO.File.GetAttributes(FileOps.PrependMaxPathPrefix(FileInfo.FullName));
	}

	public bool IsAvailableOnlineOnly {
		get {
			// Check recall-on-data-access
			return ((int)FileAttributes & (int)Attribute.FILE_ATTRIBUTE_RECALL_ON_DATA_ACCESS) > 0;
		}
	}

	/// <summary>
	/// Keeps the existing attributes except the pinned bit and adds the recall-on-data-access and unpinned bits.
	/// </summary>
	public void MakeAvailableOnlineOnly() {
		System.IO.File.SetAttributes(FileInfo.FullName, (System.IO.FileAttributes)(((int)FileAttributes & ~(int)Attribute.FILE_ATTRIBUTE_PINNED) |
		                                                (int)Attribute.FILE_ATTRIBUTE_RECALL_ON_DATA_ACCESS |
		                                                (int)Attribute.FILE_ATTRIBUTE_UNPINNED));

	}
}
