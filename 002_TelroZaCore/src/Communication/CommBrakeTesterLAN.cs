using System.Collections.Generic;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.InspectionTest.Braketest;
using TelroZa.Core.Settings;

namespace TelroZa.Core.Communication
{
    /// <summary>
    /// Brake tester on the LAN. The tester speaks the station frame protocol over UDP
    /// (IConnectionUDPLAN) with the message types the station uses when it relays a tester, so
    /// the frames are interpreted as by CommunicationBrakeTesterHost. Testers on the LAN are found
    /// with ScanForTesters.
    /// </summary>
    public class CommBrakeTesterLAN : CommunicationBrakeTesterHost
    {
        /// <summary>
        /// The tester's TCP device, resolved for its serial number.
        /// </summary>
        protected readonly INetworkTCP networkDevice;

        protected readonly TSettings settings;

        /// <summary>
        /// Testers that answered a scan on this link, in the order they first answered.
        /// </summary>
        protected readonly List<TesterIdentification> IdentifiedTesters = new List<TesterIdentification>();

        /// <summary>
        /// For the container: an X010 tester.
        /// </summary>
        public CommBrakeTesterLAN(IConnectionUDPLAN connection, INetworkTCP networkDevice, TSettings settings)
            : this(BrakeSystemIdentifier.X010, connection, networkDevice, settings)
        {
        }

        public CommBrakeTesterLAN(BrakeSystemIdentifier brakesystem, IConnectionBase connection, INetworkTCP networkDevice, TSettings settings)
            : base(brakesystem, connection)
        {
            this.networkDevice = networkDevice;
            this.settings = settings;
            Protocol = CommunicationProtocol.LAN;
        }

        /// <summary>
        /// Asks every tester of the given system on the LAN to identify itself: a request of type
        /// X010_Packet.Identification to that system number. The answers arrive on this link.
        /// </summary>
        public void ScanForTesters(BrakeSystemIdentifier brakeSystemIdentifier)
        {
            if (Connection is IConnectionUDP udp)
            {
                udp.SendRequest((byte)brakeSystemIdentifier, (CommRequest)X010_Packet.Identification);
            }
        }

        /// <summary>
        /// Opens the link. An index of an identified tester first makes that tester the one in
        /// use (its serial number goes to the settings); -1 opens the link without choosing.
        /// </summary>
        public void Connect(int index)
        {
            TesterIdentification tester = null;
            lock (IdentifiedTesters)
            {
                if (index >= 0 && index < IdentifiedTesters.Count)
                {
                    tester = IdentifiedTesters[index];
                }
            }
            if (tester != null)
            {
                if (BrakeSystem == BrakeSystemIdentifier.X200)
                {
                    settings.SRNoX200 = tester.SRNo;
                }
                else
                {
                    settings.SRNoX010 = tester.SRNo;
                }
            }
            Connect();
        }
    }
}
