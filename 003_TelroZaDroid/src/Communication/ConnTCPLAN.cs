using System.Threading.Tasks;
using TelroZa.Core.Communication;
using TelroZa.Core.Communication.Interfaces;

namespace TelroZa.Droid.Communication
{
    /// <summary>
    /// A LAN tester's byte stream over TCP, at the server and port Connect(server, port) gives;
    /// a later Connect() opens the same endpoint again.
    /// </summary>
    public class ConnTCPLAN : TCPLinkDroid, IConnectionTCPLAN
    {
        /// <summary>
        /// srNo is the tester's serial number, as the registration hands it; the link itself is
        /// known by its endpoint and does not use it.
        /// </summary>
        public ConnTCPLAN(string deviceName, string srNo)
            : base(deviceName)
        {
            Protocol = ConnectionProtocol.TCP;
        }

        public async Task<bool> Connect(string server, int port)
        {
            Host = server;
            Port = port;
            return await Connect();
        }
    }
}
