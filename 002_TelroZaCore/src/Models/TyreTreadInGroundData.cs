using TelroZa.Core.Enums;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// The result of one in-ground axle scan, one depth and colour per tyre position. A position
    /// without a tyre keeps depth 0 and Neutral.
    /// </summary>
    public class TyreTreadInGroundData
    {
        public double LeftOuterTyreMinScanDepth { get; set; }
        public ColorId LeftOuterTyreColorId { get; set; }
        public double LeftInnerTyreMinScanDepth { get; set; }
        public ColorId LeftInnerTyreColorId { get; set; }
        public double RightOuterTyreMinScanDepth { get; set; }
        public ColorId RightOuterTyreColorId { get; set; }
        public double RightInnerTyreMinScanDepth { get; set; }
        public ColorId RightInnerTyreColorId { get; set; }
    }
}
