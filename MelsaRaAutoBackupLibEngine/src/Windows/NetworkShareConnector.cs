using System;
using System.IO;
using System.Runtime.InteropServices;
using MelsaRa.Shared.Lib.Base.Storage;

using Logging = MelsaRa.Shared.Lib.Base.Logging;

namespace MelsaRa.AutoBackup.LibEngine.Windows;

/// <summary>Connects UNC shares with the credentials stored for the share root.</summary>
public static class NetworkShareConnector
{
    /// <summary>True for a UNC path ("\\server\share\..."), not for device paths ("\\?\", "\\.\").</summary>
    public static bool IsNetworkShare(string? path)
        => !string.IsNullOrEmpty(path) && path.StartsWith(@"\\", StringComparison.Ordinal)
           && !path.StartsWith(@"\\?\", StringComparison.Ordinal) && !path.StartsWith(@"\\.\", StringComparison.Ordinal);

    /// <summary>"\\server\share" of a UNC path; empty for anything else.</summary>
    public static string ShareRootOf(string? path)
    {
        if (!IsNetworkShare(path)) return string.Empty;
        string[] parts = path!.Substring(2).Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
        return parts.Length < 2 ? string.Empty : @"\\" + parts[0] + @"\" + parts[1];
    }

    /// <summary>
    /// Makes a share reachable before it is used: when it cannot be reached as it is and credentials
    /// are stored for its root, a session is opened with them. Anything else is left alone.
    /// </summary>
    public static void EnsureConnected(string? path)
    {
        string root = ShareRootOf(path);
        if (root.Length == 0 || !OperatingSystem.IsWindows()) return;
        try
        {
            if (Directory.Exists(root)) return;
            if (!WindowsCredentialStore.TryRead(root, out string user, out string secret) || string.IsNullOrEmpty(user)) return;
            if (!Connect(root, user, secret))
                Logging.Internals.Log?.Warning("Connecting the share '{0}' with the stored credentials failed", root);
        }
        catch (Exception ex)
        {
            Logging.Internals.Log?.Warning("Connecting the share '{0}' failed: {1}", root, ex.Message);
        }
    }

    /// <summary>Opens a session to the share with the given account. True when the share is connected.</summary>
    public static bool Connect(string uncShareRoot, string username, string password)
    {
        if (!OperatingSystem.IsWindows() || ShareRootOf(uncShareRoot).Length == 0) return false;
        var resource = new NETRESOURCE { dwType = RESOURCETYPE_DISK, lpRemoteName = ShareRootOf(uncShareRoot) };
        int result = WNetAddConnection2(ref resource, password, username, 0);
        // 1219: a session with other credentials already exists, so the share is reachable.
        if (result != 0 && result != 1219)
            Logging.Internals.Log?.Debug("WNetAddConnection2 for '{0}' returned {1}", uncShareRoot, result);
        return result == 0 || result == 1219;
    }

    private const int RESOURCETYPE_DISK = 1;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct NETRESOURCE
    {
        public int dwScope;
        public int dwType;
        public int dwDisplayType;
        public int dwUsage;
        public string? lpLocalName;
        public string? lpRemoteName;
        public string? lpComment;
        public string? lpProvider;
    }

    [DllImport("mpr.dll", CharSet = CharSet.Unicode, EntryPoint = "WNetAddConnection2W")]
    private static extern int WNetAddConnection2(ref NETRESOURCE netResource, string? password, string? username, int flags);
}
