/*
 * Extends Button with four dependency properties for a template to bind to: Icon, Text and Title
 * as strings, and IconPath as a DataTemplate. It registers its own default style key, so its
 * appearance comes from a style defined for PathButton.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelsaRa.AutoBackup.WinApp.UI.Controls
{
    public class PathButton : Button
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(string), typeof(PathButton), new PropertyMetadata(null));
        /// <summary>
        /// Despite its name, IconPath holds a DataTemplate, while Icon holds a plain string; both
        /// default to null.
        /// </summary>
        public static readonly DependencyProperty IconPathProperty = DependencyProperty.Register("IconPath", typeof(DataTemplate), typeof(PathButton), new PropertyMetadata(null));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(PathButton));
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(PathButton));


        public DataTemplate IconPath
        {
            get { return (DataTemplate)GetValue(IconPathProperty); }
            set { SetValue(IconPathProperty, value); }
        }
        public string Icon
        {
            get { return (string)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Without this override the control would use Button's default style, and a plain Button
        /// template would never show Icon, IconPath, Text or Title.
        /// </summary>
        static PathButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PathButton), new FrameworkPropertyMetadata(typeof(PathButton)));
        }
    }
}
