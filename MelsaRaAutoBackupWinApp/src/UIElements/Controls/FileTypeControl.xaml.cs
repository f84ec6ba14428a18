namespace MelsaRa.AutoBackup.WinApp.UIElements.Controls
{
    /// <summary>
    /// Interaction logic for FileTypeControl.xaml
    /// </summary>
    public partial class FileTypeControl : System.Windows.Controls.UserControl
    {
        public FileTypeControl()
        {
            // Must run first: it builds the six named TextBlock fields from the XAML.
            InitializeComponent();
        }
    }
}
