using System;
using System.IO;
using MelsaRa.AutoBackup.LibEngine.Windows;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;

/// <summary>Outcome of checking that a pair's destination is on the volume the pair was set up with.</summary>
public sealed class DestinationVolumeResult
{
    public DestinationVolumeState State { get; set; }

    /// <summary>The volume the pair recorded, or null when none was recorded.</summary>
    public VolumeIdentity? Expected { get; set; }

    /// <summary>The volume now found under the destination's drive, or null when there is none.</summary>
    public VolumeIdentity? Found { get; set; }

    /// <summary>The volume that took the destination's place (the one found there).</summary>
    public VolumeIdentity? Candidate => Found;

    public bool IsOk => State == DestinationVolumeState.Ok;
}

/// <summary>Outcome of checking that a pair's source is on the volume the pair was set up with.</summary>
public sealed class SourceVolumeResult
{
    public SourceVolumeState State { get; set; }

    /// <summary>The source path on the drive letter its volume is mounted under now, when that changed.</summary>
    public string? CorrectedPath { get; set; }

    public VolumeIdentity? Found { get; set; }

    public VolumeIdentity? Expected { get; set; }
}

/// <summary>Windows re-uses drive letters: keeps a pair from writing its backup to another drive under the same letter.</summary>
public static class DestinationVolumeGuard
{
    /// <summary>Remembers the volume the destination is on now.</summary>
    public static void Record(SyncPair pair)
    {
        if (pair == null || !IsLocalPath(pair.Right)) return;
        VolumeIdentity? found = VolumeIdentity.ForPath(pair.Right);
        if (found != null) pair.DestinationVolume = found;
    }

    /// <summary>Checks without recording anything.</summary>
    public static DestinationVolumeResult Peek(SyncPair pair) => Check(pair, persist: false);

    /// <summary>
    /// Checks the destination's volume. A pair with no recorded volume passes; with <paramref name="persist"/>
    /// the volume found is then recorded for later checks.
    /// </summary>
    public static DestinationVolumeResult Check(SyncPair pair, bool persist = false)
    {
        var result = new DestinationVolumeResult { Expected = pair?.DestinationVolume };
        if (pair == null || !IsLocalPath(pair.Right)) return result;

        result.Found = VolumeIdentity.ForPath(pair.Right);
        if (result.Found == null && !DriveRootExists(pair.Right))
        {
            result.State = DestinationVolumeState.NotConnected;
            return result;
        }
        if (result.Expected == null)
        {
            if (persist && result.Found != null) pair.DestinationVolume = result.Found;
            return result;
        }
        if (result.Found != null && !SameVolume(result.Expected, result.Found))
            result.State = DestinationVolumeState.WrongVolume;
        return result;
    }

    internal static bool SameVolume(VolumeIdentity a, VolumeIdentity b)
        => string.Equals(a.Serial, b.Serial, StringComparison.OrdinalIgnoreCase);

    /// <summary>Local drive paths only: remote stores and shares have no volume to confuse.</summary>
    internal static bool IsLocalPath(string? path)
        => !string.IsNullOrEmpty(path) && !DestinationStorage.IsRemote(path) && !NetworkShareConnector.IsNetworkShare(path);

    internal static bool DriveRootExists(string path)
    {
        try
        {
            string? root = Path.GetPathRoot(Path.GetFullPath(path));
            return !string.IsNullOrEmpty(root) && Directory.Exists(root);
        }
        catch
        {
            return false;
        }
    }
}

/// <summary>Keeps a pair from backing up a foreign folder that took its source's drive letter, and follows a source whose drive letter changed.</summary>
public static class SourceVolumeGuard
{
    public static SourceVolumeResult Check(SyncPair? pair, string left)
    {
        var result = new SourceVolumeResult { Expected = ExpectedFor(pair, left) };
        if (result.Expected == null || !DestinationVolumeGuard.IsLocalPath(left)) return result;

        result.Found = VolumeIdentity.ForPath(left);
        if (result.Found != null && DestinationVolumeGuard.SameVolume(result.Expected, result.Found)) return result;

        string? moved = Relocate(left, result.Expected);
        if (moved != null)
        {
            result.CorrectedPath = moved;
            return result;
        }
        result.State = result.Found == null ? SourceVolumeState.NotConnected : SourceVolumeState.WrongVolume;
        return result;
    }

    /// <summary>Remembers the volume of every source of the pair.</summary>
    public static void RecordAll(SyncPair pair)
    {
        if (pair == null) return;
        if (DestinationVolumeGuard.IsLocalPath(pair.Left)) pair.SourceVolume = VolumeIdentity.ForPath(pair.Left) ?? pair.SourceVolume;
        foreach (PairSource source in pair.SourceFolders ?? new())
        {
            if (source != null && DestinationVolumeGuard.IsLocalPath(source.Path))
                source.Volume = VolumeIdentity.ForPath(source.Path) ?? source.Volume;
        }
    }

    private static VolumeIdentity? ExpectedFor(SyncPair? pair, string left)
    {
        if (pair == null || string.IsNullOrEmpty(left)) return null;
        foreach (PairSource source in pair.SourceFolders ?? new())
        {
            if (source != null && string.Equals(source.Path?.TrimEnd('\\', '/'), left.TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase))
                return source.Volume;
        }
        return pair.SourceVolume;
    }

    /// <summary>The same folder on the drive letter the expected volume is mounted under now, or null.</summary>
    private static string? Relocate(string left, VolumeIdentity expected)
    {
        try
        {
            string? oldRoot = Path.GetPathRoot(left);
            if (string.IsNullOrEmpty(oldRoot)) return null;
            string rest = left.Substring(oldRoot.Length);
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                string root = drive.RootDirectory.FullName;
                if (string.Equals(root, oldRoot, StringComparison.OrdinalIgnoreCase) || !drive.IsReady) continue;
                VolumeIdentity? there = VolumeIdentity.ForPath(root);
                string candidate = Path.Combine(root, rest);
                if (there != null && DestinationVolumeGuard.SameVolume(expected, there) && Directory.Exists(candidate)) return candidate;
            }
        }
        catch
        {
            // No drive list: nothing to follow.
        }
        return null;
    }
}
