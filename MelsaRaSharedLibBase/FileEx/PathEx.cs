namespace MelsaRa.Shared.Lib.Base.FileEx
{
    public static class PathEx
    {
        /// <summary>
        /// Shortens a path for display to at most maxLength characters by putting "..." in the
        /// middle; the start (root) and the last segment are kept as far as possible.
        /// </summary>
        public static string PathShortener(string path, int maxLength)
        {
            const string ellipsis = "...";
            if (string.IsNullOrEmpty(path) || path.Length <= maxLength || maxLength <= ellipsis.Length)
                return path;
            int keep = maxLength - ellipsis.Length;
            int tail = Math.Min(path.Length - path.LastIndexOfAny(new[] { '\\', '/' }), keep);
            int head = keep - tail;
            if (head < 3 && keep > 6)
            {
                // Too long a last segment: split the room evenly.
                head = keep / 2;
                tail = keep - head;
            }
            return path.Substring(0, head) + ellipsis + path.Substring(path.Length - tail);
        }
    }
}
