using TelroZa.Core.InspectionTest;

namespace TelroZa.Core.ViewModels
{
    /// <summary>
    /// Status byte values of TCurrentTest (BTStatus, SpeedStatus, ...).
    /// </summary>
    public static class TTestStatus
    {
        /// <summary>
        /// The test is done.
        /// </summary>
        public const byte OK = (byte)TestStatus.done;
    }
}
