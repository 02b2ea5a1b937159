/*
 * Holds four tyre positions of one axle, outer and inner on each side, each as a text and a
 * colour, plus a flag for the inner pair; every setter goes through the inherited SetProperty.
 */
namespace TelroZa.Core.Models
{
    /// <summary>
    /// One axle row of the in-ground page: per tyre the shown depth and its colour as an ARGB
    /// value (see TyreTreadData). The values change while the row is on screen.
    /// </summary>
    public class TyreTreadDataModelInGround : TyreTreadDataModelBase
    {
        private bool doubleTiresVisible;
        /// <summary>
        /// Until the page sets them, colours stay 0, which as ARGB has alpha 0 and so is fully
        /// transparent, and texts stay null.
        /// </summary>
        private uint leftOuterTireColor;
        private string leftOuterTireText;
        private uint leftInnerTireColor;
        private string leftInnerTireText;
        private uint rightOuterTireColor;
        private string rightOuterTireText;
        private uint rightInnerTireColor;
        private string rightInnerTireText;

        public bool DoubleTiresVisible { get => doubleTiresVisible; set => SetProperty(ref doubleTiresVisible, value); }

        /// <summary>
        /// The alpha byte is the top byte of the value, so opaque red is 0xFFFF0000.
        /// </summary>
        public uint LeftOuterTireColor { get => leftOuterTireColor; set => SetProperty(ref leftOuterTireColor, value); }
        public string LeftOuterTireText { get => leftOuterTireText; set => SetProperty(ref leftOuterTireText, value); }
        public uint LeftInnerTireColor { get => leftInnerTireColor; set => SetProperty(ref leftInnerTireColor, value); }
        public string LeftInnerTireText { get => leftInnerTireText; set => SetProperty(ref leftInnerTireText, value); }
        public uint RightOuterTireColor { get => rightOuterTireColor; set => SetProperty(ref rightOuterTireColor, value); }
        public string RightOuterTireText { get => rightOuterTireText; set => SetProperty(ref rightOuterTireText, value); }
        public uint RightInnerTireColor { get => rightInnerTireColor; set => SetProperty(ref rightInnerTireColor, value); }
        public string RightInnerTireText { get => rightInnerTireText; set => SetProperty(ref rightInnerTireText, value); }
    }
}
