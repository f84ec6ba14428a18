namespace MelsaRa.AutoBackup.LibUI.External.TreeGrid
{
    using System;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// Use to convert <see cref="bool"/> to <see cref="Visibility"/>, used in treegrid. Binding only.
    /// </summary>
    public class VisibilityConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Convert <see cref="bool"/> to <see cref="Visibility"/>, used in treegrid. Binding only.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">No parameter.</param>
        /// <param name="culture">Culture.</param>
        /// <returns>Visibility.</returns>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // False maps to Hidden, not Collapsed, so hidden tree elements keep their layout
            // space. Throws on null or a non-bool value.
            return (bool)value ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Not implemented in binding.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">No parameter.</param>
        /// <param name="culture">Culture.</param>
        /// <returns>Throws <see cref="NotImplementedException"/>.</returns>
        /// <exception cref="NotImplementedException">Always is thrown.</exception>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The conversion is one-way only; a TwoWay binding through it would throw.
            throw new NotImplementedException();
        }
    }
}
