/*
 * Extends Button with two dependency properties, Image and Text, for a template to bind to. Image
 * defaults to null, and the visuals come from the default style registered for ImageButton.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MelsaRa.AutoBackup.WinApp.UI.Controls
{
    public class ImageButton : Button
    {
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image", typeof(ImageSource),
            typeof(ImageButton), new PropertyMetadata(null));

        public ImageSource Image
        {
            get { return (ImageSource)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ImageButton));
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Overriding DefaultStyleKey makes WPF look for a default style keyed by ImageButton
        /// instead of using Button's.
        /// </summary>
        static ImageButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageButton),
                new FrameworkPropertyMetadata(typeof(ImageButton)));
        }
    }
}
