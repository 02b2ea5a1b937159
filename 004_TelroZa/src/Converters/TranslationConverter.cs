/*
 * Translates bound text through LanguageManager, using the binding value when it is a string and
 * otherwise the converter parameter.
 */
using System;
using System.Globalization;
using TelroZa.Core.Helpers;
using Xamarin.Forms;

namespace TelroZa.Converters
{
    public class TranslationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var sRet = string.Empty;
            try
            {
                // A non-string parameter fails the cast and, like any translation error, yields an
                // empty string.
                if (value is string)
                    sRet = LanguageManager.Translate((string)value, "");
                else if (parameter != null)
                    sRet = LanguageManager.Translate((string)parameter, "");
            }
            catch { }
            return sRet;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Empty;
        }
    }
}
