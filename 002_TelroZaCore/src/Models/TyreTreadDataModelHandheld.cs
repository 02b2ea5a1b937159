using TelroZa.Core.Enums;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// One axle row of the handheld page: the tyres as the in-ground row shows them, plus the last
    /// single scan of the axle (MinScanValue and ColorId), which the page copies to the tyre that
    /// was scanned.
    /// </summary>
    public class TyreTreadDataModelHandheld : TyreTreadDataModelInGround
    {
        private double minScanValue;
        private ColorId colorId;

        /// <summary>
        /// double.MinValue means no reading.
        /// </summary>
        public double MinScanValue { get => minScanValue; set => SetProperty(ref minScanValue, value); }
        public ColorId ColorId { get => colorId; set => SetProperty(ref colorId, value); }
    }
}
