/*
 * Holds exclusion patterns and reports whether a path matches any of them through
 * StringEx.IsMatch, stopping at the first match. Folders are stored as the folder joined with a
 * trailing "*" pattern, so C:\Temp becomes C:\Temp\*.
 */
using MelsaRa.Shared.Lib.Base.Support;
using System;
using System.Collections.Generic;
using System.IO;

namespace MelsaRa.AutoBackup.LibEngine.DataStructures
{
	[Serializable]
	public class ExcludedFileObjectCollection : List<string>
	{

		public bool Exists(string filePath) {
			foreach (string excludedFile in this) {
				if (StringEx.IsMatch(filePath , excludedFile)) {
					return true;
				}
			}
			return false;
		}



		public void AddFolderRange(List<string> folders) {
			if (folders == null) {
				throw new ArgumentNullException(nameof(folders));
			}

			foreach (string folder in folders) {
				AddFolder(folder);
			}
		}
		public void AddFolder(string folder) {
			if (folder == null) {
				throw new ArgumentNullException(nameof(folder));
			}

			Add(Path.Combine(folder, @"*"));
		}
	}
}
