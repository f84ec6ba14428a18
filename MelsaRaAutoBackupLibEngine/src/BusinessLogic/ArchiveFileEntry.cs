using System;
using System.Collections.Generic;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic
{
	/// <summary>
	/// Lightweight metadata for one file sitting in an archive.
	/// </summary>
	public sealed record ArchiveFileEntry(
		string FullPath,
		long Length,
		DateTime LastWriteTime);

	/// <summary>
	/// One folder view inside an archive: its direct sub-folders and its direct files.
	/// </summary>
	public sealed class ArchiveDirectoryContent
	{
		public List<string> Directories { get; } = [];
		public List<ArchiveFileEntry> Files { get; } = [];
	}
}
