/*
 * Decides from a bound value whether an element should be shown, and returns a boolean for
 * bindings such as IsVisible. Convert first works out whether the value meets the hide condition,
 * from its type and the Hide settings. The parameter can then force or invert that, and the result
 * is inverted when HideIfEmpty is on.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TelroZa.Converters
{
	public class ValueToVisibilityConverter : IValueConverter
	{
        private bool hideNullOnly = false; // else hides empty or null or 0 strings
        private bool hidePositive = false;
        private int zeroValue = 0;

        public bool HideIfEmpty { get => hideIfEmpty; set => hideIfEmpty = value; }
        /// <summary>
        /// HideIfFalse reads and writes the same field as HideIfEmpty, so setting either sets both.
        /// </summary>
        public bool HideIfFalse { get => hideIfEmpty; set => hideIfEmpty = value; }
		public bool HideNegative { get => hideNegative; set => hideNegative = value; }
		public bool HideNullOnly { get => hideNullOnly; set => hideNullOnly = value; }
		public bool HidePositive { get => hidePositive; set => hidePositive = value; }
		public bool HideZero { get => hideZero; set => hideZero = value; }
		public int ZeroValue { get => zeroValue; set => zeroValue = value; }

        private bool hideIfEmpty = true;
        private bool hideNegative = true;
        private bool hideZero = true;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // With HideNullOnly set, none of the type or parameter checks run and only null
            // decides.
            bool bExpression = (value == null);
            bool bHide = hideIfEmpty;
            if (!hideNullOnly)
            {
                if (value is string)
                {
                    bExpression = string.IsNullOrWhiteSpace((string)value);
                }
                else if ((value is int) || (value is Int16) || (value is UInt16))
                {
                    int nValue;
                    if (value is Int16)
                        nValue = (Int16)value;
                    else if (value is UInt16)
                        nValue = (UInt16)value;
                    else
                        nValue = (int)value;
                    // Integers are compared with ZeroValue, not with 0; for example with ZeroValue
                    // 2, a value of 1 counts as negative and follows HideNegative.
                    if(nValue > ZeroValue)
                    {
                        bExpression = hidePositive;
                    }
                    else if(nValue < ZeroValue)
                    {
                        bExpression = hideNegative;
                    }
                    else if (nValue == ZeroValue)
                    {
                        bExpression = hideZero;
                    }
                }
                else if (value is double)
                {
                    // Doubles meet the condition only when exactly equal to ZeroValue;
                    // HidePositive, HideNegative and HideZero do not apply to them, and a false
                    // boolean meets it too.
                    bExpression = ((double)value) == ZeroValue;
                }
                else if (value is bool)
                {
                    bExpression = !((bool)value);
                }
                else
                {
                    bExpression = (value == null);
                }

                string sParam = (parameter?.ToString() ?? "");

                // A parameter starting with @ is ignored. Otherwise a value whose text equals the
                // parameter always meets the condition, and a lone ! flips HideIfEmpty for this
                // call.
                if (!string.IsNullOrEmpty(sParam) && (sParam[0] != '@'))
                {
                    if (value?.ToString() == sParam)
                        bExpression = true;
                    else if (sParam == "!")
                        bHide = !bHide;
                }
            }
            // Example with the defaults: 0 with ZeroValue 0 meets the condition because HideZero
            // is true, so false is returned and the element hides; 5 does not, so true is
            // returned.
            if (bHide)
            {
                return !bExpression;
            }

            return bExpression;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
