using TelroZa.Core.Enums;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// One axle of an automatic handheld walk: the minimum depth and colour found for each tyre.
    /// A tyre not scanned keeps depth 0 and Neutral.
    /// </summary>
    public class TyreTreadDataAutomaticModelHandheld
    {
        public int AxleNumber { get; set; }
        public bool DoubleTiresVisible { get; set; }
        public double LeftOuterMinScanValue { get; set; }
        public ColorId LeftOuterColorId { get; set; }
        public double LeftInnerMinScanValue { get; set; }
        public ColorId LeftInnerColorId { get; set; }
        public double RightOuterMinScanValue { get; set; }
        public ColorId RightOuterColorId { get; set; }
        public double RightInnerMinScanValue { get; set; }
        public ColorId RightInnerColorId { get; set; }
    }
}
