using TelroZa.Core.Communication;
using TelroZa.Core.Communication.Interfaces;

namespace TelroZa.Droid.Communication
{
    /// <summary>
    /// A brake tester's serial port reached through a Moxa serial-to-TCP converter at ipAddress
    /// (Settings.MoxaX010IP or MoxaX200IP): "host", or "host:port" where the converter's data port
    /// is not the default.
    /// </summary>
    public class MoxaTCP : TCPLinkDroid, IConnectionMoxaTCP
    {
        /// <summary>
        /// The data port of a Moxa converter in TCP server mode, unless ipAddress names another.
        /// </summary>
        public const int DefaultPort = 4001;

        public MoxaTCP(string deviceName, string ipAddress)
            : base(deviceName)
        {
            Protocol = ConnectionProtocol.MoxaTCP;
            SetEndpoint(ipAddress, DefaultPort);
        }
    }
}
