using System;
using System.Collections.Generic;
using System.Linq;

namespace MelsaRa.Sync.ChangeTracking
{
    /// <summary>
    /// The files and folders of one replica root as scanned or as recorded.
    /// </summary>
    public sealed class FolderSnapshot
    {
        private readonly Dictionary<string, TrackedFile> _byKey = new(StringComparer.Ordinal);
        // Lookups by path fall back to this one, since callers pass paths in any case.
        private readonly Dictionary<string, TrackedFile> _byKeyIgnoreCase = new(StringComparer.OrdinalIgnoreCase);

        public FolderSnapshot(string root, IEnumerable<TrackedFile> files)
        {
            Root = root;
            Files = (files ?? Enumerable.Empty<TrackedFile>()).Where(f => f != null).ToList();
            foreach (TrackedFile file in Files)
            {
                string key = KeyOf(file.RelativePath);
                _byKey[key] = file;
                _byKeyIgnoreCase.TryAdd(key, file);
            }
        }

        public string Root { get; }

        public IReadOnlyList<TrackedFile> Files { get; }

        /// <summary>The files by <see cref="KeyOf"/> of their relative path.</summary>
        public IReadOnlyDictionary<string, TrackedFile> ByKey => _byKey;

        public bool TryGet(string relativePath, out TrackedFile file)
        {
            string key = KeyOf(relativePath);
            return _byKey.TryGetValue(key, out file) || _byKeyIgnoreCase.TryGetValue(key, out file);
        }

        public bool Contains(string relativePath) => TryGet(relativePath, out _);

        /// <summary>
        /// The key of a relative path: backslash separators, no leading separator, case kept.
        /// For example "/Docs/a.txt" becomes "Docs\a.txt".
        /// </summary>
        internal static string KeyOf(string relativePath)
            => string.IsNullOrEmpty(relativePath) ? "" : relativePath.Replace('/', '\\').TrimStart('\\');
    }
}
