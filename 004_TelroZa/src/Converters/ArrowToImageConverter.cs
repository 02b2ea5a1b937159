using System;
using System.Globalization;
using TelroZa.Core.InspectionTest.Braketest;
using Xamarin.Forms;

namespace TelroZa.Converters
{
    /// <summary>
    /// Maps a TArrowImage value to an image file name for binding.
    /// </summary>
    public class ArrowToImageConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                string sImageFile;
                switch ((TArrowImage)value)
                {
                    // The green arrows map to the red image files.
                    case TArrowImage.aiGreenUP:
                        sImageFile = "ArrowUpRed.png";
                        break;
                    case TArrowImage.aiGreenDOWN:
                        sImageFile = "ArrowDnRed.png";
                        break;
                    case TArrowImage.aiBlackUP:
                        sImageFile = "Up.png";
                        break;
                    case TArrowImage.aiBlackDOWN:
                        sImageFile = "Dn.png";
                        break;
                    case TArrowImage.aiBlackLEFT:
                        sImageFile = "Left.png";
                        break;
                    case TArrowImage.aiBlackRIGHT:
                        sImageFile = "Right.png";
                        break;
                    case TArrowImage.aiLine:
                        sImageFile = "Line.png";
                        break;
                    case TArrowImage.aiBox:
                        sImageFile = "Box.png";
                        break;
                    case TArrowImage.aiBlank:
                        sImageFile = "Blank.png";
                        break;
                   // Unlisted enum values show the help icon.
                   default:
                        sImageFile = "HelpWhite.png";
                        break;
                }
                // Android resolves bare resource names; other platforms need the asset folder
                // path.
                if (Device.RuntimePlatform == "Android")
                    return sImageFile;
                else
                    return "TelroZa/Assets/Arrow/" + sImageFile;
            }
            // A null value gives no image source.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
