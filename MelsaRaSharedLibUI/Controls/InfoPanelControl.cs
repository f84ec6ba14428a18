using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MelsaRa.Shared.Lib.UI.Controls
{
    public enum InfoPanelStatus
    {
        Info,
        Ok,
        Warn
    }

    /// <summary>
    /// A coloured banner with a status glyph and a wrapped text.
    /// </summary>
    public class InfoPanelControl : UserControl
    {
        public static readonly DependencyProperty StatusProperty =
            DependencyProperty.Register(nameof(Status), typeof(InfoPanelStatus), typeof(InfoPanelControl),
                new PropertyMetadata(InfoPanelStatus.Info, (d, _) => ((InfoPanelControl)d).UpdateStatus()));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(nameof(Text), typeof(string), typeof(InfoPanelControl),
                new PropertyMetadata("", (d, e) => ((InfoPanelControl)d)._text.Text = (string?)e.NewValue ?? ""));

        private readonly Border _border;
        private readonly TextBlock _glyph;
        private readonly TextBlock _text;

        public InfoPanelControl()
        {
            _glyph = new TextBlock
            {
                FontFamily = new FontFamily("Segoe MDL2 Assets"),
                FontSize = 16,
                Margin = new Thickness(0, 1, 10, 0),
                VerticalAlignment = VerticalAlignment.Top
            };
            _text = new TextBlock { TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center };

            var panel = new DockPanel();
            DockPanel.SetDock(_glyph, Dock.Left);
            panel.Children.Add(_glyph);
            panel.Children.Add(_text);

            _border = new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(10, 8, 10, 8),
                Child = panel
            };
            Content = _border;
            UpdateStatus();
        }

        public InfoPanelStatus Status
        {
            get => (InfoPanelStatus)GetValue(StatusProperty);
            set => SetValue(StatusProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        private void UpdateStatus()
        {
            (string glyph, Color color) = Status switch
            {
                InfoPanelStatus.Ok => ("\uE73E", Color.FromRgb(0x10, 0x7C, 0x10)),
                InfoPanelStatus.Warn => ("\uE7BA", Color.FromRgb(0xC1, 0x7A, 0x00)),
                _ => ("\uE946", Color.FromRgb(0x00, 0x5F, 0xB8))
            };

            _glyph.Text = glyph;
            _glyph.Foreground = new SolidColorBrush(color);
            _border.BorderBrush = new SolidColorBrush(color);
            _border.Background = new SolidColorBrush(Color.FromArgb(0x1A, color.R, color.G, color.B));
        }
    }
}
