using System.Windows;
using System.Windows.Controls;

namespace MelsaRa.Shared.Lib.UI.Controls
{
    /// <summary>
    /// An indeterminate progress indicator: shown while work runs, hidden through Visibility.
    /// </summary>
    public class WaitProgress : UserControl
    {
        public WaitProgress()
        {
            Content = new ProgressBar
            {
                IsIndeterminate = true,
                Width = 80,
                Height = 6,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left
            };
        }
    }
}
