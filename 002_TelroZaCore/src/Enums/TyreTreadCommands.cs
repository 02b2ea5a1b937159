/*
 * Numbers the tyre-tread scanner commands in two ranges: handheld-scanner commands 0 to 11 and
 * in-ground-scanner commands 20 to 27. Values 12 to 19 are unused, so a command's value alone
 * shows which scanner it belongs to.
 */
namespace TelroZa.Core.Enums
{
    /// <summary>
    /// Collection of commands that TelroZa sends to SigmaVison.
    /// </summary>
    public enum TyreTreadCommands
    {
        // New Generation Handheld Scanner
        SettingsRequestHandheld = 0,
        ScanRequestHandheld = 1,
        /// <summary>
        /// Each handheld request has a poll command one value higher: 1→2, 6→7 and 8→9.
        /// </summary>
        ScanRequestPollHandheld = 2,
        ScanCancelHandheld = 3,
        TestOkHandheld = 4,
        TestCancelHandheld = 5,
        AcquireRequestHandheld = 6,
        AcquireRequestPollHandheld = 7,
        ConnectRequestHandheld =8,
        ConnectRequestPollHandheld = 9,
        DisconnectRequestHandheld = 10,
        TireScanCmdChangedDepths = 11,
        
        // Ingound Scanner
        ScanRequestInGround = 20,
        PollForTyreMaskInGround = 21,
        ReplyPollForTyreMaskInGround = 22,
        TyreScanDataRequestInGround = 23,
        TyreScanDataInGround = 24,
        TireScanCmdResetServer = 25,
        CompletedInGroundMeasurment = 26,
        CancelInGroundScan = 27
    }
}
