using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;

/// <summary>
/// Standard blacklist of paths a backup skips by default: system folders, program folders,
/// recycle bins, swap files, and caches of browsers, tools and package managers.
///
/// The patterns are literal Windows paths with ?/* wildcards; environment variables are
/// expanded when the list is built.
/// </summary>
public static class DefaultExclusionRuleset
{
    /// <summary>
    /// Version of the shipped default catalog.
    /// </summary>
    public const int Version = 2;

    /// <summary>
    /// The path hits at least one blacklist entry. One combined, precompiled regex match per path.
    /// </summary>
    public static bool IsMatch(string fullPath)
    {
        return !string.IsNullOrEmpty(fullPath) && _combined.IsMatch(fullPath);
    }

    /// <summary>
    /// The five patterns of the former catalog: program folders, the Windows folder,
    /// recycle bins and user registry hives.
    /// </summary>
    public static IReadOnlyList<string> LegacySeedPatterns()
    {
        return new List<string>
        {
            Environment.ExpandEnvironmentVariables("%ProgramW6432%") + "\\*",
            Environment.ExpandEnvironmentVariables("%ProgramFiles(x86)%") + "\\*",
            Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\*",
            "?:\\$Recycle.bin\\*",
            "?:\\*\\NTUSER.DAT*"
        };
    }

    private static string[] BuildFolderTargets()
    {
        List<string> t = new();

        void AddPath(string envOrPath)
        {
            string v = Environment.ExpandEnvironmentVariables(envOrPath);

            // An unset variable stays literally "%Name%", so anything still starting with "%" is
            // dropped rather than becoming a pattern.
            if (!string.IsNullOrWhiteSpace(v) && !v.StartsWith("%", StringComparison.Ordinal))
                t.Add(v.TrimEnd('\\'));
        }

        AddPath("%ProgramW6432%");
        AddPath("%ProgramFiles(x86)%");
        AddPath(Environment.GetFolderPath(Environment.SpecialFolder.Windows));
        AddPath("%ProgramData%");

        t.Add("?:\\$Recycle.bin");
        t.Add("?:\\System Volume Information");
        t.Add("?:\\Recovery");
        t.Add("?:\\$WinREAgent");
        t.Add("?:\\$SysReset");
        t.Add("?:\\Config.Msi");

        t.Add("*\\AppData\\Local\\Temp");
        t.Add("*\\AppData\\Local\\CrashDumps");
        t.Add("*\\AppData\\Local\\Microsoft\\Windows\\INetCache");
        t.Add("*\\AppData\\Local\\Microsoft\\Windows\\WebCache");
        t.Add("*\\AppData\\Local\\Microsoft\\Windows\\Explorer");
        t.Add("*\\AppData\\Local\\Microsoft\\Windows\\WER");
        t.Add("*\\AppData\\Local\\Microsoft\\Windows\\Caches");
        t.Add("*\\AppData\\Local\\Microsoft\\Windows\\Temporary Internet Files");

        string[] cacheFolders =
        {
            "Cache", "Cache2", "Cache_Data", "Code Cache", "GPUCache", "GrShaderCache", "ShaderCache",
            "DawnCache", "DawnGraphiteCache", "DawnWebGPUCache", "GraphiteDawnCache", "CachedData",
            "CachedProfilesData", "CachedExtensionVSIXs", "Service Worker", "blob_storage", "Crashpad",
            "Crash Reports", "logs", "Media Cache", "VideoDecodeStats", "component_crx_cache", "EBWebView"
        };
        foreach (string folder in cacheFolders)
        {
            // The middle "*" matches any number of segments, not just one, because it becomes ".*"
            // in the regex.
            t.Add("*\\AppData\\Local\\*\\" + folder);
            t.Add("*\\AppData\\Roaming\\*\\" + folder);
        }

        t.Add("*\\AppData\\Local\\Comms");
        t.Add("*\\AppData\\Local\\ConnectedDevicesPlatform");
        t.Add("*\\AppData\\Local\\D3DSCache");
        t.Add("*\\AppData\\Local\\NVIDIA");
        t.Add("*\\AppData\\Local\\NVIDIA Corporation");
        t.Add("*\\AppData\\Local\\AMD");
        t.Add("*\\AppData\\Local\\Docker");
        t.Add("*\\AppData\\Local\\Spotify\\Data");
        t.Add("*\\AppData\\Local\\Spotify\\Storage");
        t.Add("*\\AppData\\Local\\Microsoft\\Teams");
        t.Add("*\\AppData\\Local\\Microsoft\\OneDrive");
        t.Add("*\\AppData\\Local\\Packages\\*\\AC");
        t.Add("*\\AppData\\Local\\Packages\\*\\LocalCache");
        t.Add("*\\AppData\\Local\\Packages\\*\\TempState");
        t.Add("*\\AppData\\Local\\Packages\\*\\SystemAppData");

        t.Add("*\\AppData\\Roaming\\Claude\\vm_bundles");
        t.Add("*\\AppData\\Roaming\\Claude\\claude-code");
        t.Add("*\\AppData\\Roaming\\Claude\\claude-code-vm");
        t.Add("*\\AppData\\*\\uv");
        t.Add("*\\AppData\\Roaming\\Code\\WebStorage");
        t.Add("*\\node_modules");
        t.Add("*\\.gradle");
        t.Add("*\\.nuget\\packages");
        t.Add("*\\.cache");
        t.Add("*\\.npm");
        t.Add("*\\AppData\\Local\\pip\\cache");
        t.Add("*\\AppData\\Local\\Yarn\\Cache");
        t.Add("*\\AppData\\Local\\go-build");
        t.Add("*\\AppData\\Roaming\\npm-cache");

        return t.ToArray();
    }

