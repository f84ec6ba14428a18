/*
 * A WPF user control that shows a notification string next to an icon template. Both values are
 * dependency properties registered without metadata, so they start as null.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelsaRa.AutoBackup.WinApp.UI.Controls
{
    public partial class NotificationControl : UserControl
    {
        public static readonly DependencyProperty NotificationProperty = DependencyProperty.Register(nameof(Notification), typeof(string), typeof(NotificationControl));

        public static readonly DependencyProperty IconPathProperty = DependencyProperty.Register(nameof(IconPath), typeof(DataTemplate), typeof(NotificationControl));

        public string Notification
        {
            get => (string)GetValue(NotificationProperty);
            set => SetValue(NotificationProperty, value);
        }

        public DataTemplate IconPath
        {
            get => (DataTemplate)GetValue(IconPathProperty);
            set => SetValue(IconPathProperty, value);
        }

        public NotificationControl()
        {
            InitializeComponent();
            // Runs after the markup loads, so bindings inside the control that name no source
            // resolve against this control's own Notification and IconPath.
            DataContext = this;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
