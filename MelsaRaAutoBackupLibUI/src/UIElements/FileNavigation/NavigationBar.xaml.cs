namespace MelsaRa.AutoBackup.LibUI.UIElements.FileNavigation
{
    using MelsaRa.Shared.Lib.Base.FileEx;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for NavigationBar.xaml.
    /// </summary>
    public partial class NavigationBar : UserControl
    {
        /// <summary>
        /// Raised with the clicked Button or ComboBox as sender, so handlers read the chosen path
        /// from that control's Tag or selected item.
        /// </summary>
        public event System.EventHandler UpdatePathEvent;

        public NavigationBar()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Rebuilds the bar from scratch for one folder. Throws if the folder is missing or
        /// unreadable, because the subfolders are listed directly.
        /// </summary>
        public void UpdatePath(string currentFolder)
        {
            // delete all for now
            NavigationBarControl.Children.Clear();

            // main path
            string completePath = currentFolder;
            // The button shows only the last path segment but keeps the full path in Tag for the
            // click handler.
            NavigationBarItem main = new NavigationBarItem();
            main.Button.Content = FileOps.RemoveParent(completePath);
            main.Button.Tag = completePath;
            main.UpdatePathEvent += NavigationBar_UpdatePathEvent;

            // get sub folders
            string[] subPaths = System.IO.Directory.GetDirectories(completePath);
            foreach (string subFolder in subPaths)
            {
                ComboBoxItem comboBoxItem = new ComboBoxItem()
                {
                    Content = FileOps.RemoveParent(subFolder),
                    Tag = subFolder
                };
                main.ComboBox.Items.Add(comboBoxItem);
            }

            // if there are no sub folders, combobox is hidden
            if (main.ComboBox.Items.Count == 0)
            {
                // Hidden rather than Collapsed, so the empty drop-down still reserves its space
                // and the button keeps its width.
                main.ComboBox.Visibility = System.Windows.Visibility.Hidden;
            }

            // add main path with all sub paths to navigation bar
            NavigationBarControl.Children.Insert(0, main);
        }

        private void NavigationBar_UpdatePathEvent(object? sender, System.EventArgs e)
        {
            // Throws a NullReferenceException if no one has subscribed to this control's event.
            UpdatePathEvent(sender, e);
        }
    }
}
