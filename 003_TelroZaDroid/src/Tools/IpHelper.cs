namespace TelroZa.Droid.Tools
{
    public static class IpHelper
    {
        /// <summary>
        /// Android gives a network's SSID in double quotes ("\"name\"") when it is valid text; the
        /// host name is the SSID without them. Any other value is returned as it is.
        /// </summary>
        public static string GetHostNameFromSsid(string ssid)
        {
            if (ssid != null && ssid.Length >= 2 && ssid.StartsWith("\"") && ssid.EndsWith("\""))
            {
                return ssid.Substring(1, ssid.Length - 2);
            }
            return ssid;
        }
    }
}
