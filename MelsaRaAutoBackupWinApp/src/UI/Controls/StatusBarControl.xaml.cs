/*
 * Shows one of three status-bar panels, chosen by a nullable update flag, and opens product web
 * pages from its links. Setting IsUpdateAvailable refreshes the panels through UpdateStatus, which
 * the constructor also calls once the XAML elements exist.
 */
using MelsaRa.Shared.Lib.Base.Online;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;


namespace MelsaRa.AutoBackup.WinApp.UI.Controls
{
    public partial class StatusBarControl : UserControl
    {
        /// <summary>
        /// Registered without metadata, so the default is null and there is no change callback; the
        /// panel refresh is driven from the CLR setter below.
        /// </summary>
        public static readonly DependencyProperty IsUpdateAvailableProperty =
            DependencyProperty.Register(
                nameof(IsUpdateAvailable), typeof(bool?),
                typeof(StatusBarControl));

        public bool? IsUpdateAvailable
        {
            get
            {
                var isAvailable = (bool?)GetValue(IsUpdateAvailableProperty);
                return isAvailable;
            }

            set
            {
                // The value is stored before UpdateStatus runs, so the refresh reads the new
                // state; only assignments through this property reach the refresh.
                SetValue(IsUpdateAvailableProperty, value);
                UpdateStatus();
            }
        }

        public StatusBarControl()
        {
            InitializeComponent();
            // Runs after InitializeComponent because the panels it touches are created there; with
            // the null default the normal panel starts visible.
            UpdateStatus();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Marks the navigation as handled without opening any address.
            e.Handled = true;
        }

        private void Hyperlink_RequestNavigate_Homepage(object sender, RequestNavigateEventArgs e)
        {
            Browser.OpenURI(ProductURI.HomeURI);
            e.Handled = true;
        }
        private void StatusBar_UpdateAvailable_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Browser.OpenURI(ProductURI.UpdateURI);
        }

        private void UpdateStatus()
        {
            // Exactly one panel ends up visible: null shows the normal panel, false the no-update
            // panel and true the update panel.
            if (IsUpdateAvailable == null)
            {
                StatusBar_Normal.Visibility = Visibility.Visible;
                StatusBar_UpdateNotAvailable.Visibility = Visibility.Collapsed;
                StatusBar_UpdateAvailable.Visibility = Visibility.Collapsed;
            }
            else
            {
                StatusBar_Normal.Visibility = Visibility.Collapsed;
                StatusBar_UpdateNotAvailable.Visibility = IsUpdateAvailable == false ? Visibility.Visible : Visibility.Collapsed;
                StatusBar_UpdateAvailable.Visibility = IsUpdateAvailable == true ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
