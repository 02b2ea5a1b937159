using System;
using System.Globalization;
using TelroZa.Core.Graphics;
using Xamarin.Forms;

namespace TelroZa.Converters
{
    /// <summary>
    /// Turns a BMColor or a bool into a Xamarin.Forms colour.
    /// </summary>
    public class BMColorConverter : IValueConverter
    {
        public bool FalseColorOnly { get; set; }
        public bool TrueColorOnly { get; set; }
        /// <summary>
        /// Default true colour is dark green (0,128,0) and false is red.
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
                // Null binds to transparent so nothing is drawn.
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
                // FalseColorOnly shows NoColor for true; TrueColorOnly shows NoColor for false.
                if ((valueBool && FalseColorOnly) || (!valueBool && TrueColorOnly))
                    return NoColor;
                return valueBool ? TrueColor : FalseColor;
            }
            var type = value.GetType();
            // Any other type throws, so bindings must supply BMColor, bool or null.
            throw new InvalidOperationException("Unsupported type [" + type.Name + "]");
        }

        /// <summary>
        /// The BMColor names do not match the colours returned; each case's trailing comment gives
        /// the colour actually shown.
        /// </summary>
        private Color CreateXFColor(BMColor color)
        {
            switch (color)
            {
                case BMColor.BLACK:
                    return Color.FromRgba(0, 128, 0, 255);  //DarkerGreen
                case BMColor.RED:
                    return Color.FromRgba(255, 0, 0, 255); //Red
                case BMColor.GREEN:
                    return Color.FromRgba(255, 255, 0, 255); //Yellow
                case BMColor.BLUE:
                    return Color.FromRgba(255, 165, 0, 255); //Orange
                case BMColor.YELLOW:
                    return Color.FromRgba(0, 0, 255, 255); //Blue
                case BMColor.CYAN:
                    return Color.FromRgba(0, 255, 0, 255);  //Green
                case BMColor.MAGENTA:
                    return Color.FromRgba(35, 35, 35, 255);
                case BMColor.WHITE:
                    return Color.FromRgba(0, 255, 255, 255); //Cyan
                case BMColor.GRAY:
                    return Color.FromRgba(255, 0, 255, 255); //Magenta
                case BMColor.BLACKBEAR:
                    return Color.FromRgba(128, 0, 128, 255); //Purple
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
