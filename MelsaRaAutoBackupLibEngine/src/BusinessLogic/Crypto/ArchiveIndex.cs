#nullable enable

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using MelsaRa.AutoBackup.LibEngine.Properties;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto;

/// <summary>
/// One archived state of a path.
/// </summary>
public sealed class ArchiveIndexEntry
{
    /// <summary>Null for the newest state of a path.</summary>
    public DateTime? Stamp { get; set; }

    /// <summary>Backslash-separated, relative to the side's root.</summary>
    public string Path { get; set; } = string.Empty;

    public string Blob { get; set; } = string.Empty;

    public string ContentMac { get; set; } = string.Empty;

    public long Size { get; set; }

    public DateTime SourceLastWriteUtc { get; set; }

    /// <summary>The newest state of this path is one with no stamp.</summary>
    [JsonIgnore]
    public bool IsCurrent
    {
        get
        {
            return !Stamp.HasValue;
        }
    }
}

/// <summary>The index of one pair's archived states.</summary>
public sealed class ArchiveIndex
{
    /// <summary>
    /// The newest format this code reads and writes.
    /// </summary>
    public const int CurrentFormat = 1;

    /// <summary>Newest state first; among several states of one path, live ones first.</summary>
    private Dictionary<string, List<ArchiveIndexEntry>>? _byPath;

    public int Format { get; set; } = CurrentFormat;

    public string PairId { get; set; } = string.Empty;

    public DateTime UpdatedUtc { get; set; }

    /// <summary>Every entry, in no particular order.</summary>
    public List<ArchiveIndexEntry> Entries { get; set; } = new();

    /// <summary>Every state given to a path, deleted ones included, newest current state first and then the history from the newest stamp down.</summary>
    public IReadOnlyList<ArchiveIndexEntry> VersionsOf(string path)
    {
        EnsureLookup();
        // The returned list is the cached one; it stays valid only until the next change drops the
        // lookup.
        return _byPath!.TryGetValue(Normalise(path), out List<ArchiveIndexEntry>? found)
            ? found
            : Array.Empty<ArchiveIndexEntry>();
    }

    /// <summary>The newest state of a path - the file it is today, or its deletion.</summary>
    public ArchiveIndexEntry? Current(string path)
    {
        foreach (ArchiveIndexEntry entry in VersionsOf(path))
        {
            if (entry.IsCurrent)
            {
                return entry;
            }
        }

        return null;
    }

    /// <summary>The stamps that exist at all, newest first.</summary>
    public List<DateTime> Stamps()
    {
        SortedSet<DateTime> ordered = new();
        foreach (ArchiveIndexEntry entry in Entries)
        {
            if (entry.Stamp is DateTime stamp)
            {
                ordered.Add(stamp);
            }
        }

        // SortedSet holds each stamp once in ascending order; reversing gives newest first.
        List<DateTime> result = ordered.ToList();
        result.Reverse();
        return result;
    }

    /// <summary>Takes <paramref name="entry"/> over as it is, without copying it.</summary>
    public void Add(ArchiveIndexEntry entry)
    {
        if (entry == null)
        {
            throw new ArgumentNullException(nameof(entry));
        }

        Entries.Add(entry);
        // The lookup is dropped and rebuilt on the next read rather than patched, so it can never
        // miss an added entry.
        _byPath = null;
    }

    /// <summary>Removes the very same entry instance, making no decision about its blob.</summary>
    public bool Remove(ArchiveIndexEntry entry)
    {
        bool removed = Entries.Remove(entry);
        if (removed)
        {
            _byPath = null;
        }

        return removed;
    }

    /// <summary>The single rename of a state, so path and position are never allowed to disagree.</summary>
    public void Retarget(ArchiveIndexEntry entry, string newPath)
    {
        if (entry == null)
        {
            throw new ArgumentNullException(nameof(entry));
        }

        // The stored path is made relative and backslashed but keeps its case; only the lookup key
        // is upper-cased.
        entry.Path = (newPath ?? string.Empty).Replace('/', '\\').Trim('\\');
        // The entry moves to another path list, so the lookup must be rebuilt.
        _byPath = null;
    }

    /// <summary>
    /// Gives <paramref name="stamp"/> to whatever is the newest state of <paramref name="path"/>.
    /// </summary>
    public void SupersedeCurrent(string path, DateTime stamp)
    {
        ArchiveIndexEntry? current = Current(path);
        if (current == null)
        {
            // A path with no current state is left as it is.
            return;
        }

        // The former newest state becomes history under this stamp; the path then has no current
        // state until a new one is added.
        current.Stamp = stamp;
        _byPath = null;
    }

    /// <summary>The lookup key of a path: backslashes, no leading or trailing one, upper case.</summary>
    internal static string Normalise(string path)
    {
        return (path ?? string.Empty).Replace('/', '\\').Trim('\\').ToUpperInvariant();
    }

    private void EnsureLookup()
    {
        if (_byPath != null)
        {
            return;
        }

        Dictionary<string, List<ArchiveIndexEntry>> byPath = new(StringComparer.Ordinal);
        foreach (ArchiveIndexEntry entry in Entries)
        {
            // Entries are grouped by the upper-cased key, so paths differing only in case or slash
            // style share one list.
            string key = Normalise(entry.Path);
            if (!byPath.TryGetValue(key, out List<ArchiveIndexEntry>? list))
            {
                list = new List<ArchiveIndexEntry>();
                byPath[key] = list;
            }

            list.Add(entry);
        }

        foreach (List<ArchiveIndexEntry> list in byPath.Values)
        {
            // Current states come before stamped ones and history runs newest stamp first, which
            // is the order VersionsOf promises and Current relies on.
            list.Sort(static (a, b) =>
            {
                if (a.IsCurrent != b.IsCurrent)
                {
                    return a.IsCurrent ? -1 : 1;
                }

                if (a.IsCurrent)
                {
                    // Two current states of one path are left equal, so their relative order is
                    // not defined by this comparison.
                    return 0;
                }

                return b.Stamp!.Value.CompareTo(a.Stamp!.Value);
            });
        }

        _byPath = byPath;
    }

    public void WriteTo(Stream destination)
    {
        JsonSerializer.Serialize(destination, this, ArchiveIndexJsonContext.Default.ArchiveIndex);
    }

    /// <summary>
    /// The primitive reading, which does not trust the file it reads.
    /// </summary>
    public static ArchiveIndex ReadFrom(Stream source)
    {
        ArchiveIndex? loaded = JsonSerializer.Deserialize(source, ArchiveIndexJsonContext.Default.ArchiveIndex);
        // A null result, as from a JSON "null" document, and a format newer than CurrentFormat are
        // both refused; older formats are accepted as they are.
        return loaded is null
            ? throw new InvalidDataException(EngineText.ArchiveIndexEmpty())
            : loaded.Format > CurrentFormat
                ? throw new InvalidDataException(EngineText.ArchiveIndexNewerFormat(loaded.Format))
                : loaded;
    }

    /// <summary>The JSON of this index, the form it is archived in.</summary>
    public string ToJson()
    {
        using MemoryStream stream = new();
        WriteTo(stream);
        // Serialisation goes to UTF-8 bytes first, which are then decoded into the returned
        // string.
        return System.Text.Encoding.UTF8.GetString(stream.ToArray());
    }
}
