/*
 * Holds one backup source: a path, its volume identity, whether subfolders count, and whether it
 * names a single file. PointsToFile trusts the stored flag first, then checks the disk.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using MelsaRa.AutoBackup.LibEngine.Windows;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic
{
    [Serializable]
    public class PairSource
    {
        public string Path { get; set; } = "";
        public VolumeIdentity Volume { get; set; }
        public bool IncludeSubfolders { get; set; } = true;
        public bool IsFile { get; set; }

        public PairSource()
        {
        }

        public PairSource(string path, bool includeSubfolders, bool isFile = false)
        {
            this.Path = path;
            this.IncludeSubfolders = includeSubfolders;
            this.IsFile = isFile;
        }

        // A source may point to a single file instead of a directory
        public bool PointsToFile()
        {
            if (IsFile) return true;
            if (String.IsNullOrWhiteSpace(Path)) return false;
            try
            {
                // A directory at the path wins over a file. Any exception from these checks yields
                // false.
                return !Directory.Exists(Path) && File.Exists(Path);
            }
            catch { return false; }
        }
    }
}
