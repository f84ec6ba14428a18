using System.Globalization;

namespace MelsaRa.Shared.Lib.UI.Converter
{
    /// <summary>
    /// Formatting of byte sizes and counts for display.
    /// </summary>
    public static class Converter
    {
        private static readonly string[] Units = { "bytes", "KB", "MB", "GB", "TB", "PB", "EB" };

        /// <summary>
        /// A human-readable size, e.g. "1.5 GB" (1024-based units) with at most
        /// <paramref name="defDecimalDigitsCount"/> digits after the separator; with
        /// <paramref name="addSpaceBeforeLabel"/> a space stands between number and unit ("1.5 GB"),
        /// otherwise none ("1.5GB"). Sizes below 1 KB are whole bytes.
        /// </summary>
        public static string ConvertBytes(this ulong bytes, int defDecimalDigitsCount = 2, bool addSpaceBeforeLabel = false)
        {
            int decimals = Math.Max(0, defDecimalDigitsCount);
            string space = addSpaceBeforeLabel ? " " : string.Empty;

            int unit = 0;
            double value = bytes;
            while (value >= 1024 && unit < Units.Length - 1)
            {
                value /= 1024;
                unit++;
            }

            if (unit == 0)
            {
                return bytes.ToString("N0", CultureInfo.CurrentCulture) + space + Units[0];
            }

            string format = decimals == 0 ? "#,0" : "#,0." + new string('#', decimals);
            return value.ToString(format, CultureInfo.CurrentCulture) + space + Units[unit];
        }

        /// <summary>
        /// As <see cref="ConvertBytes(ulong, int, bool)"/>; a negative size counts as zero.
        /// </summary>
        public static string ConvertBytes(this long bytes, int defDecimalDigitsCount = 2, bool addSpaceBeforeLabel = false)
            => ConvertBytes(bytes < 0 ? 0UL : (ulong)bytes, defDecimalDigitsCount, addSpaceBeforeLabel);

        /// <summary>A count with thousands separators, e.g. "12,345".</summary>
        public static string PrettyNumberConverter(this long number)
            => number.ToString("N0", CultureInfo.CurrentCulture);

        /// <summary>A count with thousands separators, e.g. "12,345".</summary>
        public static string PrettyNumberConverter(this int number)
            => number.ToString("N0", CultureInfo.CurrentCulture);
    }
}
