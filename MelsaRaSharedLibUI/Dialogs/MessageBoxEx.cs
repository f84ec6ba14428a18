using System.Linq;
using System.Windows;

namespace MelsaRa.Shared.Lib.UI.Dialogs
{
    /// <summary>
    /// The application's message box.
    /// </summary>
    public static class MessageBoxEx
    {
        /// <summary>
        /// Shows a message box. With <paramref name="isModal"/> it is owned by the active window
        /// of the application (if any), so it blocks that window and stays in front of it;
        /// without, it has no owner. Works before any window exists.
        /// </summary>
        public static MessageBoxResult Show(string text, string caption,
            MessageBoxButton button = MessageBoxButton.OK,
            MessageBoxImage icon = MessageBoxImage.None,
            bool isModal = true)
        {
            Application? app = Application.Current;
            if (app != null && !app.Dispatcher.CheckAccess())
            {
                return app.Dispatcher.Invoke(() => Show(text, caption, button, icon, isModal));
            }

            Window? owner = isModal ? ActiveWindow(app) : null;

            return owner != null
                ? MessageBox.Show(owner, text, caption, button, icon)
                : MessageBox.Show(text, caption, button, icon);
        }

        private static Window? ActiveWindow(Application? app)
        {
            if (app == null)
            {
                return null;
            }

            Window? active = app.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
            if (active != null)
            {
                return active;
            }

            Window? main = app.MainWindow;
            return main != null && main.IsVisible ? main : null;
        }
    }
}
