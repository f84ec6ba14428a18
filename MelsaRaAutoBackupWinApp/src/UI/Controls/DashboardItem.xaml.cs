/*
 * A reusable dashboard tile that exposes title, text lines, button caption and icon as dependency
 * properties and turns its button click into a bubbling AddClick routed event. The constructor
 * sets DataContext to the control itself, so its XAML binds to these properties by plain path.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelsaRa.AutoBackup.WinApp.UI.Controls
{
    /// <summary>
    /// Interaction logic for DashboardItem.xaml
    /// </summary>
    public partial class DashboardItem : UserControl
    {
        /// <summary>
        /// These are registered without metadata, so each defaults to null and has no change
        /// callback; values reach the screen only through bindings in the XAML.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(string), typeof(DashboardItem));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(DashboardItem));
        public static readonly DependencyProperty Text1Property = DependencyProperty.Register(nameof(Text1), typeof(string), typeof(DashboardItem));
        public static readonly DependencyProperty Text2Property = DependencyProperty.Register(nameof(Text2), typeof(string), typeof(DashboardItem));
        public static readonly DependencyProperty ButtonTextProperty = DependencyProperty.Register(nameof(ButtonText), typeof(string), typeof(DashboardItem));
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(nameof(Icon), typeof(string), typeof(DashboardItem));
        /// <summary>
        /// Unlike the string Icon, this holds a DataTemplate that can be used to draw the icon.
        /// </summary>
        public static readonly DependencyProperty IconPathProperty = DependencyProperty.Register(nameof(IconPath), typeof(DataTemplate), typeof(DashboardItem));
        public static readonly RoutedEvent AddClickEvent = EventManager.RegisterRoutedEvent("AddClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DashboardItem));

        /// <summary>
        /// Bindings and XAML setters call SetValue directly and bypass this wrapper, so logic added
        /// here would not run for them.
        /// </summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public string Text1
        {
            get { return (string)GetValue(Text1Property); }
            set { SetValue(Text1Property, value); }
        }
        public string Text2
        {
            get { return (string)GetValue(Text2Property); }
            set { SetValue(Text2Property, value); }
        }

        public string ButtonText
        {
            get { return (string)GetValue(ButtonTextProperty); }
            set { SetValue(ButtonTextProperty, value); }
        }

        public string Icon
        {
            get { return (string)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public DataTemplate IconPath
        {
            get { return (DataTemplate)GetValue(IconPathProperty); }
            set { SetValue(IconPathProperty, value); }
        }

        public event RoutedEventHandler AddClick
        {
            add { AddHandler(AddClickEvent, value); }
            remove { RemoveHandler(AddClickEvent, value); }
        }

        private void RaiseAddClickEvent()
        {
            RaiseEvent(new RoutedEventArgs(AddClickEvent));
        }

        /// <summary>
        /// Protected, so a derived class can raise AddClick through the same path as the button.
        /// </summary>
        protected void OnAddClick()
        {
            RaiseAddClickEvent();
        }

        public DashboardItem()
        {
            InitializeComponent();
            // This replaces any inherited DataContext, so a binding set on this element by its
            // parent resolves against the control, not against the parent's data.
            DataContext = this;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The button's Click is not marked handled, so it keeps bubbling alongside AddClick.
            RaiseAddClickEvent();
        }
    }
}
