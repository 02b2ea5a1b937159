using System.Collections.Generic;
using TelroZa.Core.Enums;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// The tyre scanner set-up the station sends (SettingsRequestHandheld); TSettings keeps a copy.
    /// The wear classes are keyed by vehicle class.
    /// </summary>
    public class TyreScanSettings
    {
        public TyreScannerType ScannerType { get; set; }
        public TyreScannerUnits ScannerUnits { get; set; }
        public AutomaticScanDirection AutomaticScanDirectionHandheld { get; set; }
        /// <summary>
        /// Seconds a good automatic scan stays on screen before the next tyre.
        /// </summary>
        public int ShowScanDataTime { get; set; }
        public Dictionary<int, TyreTreadWearClass> TyreTreadWearTypes { get; set; }
    }
}
