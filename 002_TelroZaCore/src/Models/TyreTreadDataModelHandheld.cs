using TelroZa.Core.Enums;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// One axle row of the handheld page: per tyre the shown depth and its colour as an ARGB value
    /// (see TyreTreadData), plus the last single scan of the axle (MinScanValue and ColorId),
    /// which the page copies to the tyre that was scanned.
    /// </summary>
    public class TyreTreadDataModelHandheld : TyreTreadDataModelBase
    {
        private bool doubleTiresVisible;
        private double minScanValue;
        private ColorId colorId;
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
        /// double.MinValue means no reading.
        /// </summary>
        public double MinScanValue { get => minScanValue; set => SetProperty(ref minScanValue, value); }
        public ColorId ColorId { get => colorId; set => SetProperty(ref colorId, value); }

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
