/*
 * Forwards both a button click and a combo box selection change to one UpdatePathEvent, passing
 * the originating control as sender, so a listener can tell the two apart by sender.
 */
namespace MelsaRa.AutoBackup.LibUI.UIElements.FileNavigation
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for NavigationBarItem.xaml.
    /// </summary>
    public partial class NavigationBarItem : UserControl
    {
        public event System.EventHandler UpdatePathEvent;

        public NavigationBarItem()
        {
            this.InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            UpdatePathEvent(sender, e);
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdatePathEvent(sender, e);
        }
    }
}
