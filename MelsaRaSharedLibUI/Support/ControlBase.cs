using System.Windows;
using System.Windows.Controls;

namespace MelsaRa.Shared.Lib.UI.Support
{
    public static class ControlBase
    {
        /// <summary>
        /// Hides the tab headers of a TabControl used as a wizard; the pages are switched from
        /// code.
        /// </summary>
        public static void HideTabControlHeader(TabControl tabControl)
        {
            var style = new Style(typeof(TabItem));
            style.Setters.Add(new Setter(UIElement.VisibilityProperty, Visibility.Collapsed));
            tabControl.ItemContainerStyle = style;
        }
    }
}
