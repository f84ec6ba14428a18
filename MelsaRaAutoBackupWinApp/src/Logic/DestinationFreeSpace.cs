using System;
using System.Collections.Generic;
using System.IO;
using MelsaRa.AutoBackup.LibEngine.Windows;
using MelsaRa.Shared.Lib.Support;

namespace MelsaRa.AutoBackup.WinApp.Logic {
    /// <summary>
    /// Where a source file would land: free space and size of the volume behind one destination path.
    ///
    /// A local path is asked through DriveInfo on its volume root (`C:\` - Path.GetPathRoot).
    ///
    /// A share path derives free space from the share root instead (FileSystemProperties.GetProperties),
    /// cached for a few seconds per share. SMB's free-space report is not always more specific than the
    /// volume has left (quota-less shares legitimately report the volume's own free space), so the answer
    /// is only a thin prediction there.
    /// </summary>
    public static class DestinationFreeSpace
    {
        /// <returns>
        /// <c>false</c> when the volume behind <paramref name="pathOrUri"/> cannot be asked about at all -
        /// a drive that is not ready, or a share that could not be reached.
        /// </returns>
        public static bool TryGet(
            string pathOrUri,
            out long freeSpace,
            out long totalSpace)
        {
            // Both outputs are zero on every path that returns false.
            freeSpace = 0;
            totalSpace = 0;

            if (string.IsNullOrWhiteSpace(pathOrUri))
            {
                return false;
            }

            // Shares are routed away before DriveInfo, which does not take a share root.
            if (NetworkShareConnector.IsNetworkShare(pathOrUri))
            {
                return TryGetForShare(pathOrUri, out freeSpace, out totalSpace);
            }

            try
            {
                var root = Path.GetPathRoot(pathOrUri);
                if (string.IsNullOrEmpty(root))
                {
                    return false;
                }

                var drive = new DriveInfo(root);
                if (!drive.IsReady)
                {
                    return false;
                }

                // AvailableFreeSpace is what the current user may use, which can be less than the
                // volume's total free space.
                freeSpace = drive.AvailableFreeSpace;
                totalSpace = drive.TotalSize;
                return true;
            }
            catch
            {
                // Invalid roots and drive errors throw inside DriveInfo and end up here as false.
                return false;
            }
        }

        private static bool TryGetForShare(
            string pathOrUri,
            out long freeSpace,
            out long totalSpace)
        {
            freeSpace = 0;
            totalSpace = 0;

            var root = NetworkShareConnector.ShareRootOf(pathOrUri);
            if (root.Length == 0)
            {
                return false;
            }

            // The lock covers only the dictionary. The network query runs outside it, so a slow
            // share does not block lookups for other shares. Two callers may query the same share
            // at once, and the later write wins.
            lock (ShareCache)
            {
                if (ShareCache.TryGetValue(root, out var cached)
                    && DateTime.UtcNow - cached.CheckedUtc < ShareCacheLifetime)
                {
                    freeSpace = cached.FreeSpace;
                    totalSpace = cached.TotalSpace;
                    // A failed query is cached too, with total 0. An unreachable share is then not
                    // asked again for three seconds.
                    return cached.TotalSpace > 0;
                }
            }

            // GetProperties needs the path to be reachable; the share root is connected first
            NetworkShareConnector.EnsureConnected(root);

            var properties = FileSystemProperties.GetProperties(root, 2000);
            var total = properties?.TotalBytes ?? 0;
            // Available bytes are preferred, and free bytes are used only when those are missing.
            var free = properties?.AvailableBytes ?? properties?.FreeBytes ?? 0;

            lock (ShareCache)
            {
                ShareCache[root] = (DateTime.UtcNow, free, total);
            }

            freeSpace = free;
            totalSpace = total;
            return total > 0;
        }

        private static readonly TimeSpan ShareCacheLifetime = TimeSpan.FromSeconds(3);
        private static readonly Dictionary<string, (DateTime CheckedUtc, long FreeSpace, long TotalSpace)> ShareCache
            = new Dictionary<string, (DateTime, long, long)>(StringComparer.OrdinalIgnoreCase);
    }
}
