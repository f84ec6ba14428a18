using System;
using System.IO;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;

/// <summary>Keeps walks out of junctions, symbolic links and mount points (they may lead to another drive or loop).</summary>
public static class ReparsePoints
{
    public static bool ShouldSkipDir(string path) => !string.IsNullOrEmpty(path) && ShouldSkipDir(new DirectoryInfo(path));

    /// <summary>
    /// True for a folder that is a link to somewhere else. Other reparse points (cloud placeholders of
    /// OneDrive and the like) are ordinary folders and are walked.
    /// </summary>
    public static bool ShouldSkipDir(DirectoryInfo directory)
    {
        try
        {
            if ((directory.Attributes & FileAttributes.ReparsePoint) == 0) return false;
            return directory.LinkTarget != null;
        }
        catch
        {
            return false;
        }
    }
}
