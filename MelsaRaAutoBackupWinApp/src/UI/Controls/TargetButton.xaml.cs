/*
 * Extends Button with IconPath, Title and TargetPath dependency properties for a template to bind
 * to. It sets no default style key of its own, so these values appear only when a style or
 * template applied to the button uses them.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelsaRa.AutoBackup.WinApp.UI.Controls
{
    public class TargetButton : Button
    {
        public static readonly DependencyProperty IconPathProperty = DependencyProperty.Register("IconPath", typeof(DataTemplate), typeof(TargetButton), new PropertyMetadata(null));
        /// <summary>
        /// The field names differ from the registered names: TextProperty registers "Title" and
        /// PathProperty registers "TargetPath". XAML and bindings must use the registered names,
        /// which match the wrappers below.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Title", typeof(string), typeof(TargetButton));
        public static readonly DependencyProperty PathProperty = DependencyProperty.Register("TargetPath", typeof(string), typeof(TargetButton));


        public DataTemplate IconPath
        {
            get { return (DataTemplate)GetValue(IconPathProperty); }
            set { SetValue(IconPathProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string TargetPath
        {
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }
    }
}
