/*
 * Turns a TArrowImage value into the source of the image that draws it, as a one-way binding
 * converter.
 */
using System;
using System.Globalization;
using TelroZa.Core.InspectionTest.Braketest;
using Xamarin.Forms;

namespace TelroZa.Converters
{
    public class ArrowToImageConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value gives a null source, so the bound image shows nothing.
            if (value != null)
            {
                string sImageFile;
                switch ((TArrowImage)value)
                {
                    // The filled arrows use the red image files.
                    case TArrowImage.ArrowUp:
                        sImageFile = "ArrowUpRed.png";
                        break;
                    case TArrowImage.ArrowDn:
                        sImageFile = "ArrowDnRed.png";
                        break;
                    case TArrowImage.Up:
                        sImageFile = "Up.png";
                        break;
                    case TArrowImage.Dn:
                        sImageFile = "Dn.png";
                        break;
                    case TArrowImage.Left:
                        sImageFile = "Left.png";
                        break;
                    case TArrowImage.Right:
                        sImageFile = "Right.png";
                        break;
                    case TArrowImage.Line:
                        sImageFile = "Line.png";
                        break;
                    case TArrowImage.Box:
                        sImageFile = "Box.png";
                        break;
                    case TArrowImage.Blank:
                        sImageFile = "Blank.png";
                        break;
                   // Any value outside the listed cases falls back to the help icon rather than
                   // failing.
                   default:
                        sImageFile = "HelpWhite.png";
                        break;
                }
                // Android gets the bare file name, while other platforms get the path under
                // TelroZa/Assets/Arrow; for example Left becomes Left.png on Android and
                // TelroZa/Assets/Arrow/Left.png elsewhere.
                if (Device.RuntimePlatform == "Android")
                    return sImageFile;
                else
                    return "TelroZa/Assets/Arrow/" + sImageFile;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A two-way binding through this converter throws here when the target writes back.
            throw new NotImplementedException();
        }

    }
}
