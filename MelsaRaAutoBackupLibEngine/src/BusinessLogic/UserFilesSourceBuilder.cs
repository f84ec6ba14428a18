using System;
using System.Collections.Generic;
using System.Linq;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;

/// <summary>The user's own folders a backup suggests as sources (profile and known folders, see <see cref="DefaultBackupFolders"/>).</summary>
public static class UserFilesSourceBuilder
{
    /// <summary>
    /// The "My files" sources: each suggested user folder that exists, plus the application data folders when
    /// <paramref name="includeAppData"/> is set; paths in <paramref name="excludedPaths"/> are left out.
    /// </summary>
    public static List<PairSource> Build(bool includeAppData, IEnumerable<string>? excludedPaths)
    {
        HashSet<string> excluded = new((excludedPaths ?? []).Select(p => p.TrimEnd('\\', '/')), StringComparer.OrdinalIgnoreCase);
        IEnumerable<PairSource> sources = DefaultBackupFolders.GetMyFilesKnownFolders()
            .Where(f => System.IO.Directory.Exists(f.Path))
            .Select(f => new PairSource(f.Path, f.IncludeSubfolders));
        if (includeAppData) sources = sources.Concat(GetAppDataSources());
        return sources.Where(s => !excluded.Contains(s.Path.TrimEnd('\\', '/'))).ToList();
    }

    /// <summary>The user's application data folders (roaming and local), with subfolders.</summary>
    public static List<PairSource> GetAppDataSources()
        => new[] { Environment.SpecialFolder.ApplicationData, Environment.SpecialFolder.LocalApplicationData }
            .Select(Environment.GetFolderPath)
            .Where(p => !string.IsNullOrEmpty(p))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Select(p => new PairSource(p, true))
            .ToList();

    /// <summary>True when <paramref name="root"/> is one of the suggested user folders.</summary>
    public static bool IsSuggestedSource(string root)
    {
        if (string.IsNullOrWhiteSpace(root)) return false;
        string wanted = root.TrimEnd('\\', '/');
        return DefaultBackupFolders.GetMyFilesKnownFolders()
            .Any(f => string.Equals(f.Path.TrimEnd('\\', '/'), wanted, StringComparison.OrdinalIgnoreCase));
    }
}
