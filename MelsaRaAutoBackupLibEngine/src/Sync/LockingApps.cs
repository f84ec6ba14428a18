/*
 * Asks the Windows Restart Manager which applications have a given file open, and gathers their
 * names into a map keyed by path. Resolve walks the paths and skips empty and repeated ones. For
 * each path, AppsHolding opens a session, registers the path, lists its holders and then ends the
 * session, in that order. The structures and imports below lay out the native Restart Manager
 * declarations these calls need.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MelsaRa.AutoBackup.LibEngine.Sync
{
    /// <summary>
    /// Finds the applications that hold files open, through the Windows Restart Manager.
    /// </summary>
    public static class LockingApps
    {
        /// <summary>
        /// Maps each path that some application holds to the names of those applications, joined
        /// with ", ". Paths nobody holds, or that cannot be looked up, are left out; off Windows
        /// the map is empty.
        /// </summary>
        public static Dictionary<string, string> Resolve(IEnumerable<string> fullPaths)
        {
            // Keys ignore case as Windows paths do, so the same file given twice in different case
            // is looked up once.
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (fullPaths == null || !OperatingSystem.IsWindows())
                return result;
            foreach (string path in fullPaths)
            {
                if (string.IsNullOrEmpty(path) || result.ContainsKey(path))
                    continue;
                List<string> names = AppsHolding(path);
                if (names.Count > 0)
                    result[path] = string.Join(", ", names);
            }
            return result;
        }

        private static List<string> AppsHolding(string path)
        {
            var names = new List<string>();
            // Each path gets its own session with a new random key; a non-zero return code means
            // the session could not start, and no names are given.
            if (RmStartSession(out uint session, 0, Guid.NewGuid().ToString("N")) != 0)
                return names;
            try
            {
                if (RmRegisterResources(session, 1, new[] { path }, 0, null, 0, null) != 0)
                    return names;
                uint needed = 0, count = 0;
                // The first call passes no buffer and only learns how many holders there are; 0
                // here means nobody holds the file.
                int rc = RmGetList(session, out needed, ref count, null, out _);
                // ErrorMoreData is the answer when the buffer is too small, with the count needed
                // returned in the out parameter.
                if (rc == ErrorMoreData && needed > 0)
                {
                    var infos = new RM_PROCESS_INFO[needed];
                    // The capacity is passed in count, and the second call overwrites it with the
                    // number of entries actually filled.
                    count = needed;
                    rc = RmGetList(session, out needed, ref count, infos, out _);
                    // If the number of holders changed between the two calls, rc is non-zero and
                    // no names are added for this path.
                    if (rc == 0)
                        for (int i = 0; i < count; i++)
                            if (!string.IsNullOrEmpty(infos[i].strAppName) && !names.Contains(infos[i].strAppName))
                                names.Add(infos[i].strAppName);
                }
            }
            catch (Exception)
            {
                // A failed lookup only leaves the path without names.
            }
            finally
            {
                // Runs after the early returns inside try as well, so every session that started
                // is ended.
                RmEndSession(session);
            }
            return names;
        }

        private const int ErrorMoreData = 234;
        /// <summary>
        /// Character counts of the native name arrays; with the +1 below for the terminator, the
        /// inline strings match the native structure's size.
        /// </summary>
        private const int CchRmMaxAppName = 255;
        private const int CchRmMaxSvcName = 63;

        [StructLayout(LayoutKind.Sequential)]
        private struct RM_UNIQUE_PROCESS
        {
            public int dwProcessId;
            public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
        }

        /// <summary>
        /// Unicode makes the inline strings UTF-16, as the native structure holds them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct RM_PROCESS_INFO
        {
            public RM_UNIQUE_PROCESS Process;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CchRmMaxAppName + 1)]
            public string strAppName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CchRmMaxSvcName + 1)]
            public string strServiceShortName;
            public int ApplicationType;
            public uint AppStatus;
            public uint TSSessionId;
            /// <summary>
            /// The native BOOL is four bytes, not the one byte of a managed bool.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool bRestartable;
        }

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmStartSession(out uint pSessionHandle, int dwSessionFlags, string strSessionKey);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmEndSession(uint pSessionHandle);

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmRegisterResources(uint pSessionHandle, uint nFiles, string[] rgsFilenames,
            uint nApplications, RM_UNIQUE_PROCESS[]? rgApplications, uint nServices, string[]? rgsServiceNames);

        /// <summary>
        /// [In, Out] copies the filled array back after the native call.
        /// </summary>
        [DllImport("rstrtmgr.dll")]
        private static extern int RmGetList(uint dwSessionHandle, out uint pnProcInfoNeeded, ref uint pnProcInfo,
            [In, Out] RM_PROCESS_INFO[]? rgAffectedApps, out uint lpdwRebootReasons);
    }
}
