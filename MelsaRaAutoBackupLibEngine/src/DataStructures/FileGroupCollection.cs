/*
 * Maps file extensions to the FileGroup that claims them, using a dictionary built lazily from the
 * groups in the list. Group lookup by ID and extension checks across a set of group IDs share the
 * same list.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace MelsaRa.AutoBackup.LibEngine.DataStructures
{
	[Serializable]
	public class FileGroupCollection : List<FileGroup>
	{
		public FileGroup GetFileType(FileInfo fileInfo) {
			if (fileInfo == null) {
				throw new ArgumentNullException("fileInfo");
			}

			try {
				// Lazy init
				if (_ExtensionToFileGroup.Count == 0) {
					Init_ExtensionToFileGroup();
				}

				// Find matching filegroup
				FileGroup filegroup = null;
				// Keys are ".EXT" upper-case, so the lookup is upper-cased too.
				_ = _ExtensionToFileGroup.TryGetValue(fileInfo.Extension.ToUpperInvariant(), out filegroup);

				return filegroup;
			} catch {
				// Any failure during lookup returns null, the same as an unknown extension.
				return null;
			}
		}

		private void Init_ExtensionToFileGroup() {
			_ExtensionToFileGroup.Clear();
			foreach (FileGroup fileGroup in this) {
				if (fileGroup.FileExtensions != null) {
					foreach (string extension in fileGroup.FileExtensions) {
						// Where two groups share an extension, the first group keeps it.
						_ExtensionToFileGroup.TryAdd(string.Format(@".{0}", extension), fileGroup);
					}
				}
			}
		}

		/// <summary>
		/// Returns the first group with this ID, or null if none has it.
		/// </summary>
		public FileGroup GetFileGroup(Guid id) {
			return this.Find(delegate(FileGroup p) {
				return p.ID == id;
			});
		}

		/// <summary>
		/// A null or empty ID list allows every extension. Otherwise it is true as soon as one
		/// listed group accepts the extension.
		/// </summary>
		public bool IsFileExtensionMatching(List<Guid> ids, string fileExtension) {
			if (ids == null || ids.Count == 0) {
				// matching all allowed
				return true;
			}

			foreach (Guid id in ids) {
				if (this.Find(delegate(FileGroup p) {
					return p.ID == id;
				}).IsFileExtensionMatching(fileExtension)) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Keys are a dot plus the stored extension, such as ".JPG".
		/// </summary>
		readonly Dictionary<string, FileGroup> _ExtensionToFileGroup = [];
	}
}
