using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace MelsaRa.Shared.Lib.UI.Controls
{
    /// <summary>
    /// A search box that raises <see cref="ApplyFilter"/> when the user pauses typing, presses
    /// Enter, or clears the box (Escape).
    /// </summary>
    public class FilterControl : UserControl
    {
        public static readonly RoutedEvent ApplyFilterEvent =
            EventManager.RegisterRoutedEvent(nameof(ApplyFilter), RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(FilterControl));

        private readonly TextBox _box;
        private readonly DispatcherTimer _delay;

        public FilterControl()
        {
            _box = new TextBox { VerticalContentAlignment = VerticalAlignment.Center, Padding = new Thickness(2) };

            var placeholder = new TextBlock
            {
                Text = Properties.Resources.FilterControl_Placeholder,
                Opacity = 0.5,
                Margin = new Thickness(6, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                IsHitTestVisible = false
            };

            var grid = new Grid();
            grid.Children.Add(_box);
            grid.Children.Add(placeholder);
            Content = grid;

            _delay = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(400) };
            _delay.Tick += (_, _) => Raise();

            _box.TextChanged += (_, _) =>
            {
                placeholder.Visibility = _box.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
                _delay.Stop();
                _delay.Start();
            };
            _box.KeyDown += (_, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    Raise();
                    e.Handled = true;
                }
                else if (e.Key == Key.Escape && _box.Text.Length > 0)
                {
                    _box.Text = "";
                    Raise();
                    e.Handled = true;
                }
            };
        }

        public event RoutedEventHandler ApplyFilter
        {
            add => AddHandler(ApplyFilterEvent, value);
            remove => RemoveHandler(ApplyFilterEvent, value);
        }

        /// <summary>The text typed into the box.</summary>
        public string FilterText
        {
            get => _box.Text;
            set => _box.Text = value ?? "";
        }

        private void Raise()
        {
            _delay.Stop();
            RaiseEvent(new RoutedEventArgs(ApplyFilterEvent, this));
        }
    }
}
