using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;

/// <summary>
/// Progress of one archive scan, handed to a restore's progress reporter: how many folders and files
/// it has read so far.
/// </summary>
public readonly struct ArchiveScanProgress
{
    public ArchiveScanProgress(int folders, int files)
    {
        Folders = folders;
        Files = files;
    }

    public int Folders { get; }
    public int Files { get; }
}

/// <summary>
/// Reads versioned destination directories straight into a <see cref="FileObject"/> tree.
/// Entries carry their logical file names; the on-disk name of the chosen version is kept as
/// <see cref="FileObject.TargetName"/>. The version valid at a point in time is picked from the
/// timestamp suffix of the on-disk names: the first version stamped after that point, otherwise
/// the plain (current) file.
/// </summary>
public static class PairArchiveReader
{
    /// <summary>Pass as the point in time to select each file's newest version.</summary>
    public static readonly DateTime Latest = DateTime.MaxValue;

    private const int ProgressIntervalMs = 150;

    // Version stamp as parsed from an on-disk name: yyyyMMdd_HHmmss plus an optional _<n>
    // collision discriminator.
    private static readonly Regex VersionPattern = new(
        @"^(?<base>.+)_\[(?<stamp>\d{8}_\d{6}(?:_\d+)?)\](?<ext>\.[^.\\/]*)?$",
        RegexOptions.CultureInvariant | RegexOptions.Compiled);

    // Folders the walk never descends: Windows/volume folders with no user data.
    private static readonly HashSet<string> SystemNoiseDirectories = new(StringComparer.OrdinalIgnoreCase) { "$Recycle.bin", "System Volume Information", "$WinREAgent", "Config.Msi" };

    private class VersionGroup
    {
        public string? PlainOnDiskName;
        public long PlainLength;
        public DateTime PlainLastWriteTime;
        public List<VersionEntry> Versions = new();
    }

    private struct VersionEntry
    {
        public DateTime Stamp;
        public string OnDiskName;
        public long Length;
        public DateTime LastWriteTime;
    }

    // Throttled scan-progress accumulator: the restore reader reports how much it has walked so far.
    private sealed class ScanCounter
    {
        private readonly IProgress<ArchiveScanProgress>? _progress;
        private int _folders;
        private int _files;
        private readonly Stopwatch _sinceLastReport = Stopwatch.StartNew();

        public ScanCounter(IProgress<ArchiveScanProgress>? progress)
        {
            _progress = progress;
        }

        public void Add(int folders, int files)
        {
            _folders += folders;
            _files += files;
            // Throttled to at most one report per 150 ms. Counts still accumulate between reports,
            // and ReportFinal sends the last totals.
            if (_progress is null || _sinceLastReport.ElapsedMilliseconds < ProgressIntervalMs) return;
            Report();
        }

        public void ReportFinal()
        {
            if (_progress is not null) Report();
        }

        private void Report()
        {
            _sinceLastReport.Restart();
            _progress!.Report(new ArchiveScanProgress(_folders, _files));
        }
    }

    /// <summary>
    /// Builds a restore tree from the destination, read through <paramref name="source"/>
    /// (the plain directory tree by default).
    /// </summary>
    public static FileObject BuildTree(string destinationRoot, DateTime pointInTime, ArchiveSource? source = null)
        => BuildTree(destinationRoot, pointInTime, source, CancellationToken.None);

    /// <summary>
    /// As <see cref="BuildTree(string, DateTime, ArchiveSource?)"/>, cancellable per directory read.
    /// </summary>
    public static FileObject BuildTree(string destinationRoot, DateTime pointInTime, ArchiveSource? source, CancellationToken token)
    {
        var tree = new FileObject();
        var archive = source ?? ArchiveSource.Local(destinationRoot);
        // An empty or missing root returns an empty tree rather than throwing.
        if (string.IsNullOrEmpty(destinationRoot) || !archive.DirectoryExists(destinationRoot)) return tree;
        BuildInto(tree, destinationRoot, pointInTime, null, archive, token, new ScanCounter(null));
        return tree;
    }

    /// <summary>Single-arg form — selects each file's <see cref="Latest"/> version.</summary>
    public static FileObject BuildTree(string destinationRoot) => BuildTree(destinationRoot, Latest, null);

    /// <summary>
    /// Builds the tree and collects the newest-first version stamps in the same walk.
    /// </summary>
    public static FileObject BuildTree(string destinationRoot, DateTime pointInTime, out List<DateTime> versionStamps, ArchiveSource? source = null)
        => BuildTree(destinationRoot, pointInTime, out versionStamps, source, CancellationToken.None);