    /// <summary>
    /// Must be declared before Patterns and _combined: static initializers run in text order, and
    /// both read FolderTargets.
    /// </summary>
    private static readonly string[] FolderTargets = BuildFolderTargets();

    private static readonly string[] FilePatterns =
    {
        "?:\\pagefile.sys", "?:\\hiberfil.sys", "?:\\swapfile.sys", "?:\\*\\NTUSER.DAT*", "*\\AppData\\Local\\Microsoft\\Outlook\\*.ost",
        "*\\AppData\\Local\\Packages\\*.vhdx", "*\\AppData\\Local\\Docker\\*.vhdx"
    };

    /// <summary>
    /// Entire catalog set: every folder target itself, the same target followed by "\*" for
    /// everything below it, and the file patterns.
    /// </summary>
    public static IReadOnlyList<string> Patterns { get; } = BuildPatternList();

    private static IReadOnlyList<string> BuildPatternList()
    {
        List<string> all = new();
        foreach (string t in FolderTargets)
        {
            all.Add(t);
            // Each target appears twice: the folder itself and everything below it, so
            // "?:\Recovery" matches but "?:\RecoveryX" does not.
            all.Add(t + "\\*");
        }
        all.AddRange(FilePatterns);

        return all;
    }

    /// <summary>
    /// Declared after Patterns because BuildCombinedRegex reads Patterns during static
    /// initialization.
    /// </summary>
    private static readonly Regex _combined = BuildCombinedRegex();

    /// <summary>
    /// All blacklist entries as a <b>single</b> compiled regex: an alternation of the wildcard
    /// patterns, anchored at both ends, case-insensitive. Semantics = union of all entries.
    /// </summary>
    private static Regex BuildCombinedRegex()
    {
        var alternatives = new List<string>(Patterns.Count);
        foreach (string pt in Patterns)
            alternatives.Add(Regex.Escape(pt).Replace("\\?", ".").Replace("\\*", ".*"));

        // Anchored at both ends, so a pattern must cover the whole path; IsMatch with a relative
        // path will not match the drive-anchored entries.
        return new Regex(
            "^(?:" + string.Join("|", alternatives) + ")$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
    }
}
