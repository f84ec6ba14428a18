namespace MelsaRa.Shared.Lib.Base.Support
{
    public static class StringEx
    {
        /// <summary>
        /// Wildcard match over the whole text, ignoring case: '*' stands for any run of characters
        /// (also none), '?' for exactly one character.
        /// </summary>
        public static bool IsMatch(string text, string wildcardPattern)
        {
            if (text == null || wildcardPattern == null)
                return false;
            int t = 0, p = 0, starP = -1, starT = 0;
            while (t < text.Length)
            {
                if (p < wildcardPattern.Length && (wildcardPattern[p] == '?' || CharEquals(wildcardPattern[p], text[t])))
                {
                    t++;
                    p++;
                }
                else if (p < wildcardPattern.Length && wildcardPattern[p] == '*')
                {
                    starP = p++;
                    starT = t;
                }
                else if (starP >= 0)
                {
                    // Let the last '*' take one more character and retry from there.
                    p = starP + 1;
                    t = ++starT;
                }
                else
                {
                    return false;
                }
            }
            while (p < wildcardPattern.Length && wildcardPattern[p] == '*')
                p++;
            return p == wildcardPattern.Length;
        }

        private static bool CharEquals(char a, char b) =>
            char.ToUpperInvariant(a) == char.ToUpperInvariant(b);

        /// <summary>Cuts the text to at most maxLength characters; null stays null.</summary>
        public static string Truncate(this string s, int maxLength)
        {
            if (string.IsNullOrEmpty(s) || s.Length <= maxLength)
                return s;
            return s.Substring(0, maxLength);
        }
    }
}