    /// <summary>
    /// <see cref="BuildTree(string, DateTime, out List{DateTime}, ArchiveSource?)"/> with a cancellation token.
    /// </summary>
    public static FileObject BuildTree(string destinationRoot, DateTime pointInTime, out List<DateTime> versionStamps,
        ArchiveSource? source, CancellationToken token)
        => BuildTree(destinationRoot, pointInTime, out versionStamps, source, token, null);

    /// <summary>
    /// <see cref="BuildTree(string, DateTime, out List{DateTime}, ArchiveSource?)"/> with a scan-progress reporter and a cancellation token.
    /// </summary>
    public static FileObject BuildTree(string destinationRoot, DateTime pointInTime, out List<DateTime> versionStamps,
        ArchiveSource? source, CancellationToken token, IProgress<ArchiveScanProgress>? progress)
    {
        var stamps = new SortedSet<DateTime>();
        var tree = new FileObject();
        var archive = source ?? ArchiveSource.Local(destinationRoot);
        var counter = new ScanCounter(progress);
        if (!string.IsNullOrEmpty(destinationRoot) && archive.DirectoryExists(destinationRoot))
            BuildInto(tree, destinationRoot, pointInTime, stamps, archive, token, counter);
        // Sent even when the root is missing, so a listener always gets one final count, possibly
        // 0/0.
        counter.ReportFinal();
        // SortedSet keeps stamps ascending and free of duplicates. Reversing gives newest first,
        // and equal stamps collected from many files appear once.
        var list = stamps.ToList();
        list.Reverse();
        versionStamps = list;
        return tree;
    }

    /// <summary>The version stamps the destination holds, newest first.</summary>
    public static List<DateTime> EnumerateVersionStamps(string destinationRoot, ArchiveSource? source = null)
    {
        var stamps = new SortedSet<DateTime>();
        var archive = source ?? ArchiveSource.Local(destinationRoot);
        if (!string.IsNullOrEmpty(destinationRoot) && archive.DirectoryExists(destinationRoot))
            CollectStamps(destinationRoot, stamps, archive);
        var list = stamps.ToList();
        list.Reverse();
        return list;
    }

    private static void CollectStamps(string dir, SortedSet<DateTime> stamps, ArchiveSource archive)
    {
        var content = archive.ReadDirectory(dir);
        foreach (var file in content.Files)
        {
            var m = VersionPattern.Match(Path.GetFileName(file.FullPath));
            if (m.Success && TryParseStamp(m.Groups["stamp"].Value, out var stamp)) stamps.Add(stamp);
        }
        foreach (var subDir in content.Directories) CollectStamps(subDir, stamps, archive);
    }

    private static void BuildInto(FileObject parent, string dir, DateTime pointInTime, SortedSet<DateTime>? stampSink, ArchiveSource archive, CancellationToken token, ScanCounter counter)
    {
        // Cancellation is checked once per directory, before it is read. A directory with many
        // files is read in full once started.
        token.ThrowIfCancellationRequested();
        var content = archive.ReadDirectory(dir);
        // Counts every file on disk, including each version, not logical files.
        counter.Add(1, content.Files.Count);

        foreach (var subDirPath in content.Directories)
        {
            var subDirName = Path.GetFileName(subDirPath);
            // Only matched by bare folder name, at any depth of the walk.
            if (SystemNoiseDirectories.Contains(subDirName)) continue;
            var subDir = new FileObject(subDirName)
            {
                IsFolder = true,
                BackupPath = subDirPath
            };
            subDir.Parent = parent;
            parent.Children.Add(subDir);
            // Subfolders are added and walked before this folder's files, so in Children folders
            // always come before files.
            BuildInto(subDir, subDirPath, pointInTime, stampSink, archive, token, counter);
        }

        var groups = new Dictionary<string, VersionGroup>(StringComparer.OrdinalIgnoreCase);
        foreach (var file in content.Files)
        {
            var onDiskName = Path.GetFileName(file.FullPath);
            var m = VersionPattern.Match(onDiskName);
            if (m.Success && TryParseStamp(m.Groups["stamp"].Value, out var stamp))
            {
                // The group key is the logical name, base plus extension with the stamp removed.
                // So "a_[20240101_120000].txt" groups with the plain "a.txt", compared
                // case-insensitively.
                var key = m.Groups["base"].Value + (m.Groups["ext"].Success ? m.Groups["ext"].Value : "");
                GetGroup(groups, key).Versions.Add(new VersionEntry { Stamp = stamp, OnDiskName = onDiskName, Length = file.Length, LastWriteTime = file.LastWriteTime });
                stampSink?.Add(stamp);
            }
            else
            {
                // A name that does not match the pattern, or whose stamp fails to parse, is
                // treated as a plain file under its full on-disk name.
                var g = GetGroup(groups, onDiskName);
                g.PlainOnDiskName = onDiskName;
                g.PlainLength = file.Length;
                g.PlainLastWriteTime = file.LastWriteTime;
            }
        }

        foreach (var kvp in groups)
        {
            var g = kvp.Value;
            var logicalName = kvp.Key;
            var version = ChooseVersion(g, pointInTime);
            if (version is null) continue;

            var node = new FileObject(logicalName)
            {
                IsFolder = false,
                BackupPath = dir,
                TargetName = version.Value.OnDiskName,
                Length = version.Value.Length,
                LastWriteTime = version.Value.LastWriteTime
            };
            node.Parent = parent;
            // A file without versions that was written after an explicit point in time did not exist yet then.
            if (g.Versions.Count == 0 && pointInTime != Latest && node.LastWriteTime != DateTime.MinValue && node.LastWriteTime > pointInTime)
                continue;
            parent.Children.Add(node);
        }
    }

