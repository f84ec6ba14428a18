using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Res = MelsaRa.Shared.Lib.UI.Properties.Resources;

namespace MelsaRa.Shared.Lib.UI.Dialogs
{
    /// <summary>
    /// Shows the licence agreement held as an embedded resource of the calling assembly and asks
    /// the user to accept or decline it. <see cref="Window.ShowDialog"/> returns true on accept.
    /// </summary>
    public class EULADialog : Window
    {
        public class EULAOptions
        {
            /// <summary>The application name shown in the title.</summary>
            public string AppName { get; set; } = "";

            /// <summary>The manifest resource name of the agreement text (.rtf or plain text).</summary>
            public string EULAFile { get; set; } = "";

            /// <summary>The assembly holding the resource.</summary>
            public Assembly? CallingAssembly { get; set; }
        }

        public EULADialog(EULAOptions options)
        {
            Title = string.Format(Res.EULADialog_Title, options.AppName);
            Width = 640;
            Height = 520;
            MinWidth = 400;
            MinHeight = 300;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ShowInTaskbar = true;

            var text = new RichTextBox
            {
                IsReadOnly = true,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Margin = new Thickness(12, 12, 12, 0)
            };
            LoadText(text, options);

            var accept = new Button { Content = Res.EULADialog_Accept, MinWidth = 90, Margin = new Thickness(0, 0, 8, 0), IsDefault = true };
            var decline = new Button { Content = Res.EULADialog_Decline, MinWidth = 90, IsCancel = true };
            accept.Click += (_, _) => DialogResult = true;
            decline.Click += (_, _) => DialogResult = false;

            var buttons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(12)
            };
            buttons.Children.Add(accept);
            buttons.Children.Add(decline);

            var prompt = new TextBlock
            {
                Text = Res.EULADialog_Prompt,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(12, 12, 12, 0)
            };

            var root = new DockPanel();
            DockPanel.SetDock(prompt, Dock.Top);
            DockPanel.SetDock(buttons, Dock.Bottom);
            root.Children.Add(prompt);
            root.Children.Add(buttons);
            root.Children.Add(text);
            Content = root;
        }

        /// <summary>
        /// Loads the agreement into the box; RTF when the resource name ends in .rtf, plain text
        /// otherwise. A missing resource shows a notice instead.
        /// </summary>
        private static void LoadText(RichTextBox box, EULAOptions options)
        {
            Stream? stream = string.IsNullOrEmpty(options.EULAFile)
                ? null
                : options.CallingAssembly?.GetManifestResourceStream(options.EULAFile);

            var document = new FlowDocument();
            box.Document = document;

            if (stream == null)
            {
                document.Blocks.Add(new Paragraph(new Run(string.Format(Res.EULADialog_TextMissing, options.EULAFile))));
                return;
            }

            using (stream)
            {
                if (options.EULAFile.EndsWith(".rtf", StringComparison.OrdinalIgnoreCase))
                {
                    new TextRange(document.ContentStart, document.ContentEnd).Load(stream, DataFormats.Rtf);
                }
                else
                {
                    using var reader = new StreamReader(stream);
                    document.Blocks.Add(new Paragraph(new Run(reader.ReadToEnd())));
                }
            }
        }
    }
}
