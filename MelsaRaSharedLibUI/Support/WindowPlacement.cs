/*
 * GetPlacementList flattens the native WINDOWPLACEMENT into nine invariant-culture integers, and
 * SetPlacementList parses them back in the same order, so the two methods must change together.
 * Both skip non-Windows systems and a zero handle. Malformed input returns before any native call
 * instead of throwing. The struct fields below follow the native layout in order, since they are
 * marshalled sequentially.
 */
using System.Globalization;
using System.Runtime.InteropServices;

namespace MelsaRa.Shared.Lib.UI.Support
{
    /// <summary>
    /// Saves and restores a window's position, size and state as a string:
    /// "showCmd,minX,minY,maxX,maxY,left,top,right,bottom" (the native WINDOWPLACEMENT).
    /// </summary>
    public static class WindowPlacement
    {
        /// <summary>
        /// These are the two showCmd values the code checks; a stored minimized state is turned
        /// into a normal show unless minimizing is asked for.
        /// </summary>
        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WINDOWPLACEMENT
        {
            /// <summary>
            /// The struct's size must be written here before either native call; flags stays zero.
            /// </summary>
            public int length;
            public int flags;
            public int showCmd;
            public POINT minPosition;
            public POINT maxPosition;
            public RECT normalPosition;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        /// <summary>
        /// Applies a placement written by <see cref="GetPlacementList"/>. An empty or unreadable
        /// string leaves the window as it is. With <paramref name="minimize"/> the window is
        /// placed minimized; a stored minimized state otherwise opens normal.
        /// </summary>
        public static void SetPlacementList(IntPtr hwnd, string placementList, bool minimize)
        {
            if (!OperatingSystem.IsWindows() || hwnd == IntPtr.Zero || string.IsNullOrWhiteSpace(placementList))
            {
                return;
            }

            // Exactly nine parts are needed: "1,2,3" returns with the window untouched, and so
            // does a trailing comma, which makes ten.
            string[] parts = placementList.Split(',');
            if (parts.Length != 9)
            {
                return;
            }

            int[] v = new int[9];
            for (int i = 0; i < 9; i++)
            {
                // NumberStyles.Integer with the invariant culture accepts a sign and surrounding
                // spaces, so negative coordinates such as "-1" or " -8" are read back.
                if (!int.TryParse(parts[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out v[i]))
                {
                    return;
                }
            }

            var placement = new WINDOWPLACEMENT
            {
                length = Marshal.SizeOf<WINDOWPLACEMENT>(),
                flags = 0,
                showCmd = minimize ? SW_SHOWMINIMIZED : (v[0] == SW_SHOWMINIMIZED ? SW_SHOWNORMAL : v[0]),
                minPosition = new POINT { X = v[1], Y = v[2] },
                maxPosition = new POINT { X = v[3], Y = v[4] },
                normalPosition = new RECT { Left = v[5], Top = v[6], Right = v[7], Bottom = v[8] }
            };

            SetWindowPlacement(hwnd, ref placement);
        }

        /// <summary>The window's placement as a string, or null when it can't be read.</summary>
        public static string? GetPlacementList(IntPtr hwnd)
        {
            if (!OperatingSystem.IsWindows() || hwnd == IntPtr.Zero)
            {
                return null;
            }

            // The length field must be set before GetWindowPlacement reads the placement into the
            // struct.
            var placement = new WINDOWPLACEMENT { length = Marshal.SizeOf<WINDOWPLACEMENT>() };
            if (!GetWindowPlacement(hwnd, ref placement))
            {
                return null;
            }

            int[] v =
            {
                placement.showCmd,
                placement.minPosition.X, placement.minPosition.Y,
                placement.maxPosition.X, placement.maxPosition.Y,
                placement.normalPosition.Left, placement.normalPosition.Top,
                placement.normalPosition.Right, placement.normalPosition.Bottom
            };

            // The output uses commas and the invariant culture to match the parsing above, for
            // example "1,-1,-1,-1,-1,100,100,900,700".
            return string.Join(",", v.Select(i => i.ToString(CultureInfo.InvariantCulture)));
        }
    }
}
