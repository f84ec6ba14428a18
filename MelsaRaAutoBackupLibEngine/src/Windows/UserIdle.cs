using System;
using System.Runtime.InteropServices;

namespace MelsaRa.AutoBackup.LibEngine.Windows
{
    /// <summary>
    /// How long the interactive user has left keyboard and mouse alone.
    /// </summary>
    public static class UserIdle
    {
        /// <summary>
        /// Whether the last keyboard or mouse input lies at least <paramref name="duration"/> back.
        /// Without an interactive session to ask (any system other than Windows) the user counts
        /// as idle.
        /// </summary>
        public static bool IsIdleFor(TimeSpan duration)
        {
            if (duration <= TimeSpan.Zero || !OperatingSystem.IsWindows())
                return true;
            var info = new LASTINPUTINFO { cbSize = (uint)Marshal.SizeOf<LASTINPUTINFO>() };
            if (!GetLastInputInfo(ref info))
                return false;
            // Both counters wrap after 49.7 days; the unsigned difference stays right across a wrap.
            uint idleMs = unchecked((uint)Environment.TickCount - info.dwTime);
            return idleMs >= duration.TotalMilliseconds;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }

        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);
    }
}
