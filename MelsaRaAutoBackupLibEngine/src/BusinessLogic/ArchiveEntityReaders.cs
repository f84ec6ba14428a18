using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;

/// <summary>
/// One archived (historical) file, as resolved by <see cref="ArchiveArtifactLister"/>.
/// </summary>
public sealed class ArchivedFileEntry
{
	/// <summary>Absolute containing folder of the artifact.</summary>
	public string Directory { get; set; } = "";

	/// <summary>Logical file name (restore target).</summary>
	public string LogicalName { get; set; } = "";

	/// <summary>On-disk artifact name.</summary>
	public string OnDiskName { get; set; } = "";

	/// <summary>Absolute artifact path.</summary>
	public string ArtifactPath => Path.Combine(Directory, OnDiskName);

	/// <summary>Restore target path.</summary>
	public string RestorePath => Path.Combine(Directory, LogicalName);

	/// <summary>The time parsed from the artifact name.</summary>
	public DateTime Stamp { get; set; }

	/// <summary>Artifact size; 0 when it could not be read.</summary>
	public long Length { get; set; }

	/// <summary>True when the live file exists, so restoring would overwrite it.</summary>
	public bool PlainExists { get; set; }
}

/// <summary>
/// Builds the flat, newest-first history list of an archive folder tree, using
/// <see cref="PairArchiveReader"/> to recognize archived artifacts.
/// </summary>
/// <remarks>
/// Pure metadata enumeration. Reparse points are never followed.
/// </remarks>
public static class ArchiveArtifactLister
{
	/// <summary>
	/// Walks the whole tree and sorts newest first. The list is trimmed only after sorting, so the
	/// newest maxEntries survive. A value of 0 or less means no limit. A missing root gives an
	/// empty list.
	/// </summary>
	public static List<ArchivedFileEntry> List(string root, int maxEntries = 5000)
	{
		List<ArchivedFileEntry> entries = [];

		if (string.IsNullOrEmpty(root) || !SafeDirExists(root))
		{
			return entries;
		}

		Collect(root, entries);

		entries.Sort((a, b) => b.Stamp.CompareTo(a.Stamp));

		if (maxEntries > 0 && entries.Count > maxEntries)
		{
			entries.RemoveRange(maxEntries, entries.Count - maxEntries);
		}

		return entries;
	}

	private static void Collect(string dir, List<ArchivedFileEntry> entries)
	{
		foreach (string file in SafeEnumerateFiles(dir))
		{
			string name = Path.GetFileName(file);

			// Files whose name does not parse as an artifact are skipped.
			if (!PairArchiveReader.TryParseArtifact(name, out string logical, out DateTime stamp) ||
				logical == null)
			{
				continue;
			}

			long len = 0;

			try
			{
				// An unreadable size stays 0 instead of dropping the entry.
				len = new FileInfo(file).Length;
			}
			catch
			{
			}

			bool plainExists;

			try
			{
				// The live file is looked for beside the artifact, in the same folder.
				plainExists = File.Exists(Path.Combine(dir, logical));
			}
			catch
			{
				plainExists = false;
			}

			entries.Add(new ArchivedFileEntry
			{
				Directory = dir,
				LogicalName = logical,
				OnDiskName = name,
				Stamp = stamp,
				Length = len,
				PlainExists = plainExists,
			});
		}

		foreach (string sub in SafeEnumerateDirs(dir))
		{
			Collect(sub, entries);
		}
	}

	private static bool SafeDirExists(string dir)
	{
		try
		{
			return Directory.Exists(dir);
		}
		catch
		{
			return false;
		}
	}

	private static IEnumerable<string> SafeEnumerateFiles(string dir)
	{
		try
		{
			// The listing is materialized inside the try so that access errors surface here and
			// skip only this folder.
			return Directory.EnumerateFiles(dir).ToList();
		}
		catch
		{
			return [];
		}
	}

	private static IEnumerable<string> SafeEnumerateDirs(string dir)
	{
		try
		{
			// Skip reparse points: never follow a junction out of the archive subtree.
			return new DirectoryInfo(dir)
				.EnumerateDirectories()
				.Where(d => (d.Attributes & FileAttributes.ReparsePoint) == 0)
				.Select(d => d.FullName)
				.ToList();
		}
		catch
		{
			return [];
		}
	}
}
