using System.Threading.Tasks;
using TelroZa.Core.Communication;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Settings;

namespace TelroZa.Droid.Communication
{
    /// <summary>
    /// The link to the brake testers on the LAN: the station frame protocol over UDP, sent to the
    /// broadcast address, so every tester hears a scan; the first one that answers is the remote
    /// end (RemoteIP). The ports are free settings: the testers listen on "LANTesterPort", and
    /// this device takes their datagrams on "LANLocalPort".
    /// </summary>
    public class ConnUDPLAN : ConnUDPDroid, IConnectionUDPLAN
    {
        public const string TesterPortKey = "LANTesterPort";
        public const string LANLocalPortKey = "LANLocalPort";

        public ConnUDPLAN(TSettings settings, INetworkUDPLAN networkUDP)
            : base(settings, networkUDP)
        {
            Protocol = ConnectionProtocol.LAN;
        }

        public override async Task<bool> Connect()
        {
            if (networkUDP.IsConnected)
            {
                return true;
            }
            int localPort = Port(LANLocalPortKey);
            int testerPort = Port(TesterPortKey);
            if (localPort <= 0 || testerPort <= 0)
            {
                return false;
            }
            return await networkUDP.ConnectAny(localPort, testerPort);
        }
    }
}
