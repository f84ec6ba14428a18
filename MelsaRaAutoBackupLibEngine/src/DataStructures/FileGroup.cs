using System;
using System.Collections.Generic;

namespace MelsaRa.AutoBackup.LibEngine.DataStructures
{
	[Serializable]
	public class FileGroup : ICloneable
	{
		/// <summary>
		/// Describes the kind of content a file group stands for.
		/// </summary>
		public enum ContentType
		{
			None,
			Photo,
			PhotoRaw,
			Picture,
			Video,
			Music,
			Office,
			Custom
		}

		/// <summary>
		/// Leaves FileExtensions null, which IsFileExtensionMatching treats as matching every
		/// extension.
		/// </summary>
		public FileGroup() {
			Init(ContentType.None, Guid.Empty, null);
		}

		public FileGroup(ContentType fileType, Guid id, List<string> fileExtensions) {
			Init(fileType, id, fileExtensions);
		}

		/// <summary>
		/// Stores upper-cased copies of the extensions, sorted, so "jpg" and "Png" become "JPG",
		/// "PNG". A null list leaves FileExtensions null and keeps match-all.
		/// </summary>
		private void Init(ContentType fileType, Guid id, List<string> fileExtensions) {
			ID = id;
			FileType = fileType;
			if (fileExtensions != null) {
				FileExtensions = fileExtensions.ConvertAll(delegate(string p) {
					return p.ToUpperInvariant();
				});
				FileExtensions.Sort(StringComparer.InvariantCultureIgnoreCase);
			}
		}

		public string Name { get; set; } = string.Empty;

		public Guid ID { get; set; }

		/// <summary>
		/// List of file extensions without dot. i.e.: txt
		/// </summary>
		public List<string> FileExtensions { get; set; }

		public ContentType FileType { get; set; }

		/// <summary>
		/// Compares case-insensitively against a dotted extension. "jpg" in the list matches ".JPG"
		/// or ".jpg", but not "jpg" without the dot.
		/// </summary>
		public bool IsFileExtensionMatching(string fileExtension) {
			if (FileExtensions == null) {
				// matching all allowed
				return true;
			}

			return FileExtensions.Exists((p) => {
				return string.Format(@".{0}", p.ToUpperInvariant()) == fileExtension.ToUpperInvariant();
			});
		}



		#region IClonable Members

		/// <summary>
		/// Shallow copy, so the clone shares the same FileExtensions list with the original.
		/// </summary>
		public object Clone() {
			return this.MemberwiseClone();
		}

		#endregion
	}
}
