namespace MelsaRa.AutoBackup.Tests;

/// <summary>Writes and reads the files of a pair's sides for the sync, archive and vault tests.</summary>
internal static class TestFiles
{
    /// <summary>Writes the file with its folders; its last write is <paramref name="whenUtc"/>, else ten minutes ago.</summary>
    public static void Write(string side, string rel, string text, DateTime? whenUtc = null)
    {
        string path = Path.Combine(side, rel);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
        File.SetLastWriteTimeUtc(path, whenUtc ?? DateTime.UtcNow.AddMinutes(-10));
    }

    public static string? Read(string side, string rel)
    {
        string path = Path.Combine(side, rel);
        return File.Exists(path) ? File.ReadAllText(path) : null;
    }

    /// <summary>Every file below the side, relative and with forward slashes, in ordinal order.</summary>
    public static string[] Files(string side) =>
        Directory.Exists(side)
            ? Directory.GetFiles(side, "*", SearchOption.AllDirectories)
                .Select(f => Path.GetRelativePath(side, f).Replace('\\', '/')).Order(StringComparer.Ordinal).ToArray()
            : [];
}
