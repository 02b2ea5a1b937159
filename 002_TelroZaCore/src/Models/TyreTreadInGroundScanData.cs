using TelroZa.Core.Enums;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// One tyre of an in-ground scan as the scan page shows it: up to six groove values, the
    /// minimum, the scan image and the side slip picture. The page fills a new list for every scan,
    /// so the values are set before the item is shown.
    /// </summary>
    public class TyreTreadInGroundScanData
    {
        public string AxleNr { get; set; }
        public TyreIndex Index { get; set; }
        public string TyreIndexImage { get; set; }
        public ColorId ColorIdentifier { get; set; }
        public double MinScanValue { get; set; }
        public string MinScanValueText { get; set; }
        public byte[] ScanImageByteArray { get; set; }
        public string ToeInOutImage { get; set; }
        public string ToeInOutText { get; set; }

        public string TreadValue1 { get; set; }
        public bool TreadValue1Visible { get; set; }
        public string TreadValue2 { get; set; }
        public bool TreadValue2Visible { get; set; }
        public string TreadValue3 { get; set; }
        public bool TreadValue3Visible { get; set; }
        public string TreadValue4 { get; set; }
        public bool TreadValue4Visible { get; set; }
        public string TreadValue5 { get; set; }
        public bool TreadValue5Visible { get; set; }
        public string TreadValue6 { get; set; }
        public bool TreadValue6Visible { get; set; }
    }
}
