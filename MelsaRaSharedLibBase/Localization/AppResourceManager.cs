/*
 * Keeps one process-wide ReplacementTexts that CustomResourceManager applies through
 * ApplyReplacements to every looked-up string. A set is filled with AddReplacement, closed with
 * Finish, and installed with SetReplacements. The volatile field lets other threads see a newly
 * installed set, and installing one replaces the previous set as a whole.
 */
namespace MelsaRa.Shared.Lib.Base.Localization
{
    /// <summary>Holds the application-wide text replacements the resource managers apply.</summary>
    public class AppResourceManager
    {
        private static volatile ReplacementTexts? _replacements;

        /// <summary>Sets the replacements every <see cref="CustomResourceManager"/> applies from now on.</summary>
        public static void SetReplacements(ReplacementTexts texts)
        {
            _replacements = texts;
        }

        internal static string? ApplyReplacements(string? text)
        {
            // The field is read once into a local, so a concurrent SetReplacements cannot swap the
            // set between the null check and Apply.
            var replacements = _replacements;
            // Until a set has been installed, and for null text, the text passes through
            // unchanged.
            if (text == null || replacements == null)
                return text;
            return replacements.Apply(text);
        }

        /// <summary>A set of token/value pairs; after Finish no pair can be added.</summary>
        public class ReplacementTexts
        {
            private readonly List<KeyValuePair<string, string>> _pairs = new();
            private bool _finished;

            public void AddReplacement(string token, string value)
            {
                if (_finished)
                    throw new InvalidOperationException("The replacement texts are finished.");
                if (string.IsNullOrEmpty(token))
                    throw new ArgumentException("A replacement needs a token.", nameof(token));
                _pairs.Add(new KeyValuePair<string, string>(token, value ?? string.Empty));
            }

            public void Finish()
            {
                _finished = true;
            }

            internal string Apply(string text)
            {
                // Pairs run in the order they were added, each on the output of the previous one,
                // so a value holding a later token is replaced again; e.g. ("#A#","x#B#") then
                // ("#B#","y") turns "#A#" into "xy".
                foreach (var pair in _pairs)
                {
                    if (text.Contains(pair.Key, StringComparison.Ordinal))
                        text = text.Replace(pair.Key, pair.Value, StringComparison.Ordinal);
                }
                return text;
            }
        }
    }
}
