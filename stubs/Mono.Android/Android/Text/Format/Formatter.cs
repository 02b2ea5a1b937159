// Stands in for Android.Text.Format.Formatter.
namespace Android.Text.Format
{
    public static class Formatter
    {
        /// <summary>Dotted form of an IPv4 address held in network byte order, lowest byte first.</summary>
        public static string FormatIpAddress(int ipv4Address)
        {
            return (ipv4Address & 0xff) + "." + ((ipv4Address >> 8) & 0xff) + "." + ((ipv4Address >> 16) & 0xff) + "." + ((ipv4Address >> 24) & 0xff);
        }
    }
}
