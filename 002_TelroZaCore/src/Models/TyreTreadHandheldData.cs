using TelroZa.Core.Enums;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// One handheld tyre, passed between the handheld pages by TyreTreadEvent: the tyre picked for
    /// a scan, or the result of a finished scan.
    /// </summary>
    public class TyreTreadHandheldData
    {
        public int AxleNumber { get; set; }
        public TyreIndex TyreIndexPosition { get; set; }
        public bool DoubleTiresVisible { get; set; }
        public double MinScanDepth { get; set; }
        public ColorId ColorId { get; set; }
        public int BatteryStatus { get; set; }
    }
}
