using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using MelsaRa.AutoBackup.LibEngine.Sync;

using Logging = MelsaRa.Shared.Lib.Base.Logging;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;

/// <summary>One file a run could not finish, kept so the next run can catch up on it without a scan.</summary>
public sealed class PendingItem
{
    public string RelativePath { get; set; } = string.Empty;
    public string SourceRoot { get; set; } = string.Empty;
    public string TargetRoot { get; set; } = string.Empty;
    public long Bytes { get; set; }
    public RunIssueReason Reason { get; set; }

    /// <summary>True when a run tried the item and failed; false when it never got to it.</summary>
    public bool WasAttempted { get; set; }
}

/// <summary>The unfinished work of one baseline (one pair mapping).</summary>
public sealed class PendingWork
{
    public List<PendingItem> Items { get; set; } = new();

    /// <summary>More items than <see cref="PendingWorkStore.MaxItems"/> existed, so the list does not name all of them.</summary>
    public bool IsTruncated { get; set; }

    /// <summary>The unfinished work includes actions a catch-up cannot redo as a plain copy.</summary>
    public bool RequiresFullRun { get; set; }

    /// <summary>Files and bytes already done by interrupted attempts, counted towards the progress of the next one.</summary>
    public int CarriedFiles { get; set; }
    public long CarriedBytes { get; set; }

    public DateTime Updated { get; set; }
}

/// <summary>Persists <see cref="PendingWork"/> as a JSON file beside the pair's baseline database.</summary>
public static class PendingWorkStore
{
    /// <summary>The most items kept per baseline.</summary>
    public const int MaxItems = 10000;

    private const string Suffix = ".pending.json";

    /// <summary>The file of a baseline's pending work; empty when there is no baseline path.</summary>
    public static string PathFor(string? baselineDb)
        => string.IsNullOrEmpty(baselineDb) ? string.Empty : baselineDb + Suffix;

    /// <summary>The stored work, or empty work when the file is missing or unreadable.</summary>
    public static PendingWork Load(string path)
    {
        try
        {
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                PendingWork? work = JsonSerializer.Deserialize<PendingWork>(File.ReadAllText(path));
                if (work != null)
                {
                    work.Items ??= new List<PendingItem>();
                    return work;
                }
            }
        }
        catch (Exception ex)
        {
            Logging.Internals.Log?.Warning("The pending work '{0}' could not be read: {1}", path, ex.Message);
        }
        return new PendingWork();
    }

    /// <summary>Writes the work; an empty list with nothing carried and no full run needed removes the file.</summary>
    public static void Save(string path, PendingWork work)
    {
        if (string.IsNullOrEmpty(path) || work == null) return;
        if (work.Items.Count == 0 && !work.RequiresFullRun && !work.IsTruncated && work.CarriedFiles == 0)
        {
            if (File.Exists(path)) File.Delete(path);
            return;
        }

        string? directory = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
        string temp = path + ".tmp";
        File.WriteAllText(temp, JsonSerializer.Serialize(work));
        File.Move(temp, path, overwrite: true);
    }

    /// <summary>
    /// The new register after a run: the run's items (first of each path kept, capped at <see cref="MaxItems"/>),
    /// with the files and bytes this attempt completed added to what earlier interrupted attempts carried.
    /// A run that completes nothing new carries nothing over.
    /// </summary>
    public static PendingWork Rebuild(PendingWork previous, IEnumerable<PendingItem> items, DateTime stamp, int carriedFiles, long carriedBytes)
    {
        var rebuilt = new PendingWork { Updated = stamp };
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (PendingItem item in items ?? Array.Empty<PendingItem>())
        {
            if (item == null || string.IsNullOrEmpty(item.RelativePath) || !seen.Add(item.RelativePath)) continue;
            if (rebuilt.Items.Count >= MaxItems)
            {
                rebuilt.IsTruncated = true;
                break;
            }
            rebuilt.Items.Add(item);
        }

        if (rebuilt.Items.Count > 0 && (carriedFiles > 0 || carriedBytes > 0))
        {
            rebuilt.CarriedFiles = (previous?.CarriedFiles ?? 0) + Math.Max(0, carriedFiles);
            rebuilt.CarriedBytes = (previous?.CarriedBytes ?? 0) + Math.Max(0, carriedBytes);
        }
        return rebuilt;
    }
}
