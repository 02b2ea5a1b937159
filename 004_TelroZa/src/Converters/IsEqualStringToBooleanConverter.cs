/*
 * Yields true when the value's text equals the parameter's text, e.g. eWACInput.DB with parameter
 * "DB" gives true; a null value or parameter makes ToString throw.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TelroZa.Converters
{
    public class IsEqualStringToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.ToString() == parameter.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return this;
        }
    }
}
