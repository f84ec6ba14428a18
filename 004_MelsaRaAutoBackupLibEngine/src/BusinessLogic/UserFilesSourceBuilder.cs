using System;
using System.Linq;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;

/// <summary>The user's own folders a backup suggests as sources (profile and known folders, see <see cref="DefaultBackupFolders"/>).</summary>
public static class UserFilesSourceBuilder
{
    /// <summary>True when <paramref name="root"/> is one of the suggested user folders.</summary>
    public static bool IsSuggestedSource(string root)
    {
        if (string.IsNullOrWhiteSpace(root)) return false;
        string wanted = root.TrimEnd('\\', '/');
        return DefaultBackupFolders.GetMyFilesKnownFolders()
            .Any(f => string.Equals(f.Path.TrimEnd('\\', '/'), wanted, StringComparison.OrdinalIgnoreCase));
    }
}
