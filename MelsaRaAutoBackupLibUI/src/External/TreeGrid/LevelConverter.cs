namespace MelsaRa.AutoBackup.LibUI.External.TreeGrid
{
    using System;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// Use to convert <see cref="int"/> to <see cref="double"/>, used in treegrid binding only.
    /// </summary>
    public class LevelConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Gets or sets user's level width. Not binding.
        /// </summary>
        /// <remarks>In treegrid, usually used to set tree's left padding to subaccounts mimicking tree structure.</remarks>
        public GridLength LevelWidth { get; set; }

        /// <summary>
        /// Convert <see cref="int"/> to <see cref="double"/>, used in treegrid. Binding only.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">No parameter.</param>
        /// <param name="culture">Culture.</param>
        /// <returns>An extra padding based on the item's level and LevelWidth.</returns>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Indent equals level times LevelWidth's numeric value, e.g. level 3 with width 20
            // gives 60. Star or Auto widths contribute only their raw number. Non-int values
            // throw.
            return (int)value * this.LevelWidth.Value;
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
            // One-way only; the level cannot be recovered from the padding.
            throw new NotImplementedException();
        }
    }
}
