/*
 * Maps a bound value to a text colour: a boxed true gives red, while false, null or any non-bool
 * value gives black; converting back is not supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TelroZa.Converters
{
    public class ECallColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool && (bool)value == true)
                return Color.Red;
            else
                return Color.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
