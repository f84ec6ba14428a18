using System.Collections.Concurrent;
using System.IO;
using System.Windows.Media;

namespace MelsaRa.Shared.Lib.UI.Support.Icons
{
    /// <summary>
    /// Shell icons for folders and files, cached. Folders share one icon except drive roots and
    /// items read from disk; files share one icon per extension unless read from disk.
    /// </summary>
    public static class IconHelper
    {
        private static readonly ConcurrentDictionary<string, ImageSource?> Cache = new(StringComparer.OrdinalIgnoreCase);

        public static ImageSource? FindIconForFolder(string path, IconReader.IconSize size, bool forceLoadFromDisk = false)
        {
            bool isRoot = !string.IsNullOrEmpty(path) && Path.GetPathRoot(path) is string root
                          && root.TrimEnd('\\', '/').Length == path.TrimEnd('\\', '/').Length;
            bool fromDisk = forceLoadFromDisk || isRoot;

            // A generic folder icon is the same for every folder; a path read from disk may have
            // its own.
            string key = "folder|" + size + "|" + (fromDisk ? path : "");
            return Cache.GetOrAdd(key, _ => IconReader.GetIcon(fromDisk ? path : "folder", true, size, fromDisk));
        }

        public static ImageSource? FindIconForFilename(string path, IconReader.IconSize size, bool forceLoadFromDisk = false)
        {
            string extension = Path.GetExtension(path ?? "");
            string key = "file|" + size + "|" + (forceLoadFromDisk ? path : extension);
            return Cache.GetOrAdd(key, _ => IconReader.GetIcon(forceLoadFromDisk ? path ?? "" : "file" + extension, false, size, forceLoadFromDisk));
        }
    }
}
