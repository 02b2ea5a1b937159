namespace TelroZa.Core.Settings
{
    /// <summary>
    /// An OBFCM adapter serial number and the licence key entered for it on the settings page.
    /// LicenseValidation compares Key with the lock number in the adapter's serial.
    /// </summary>
    public class SerialNoKeyPair
    {
        public string SerialNo { get; set; }

        public int Key { get; set; }
    }
}
