/*
 * A WPF user control for a single metric tile, configured entirely through six dependency
 * properties: an icon template, label, value, secondary text, a style hint for that secondary
 * text, and a flag for a left separator. Each CLR property is only a typed wrapper over GetValue
 * and SetValue, so bindings, styles and code all share one value store. The string properties
 * default to empty, the hint to Default and the separator to off.
 */
using MelsaRa.AutoBackup.WinApp.UI;
using System.Windows;
using System.Windows.Controls;

namespace MelsaRa.AutoBackup.WinApp.UI.Controls
{
    public partial class MetricBlockControl : UserControl
    {
        /// <summary>
        /// Registered without metadata, so Icon is null until a template is supplied.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(nameof(Icon), typeof(DataTemplate), typeof(MetricBlockControl));

        /// <summary>
        /// An empty-string default means Label reads as empty rather than null unless null is set
        /// explicitly.
        /// </summary>
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(nameof(Label), typeof(string), typeof(MetricBlockControl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(string), typeof(MetricBlockControl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty SecondaryProperty = DependencyProperty.Register(nameof(Secondary), typeof(string), typeof(MetricBlockControl), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Unless set, the hint stays MetricSecondaryStyle.Default.
        /// </summary>
        public static readonly DependencyProperty SecondaryStyleHintProperty =
            DependencyProperty.Register(nameof(SecondaryStyleHint), typeof(MetricSecondaryStyle), typeof(MetricBlockControl), new PropertyMetadata(MetricSecondaryStyle.Default));

        /// <summary>
        /// The separator is hidden by default and appears only when a caller sets this to true.
        /// </summary>
        public static readonly DependencyProperty ShowLeftSeparatorProperty = DependencyProperty.Register(nameof(ShowLeftSeparator), typeof(bool), typeof(MetricBlockControl), new PropertyMetadata(false));

        public DataTemplate Icon
        {
            // Keep these accessors free of logic, because WPF bindings and XAML assign through
            // SetValue directly and never call them.
            get => (DataTemplate)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public string Value
        {
            get => (string)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public string Secondary
        {
            get => (string)GetValue(SecondaryProperty);
            set => SetValue(SecondaryProperty, value);
        }

        public MetricSecondaryStyle SecondaryStyleHint
        {
            get => (MetricSecondaryStyle)GetValue(SecondaryStyleHintProperty);
            set => SetValue(SecondaryStyleHintProperty, value);
        }

        public bool ShowLeftSeparator
        {
            get => (bool)GetValue(ShowLeftSeparatorProperty);
            set => SetValue(ShowLeftSeparatorProperty, value);
        }

        public MetricBlockControl()
        {
            // Loads the control's markup.
            InitializeComponent();
        }
    }
}
