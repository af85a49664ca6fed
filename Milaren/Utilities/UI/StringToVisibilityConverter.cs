using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Milaren.Utilities.UI
{
    /// <summary>
    /// A <see cref="IValueConverter"/> to convert a <see cref="string"/> to a <see cref="Visibility"/>.
    /// </summary>
    [ValueConversion(typeof(string), typeof(Visibility))]
    public class StringToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Converts a <see cref="string"/> value to a <see cref="Visibility"/>.
        /// </summary>
        /// <param name="value">The <see cref="string"/> to convert.</param>
        /// <param name="targetType">The target type to return.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>A <see cref="Visibility"/> value.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrEmpty(value as string) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Converting back is not supported by this converter.
        /// </summary>
        /// <param name="value">Not used.</param>
        /// <param name="targetType">Not used.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>Never returns.</returns>
        /// <exception cref="NotImplementedException">ConvertBack is not implemented for this converter.</exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
