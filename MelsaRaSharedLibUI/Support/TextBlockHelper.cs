/*
 * Setting the attached property rebuilds the TextBlock's inlines from the string. A compiled regex
 * finds the tags, and the text between them goes through AddText, which splits it at line breaks
 * and styles each Run from three nesting counters. Each tag either adds a LineBreak or moves one
 * counter. The counters start at zero on every change, so styling never carries over from an
 * earlier value.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace MelsaRa.Shared.Lib.UI.Support
{
    /// <summary>
    /// Attached property that fills a TextBlock from simple markup: &lt;b&gt;, &lt;i&gt;,
    /// &lt;u&gt; (nestable) and &lt;br/&gt;; line breaks in the text are kept. Anything else is
    /// shown as text.
    /// </summary>
    public static class TextBlockHelper
    {
        public static readonly DependencyProperty FormattedTextProperty =
            DependencyProperty.RegisterAttached("FormattedText", typeof(string), typeof(TextBlockHelper),
                new PropertyMetadata(null, OnFormattedTextChanged));

        public static string? GetFormattedText(TextBlock textBlock)
            => (string?)textBlock.GetValue(FormattedTextProperty);

        public static void SetFormattedText(TextBlock textBlock, string? value)
            => textBlock.SetValue(FormattedTextProperty, value);

        /// <summary>
        /// Group 1 captures the slash of a closing tag and group 2 the name. Spaces and an optional
        /// slash are allowed after "br", so "&lt;br&gt;", "&lt;br/&gt;" and "&lt;BR /&gt;" all
        /// match, while a tag with attributes such as "&lt;b class=x&gt;" does not match and stays
        /// as text.
        /// </summary>
        private static readonly Regex Tag = new Regex(@"<(/?)(b|i|u|br\s*/?)>", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private static void OnFormattedTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not TextBlock textBlock)
            {
                return;
            }

            // Clearing first makes a new value replace the old inlines rather than append to them;
            // a null value leaves the block empty.
            textBlock.Inlines.Clear();
            string text = e.NewValue as string ?? "";

            int bold = 0, italic = 0, underline = 0;
            int pos = 0;

            void AddText(string part)
            {
                if (part.Length == 0)
                {
                    return;
                }

                // "\r\n" is turned into "\n" before the split, so a Windows line end gives one
                // break and no stray "\r" in a Run.
                string[] lines = part.Replace("\r\n", "\n").Split('\n');
                for (int i = 0; i < lines.Length; i++)
                {
                    if (i > 0)
                    {
                        textBlock.Inlines.Add(new LineBreak());
                    }

                    // An empty line adds only its break: "a\n\nb" gives Run "a", two LineBreaks,
                    // then Run "b".
                    if (lines[i].Length == 0)
                    {
                        continue;
                    }

                    var run = new Run(lines[i]);
                    if (bold > 0) run.FontWeight = FontWeights.Bold;
                    if (italic > 0) run.FontStyle = FontStyles.Italic;
                    if (underline > 0) run.TextDecorations = TextDecorations.Underline;
                    textBlock.Inlines.Add(run);
                }
            }

            // The counters are read when each Run is made, so "<b>x<i>y</b>z" gives x bold, y bold
            // italic and z italic only.
            foreach (Match match in Tag.Matches(text))
            {
                AddText(text.Substring(pos, match.Index - pos));
                pos = match.Index + match.Length;

                bool closing = match.Groups[1].Value == "/";
                string name = match.Groups[2].Value.ToLowerInvariant();
                int delta = closing ? -1 : 1;

                switch (name[0])
                {
                    // This guarded case has to come before the plain 'b' case, since both names
                    // start with 'b'. A br tag, even "</br>", changes no counter.
                    case 'b' when name.StartsWith("br", StringComparison.Ordinal):
                        textBlock.Inlines.Add(new LineBreak());
                        break;
                    case 'b':
                        // Math.Max keeps a stray closing tag from pushing the count below zero, so
                        // "</b><b>x" still shows x bold.
                        bold = Math.Max(0, bold + delta);
                        break;
                    case 'i':
                        italic = Math.Max(0, italic + delta);
                        break;
                    case 'u':
                        underline = Math.Max(0, underline + delta);
                        break;
                }
            }

            // This adds the text after the last tag, or the whole string when it has no tags.
            AddText(text.Substring(pos));
        }
    }
}
