using System;
using System.Collections.Generic;
using System.IO;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;

/// <summary>Free and total bytes of one volume; <see cref="IsKnown"/> is false when it could not be read.</summary>
public readonly record struct VolumeSpace(long FreeBytes, long TotalBytes, bool IsKnown)
{
    public static VolumeSpace Unknown => new(0, 0, false);
}

/// <summary>
/// Cached free-space readings per volume. A reading is reused while the bytes the run itself consumed on
/// that volume since then stay below the tolerance; beyond it the volume is read again.
/// </summary>
public sealed class VolumeSpaceMonitor
{
    private readonly Func<string, VolumeSpace> _probe;
    private readonly long _tolerance;
    private readonly object _gate = new();
    private readonly Dictionary<string, (VolumeSpace Reading, long Consumed)> _cache = new(StringComparer.OrdinalIgnoreCase);

    /// <param name="probe">Reads a volume by its key; null reads the drive.</param>
    /// <param name="cacheToleranceBytes">Consumed bytes after which a cached reading is no longer trusted.</param>
    public VolumeSpaceMonitor(Func<string, VolumeSpace>? probe, long cacheToleranceBytes)
    {
        _probe = probe ?? ReadDrive;
        _tolerance = cacheToleranceBytes;
    }

    /// <summary>The root of the volume a path lies on ("C:\", "\\server\share"); empty when it has none.</summary>
    public static string VolumeKeyOf(string path)
    {
        if (string.IsNullOrEmpty(path)) return string.Empty;
        try
        {
            string full = Path.GetFullPath(path);
            if (OperatingSystem.IsWindows()) return Path.GetPathRoot(full) ?? string.Empty;
            // Off Windows every path starts at "/": the volume is the mount point holding the path.
            return MelsaRa.Shared.Lib.Base.FileEx.FileOps.GetDriveInfo(full)?.Name ?? "/";
        }
        catch
        {
            return string.Empty;
        }
    }

    public VolumeSpace Get(string path)
    {
        string key = VolumeKeyOf(path);
        if (key.Length == 0) return VolumeSpace.Unknown;
        lock (_gate)
        {
            if (_cache.TryGetValue(key, out var cached) && cached.Consumed < _tolerance)
            {
                var reading = cached.Reading;
                return reading with { FreeBytes = Math.Max(0, reading.FreeBytes - cached.Consumed) };
            }
        }

        VolumeSpace fresh = _probe(key);
        if (fresh.IsKnown)
        {
            lock (_gate) _cache[key] = (fresh, 0);
        }
        return fresh;
    }

    /// <summary>Books bytes the run wrote to the volume since its last reading.</summary>
    public void NoteConsumed(string path, long bytes)
    {
        string key = VolumeKeyOf(path);
        if (key.Length == 0 || bytes <= 0) return;
        lock (_gate)
        {
            if (_cache.TryGetValue(key, out var cached)) _cache[key] = (cached.Reading, cached.Consumed + bytes);
        }
    }

    public void Invalidate(string path)
    {
        string key = VolumeKeyOf(path);
        lock (_gate) _cache.Remove(key);
    }

    public void InvalidateAll()
    {
        lock (_gate) _cache.Clear();
    }

    private static VolumeSpace ReadDrive(string root)
    {
        try
        {
            var drive = new DriveInfo(root);
            return drive.IsReady ? new VolumeSpace(drive.AvailableFreeSpace, drive.TotalSize, true) : VolumeSpace.Unknown;
        }
        catch
        {
            return VolumeSpace.Unknown;
        }
    }
}
