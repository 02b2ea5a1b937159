/*
 * Negates a bound bool for one-way bindings; a null or non-bool value makes the cast throw, and
 * converting back is not supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TelroZa.Converters
{
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