    /// <summary>The on-disk artifact name for a logical (user-facing) file name.</summary>
    public static string MakeArtifactName(string logicalFileName, DateTime stamp, int collision = 0)
    {
        var baseName = Path.GetFileNameWithoutExtension(logicalFileName);
        var ext = Path.GetExtension(logicalFileName);
        var stampStr = stamp.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
        // Collision 0 adds no suffix, so the first artifact for a stamp has the plain
        // yyyyMMdd_HHmmss form. For example, "a.txt" at collision 2 becomes
        // "a_[20240101_120000_2].txt".
        if (collision > 0) stampStr += "_" + collision.ToString(CultureInfo.InvariantCulture);
        return string.Format(CultureInfo.InvariantCulture, "{0}_[{1}]{2}", baseName, stampStr, ext);
    }

    /// <summary>
    /// Inverse of <see cref="MakeArtifactName"/>: recovers the logical name and timestamp from a versioned
    /// on-disk artifact; false for non-artifact names.
    /// </summary>
    public static bool TryParseArtifact(string onDiskFileName, out string logicalName, out DateTime stamp)
    {
        // On false the caller must not use logicalName; it is left null.
        logicalName = null!;
        stamp = default;
        if (string.IsNullOrEmpty(onDiskFileName)) return false;
        var m = VersionPattern.Match(onDiskFileName);
        if (!m.Success || !TryParseStamp(m.Groups["stamp"].Value, out stamp)) return false;
        logicalName = m.Groups["base"].Value + (m.Groups["ext"].Success ? m.Groups["ext"].Value : "");
        return true;
    }

    private static VersionEntry? ChooseVersion(VersionGroup g, DateTime pointInTime)
    {
        if (g.Versions.Count > 0)
        {
            // Sorted ascending so the first stamp after the point in time wins. A versioned copy
            // stamped at T holds the content that was current before T, so for point P the right
            // copy is the earliest stamp greater than P. Example: stamps 10:00 and 12:00 with P =
            // 11:00 give the 12:00 copy.
            g.Versions.Sort((a, b) => a.Stamp.CompareTo(b.Stamp));
            foreach (var v in g.Versions)
                if (v.Stamp > pointInTime) return v;
        }
        // No stamp lies after the point in time, so the plain file is the state at that time. A
        // group with only versions and no plain file yields null, and the file is left out of the
        // tree.
        return g.PlainOnDiskName is null
            ? null
            : new VersionEntry { OnDiskName = g.PlainOnDiskName, Length = g.PlainLength, LastWriteTime = g.PlainLastWriteTime };
    }

    private static VersionGroup GetGroup(Dictionary<string, VersionGroup> groups, string key)
    {
        if (!groups.TryGetValue(key, out var g))
        {
            g = new VersionGroup();
            groups[key] = g;
        }
        return g;
    }

    private static bool TryParseStamp(string stamp, out DateTime value)
    {
        // The stamp is 15 characters (yyyyMMdd_HHmmss); anything longer is the _<n> collision
        // suffix, so "20240101_120000_2" parses as the same instant as "20240101_120000".
        var core = stamp.Length > 15 ? stamp.Substring(0, 15) : stamp; // strip _NN collision suffix
        return DateTime.TryParseExact(core, "yyyyMMdd_HHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out value);
    }
}
