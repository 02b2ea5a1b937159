/*
 * Maps BMColor values and booleans to Xamarin.Forms colours, for bindings and, through the typed
 * Convert overload, for direct calls from code. BMColor values go through a fixed palette that
 * ignores the colour properties. Booleans use the settable TrueColor and FalseColor, and NoColor
 * can replace one of the two states.
 */
using System;
using System.Globalization;
using TelroZa.Core.Graphics;
using Xamarin.Forms;

namespace TelroZa.Converters
{
    public class BMColorConverter : IValueConverter
    {
        /// <summary>
        /// When FalseColorOnly is set a true value shows NoColor, and when TrueColorOnly is set a
        /// false value does; with both set, every boolean gives NoColor.
        /// </summary>
        public bool FalseColorOnly { get; set; }
        public bool TrueColorOnly { get; set; }
        /// <summary>
        /// These defaults equal the palette's Green and Red, so booleans and BMColor.Green or Red
        /// look alike unless the properties are changed.
        /// </summary>
        public Color TrueColor { get; set; } = Color.FromRgba(0, 128, 0, 255);
        public Color FalseColor { get; set; } = Color.FromRgba(255, 0, 0, 255);
        public Color NoColor { get; set; } = Color.Gray;

        public Color Convert(BMColor value)
        {
            return CreateXFColor(value);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo language)
        {
            if (value == null)
            {
                // Null becomes transparent rather than a palette colour, so nothing is drawn for
                // an unset value.
                return Color.Transparent;
            }
            if (value is BMColor)
            {
                var colorValue = (BMColor)value;
                return CreateXFColor(colorValue);
            }
            if(value is Boolean)
            {
                bool valueBool = (bool)value;
                // For example, with FalseColorOnly true, true gives NoColor (gray by default) and
                // false gives FalseColor (red by default).
                if ((valueBool && FalseColorOnly) || (!valueBool && TrueColorOnly))
                    return NoColor;
                return valueBool ? TrueColor : FalseColor;
            }
            // Any other type, such as a string, throws with the type name in the message instead
            // of returning a default colour.
            var type = value.GetType();
            throw new InvalidOperationException("Unsupported type [" + type.Name + "]");
        }

        /// <summary>
        /// Each case returns the colour its BMColor name says; Black is a soft black (35,35,35),
        /// Green a darker green and Lime the bright green.
        /// </summary>
        private Color CreateXFColor(BMColor color)
        {
            switch (color)
            {
                case BMColor.Green:
                    return Color.FromRgba(0, 128, 0, 255);  //DarkerGreen
                case BMColor.Red:
                    return Color.FromRgba(255, 0, 0, 255); //Red
                case BMColor.Yellow:
                    return Color.FromRgba(255, 255, 0, 255); //Yellow
                case BMColor.Orange:
                    return Color.FromRgba(255, 165, 0, 255); //Orange
                case BMColor.Blue:
                    return Color.FromRgba(0, 0, 255, 255); //Blue
                case BMColor.Lime:
                    return Color.FromRgba(0, 255, 0, 255);  //Green
                case BMColor.Black:
                    return Color.FromRgba(35, 35, 35, 255);
                case BMColor.Cyan:
                    return Color.FromRgba(0, 255, 255, 255); //Cyan
                case BMColor.Magenta:
                    return Color.FromRgba(255, 0, 255, 255); //Magenta
                case BMColor.Purple:
                    return Color.FromRgba(128, 0, 128, 255); //Purple
                // Values with no case here get the same soft black as Black.
                default:
                    return Color.FromRgba(35, 35, 35, 255);
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo language)
        {
            throw new NotImplementedException();
        }
    }
}
