namespace TelroZa.Core.AppControl
{
    /// <summary>
    /// Station (FC) program versions from which the host speaks a newer format; each is compared
    /// with Settings.FCVersion. Versions are packed one byte per part, major first, the way the
    /// code's own literals are (0x02000500 is 2.0.5.0, 67109639 is 4.0.5.7). The code names the
    /// thresholds but not their values, so these are the values chosen here; a station stand-in
    /// that reports a version must use the same packing.
    /// </summary>
    public static class MyVersion
    {
        /// <summary>
        /// 2.0.6.0: the drop-brake-tester request is sent in the short format.
        /// </summary>
        public const uint BrakeTestNewUDPFormat = 0x02000600;

        /// <summary>
        /// 2.1.0.0: the licence request is sent in the short format.
        /// </summary>
        public const uint VILicenseValidationVI = 0x02010000;

        /// <summary>
        /// 3.0.0.0: the connection check also carries the app version and the platform.
        /// </summary>
        public const uint VIFaultImages = 0x03000000;

        /// <summary>
        /// 3.0.0.0: fault photos come over the TCP link to the lane PC.
        /// </summary>
        public const uint VersionRestrictionTcpLocalhost = 0x03000000;

        /// <summary>
        /// 4.0.0.0: test status slots are nine bytes wide and carry the tint and tacho bits.
        /// </summary>
        public const uint TintAndTacho = 0x04000000;
    }
}
