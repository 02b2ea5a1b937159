using System;
using System.Threading.Tasks;
using TelroZa.Core.Communication;
using TelroZa.Core.Helpers;
using TelroZa.Core.Settings;
using TelroZa.Shared;

namespace TelroZa.Droid.Communication
{
    /// <summary>
    /// The station link: the station frame protocol of ConnectionUDPBase over UDP to the lane PC
    /// at Settings.LaneIP. The ports are free settings: the station listens on "LanePort", and
    /// this device takes the station's datagrams on "LaneLocalPort". Without an address or either
    /// port there is no link.
    /// </summary>
    public class ConnUDPDroid : ConnectionUDPBase
    {
        public const string StationPortKey = "LanePort";
        public const string LocalPortKey = "LaneLocalPort";

        /// <summary>
        /// How long a packet sent with waitForAck may wait for the station's Done before it is
        /// sent again.
        /// </summary>
        protected static readonly TimeSpan AckTimeout = TimeSpan.FromSeconds(2);

        public ConnUDPDroid(TSettings settings, INetworkUDP networkUDP)
            : base(settings, networkUDP)
        {
            TimeOutTimer = new ThreadPoolTimerWrapper(TimeOutTimer_Tick, AckTimeout);
            networkUDP.OnConnectionStatusChanged += NetworkStatusChanged;
            if (networkUDP is INetworkUDPPlatform platform)
            {
                platform.MessageReceived += OnMessageReceived;
            }
        }

        /// <summary>
        /// Opens the sockets to the station; true when the link is up, also when it already was.
        /// </summary>
        public override async Task<bool> Connect()
        {
            if (networkUDP.IsConnected)
            {
                return true;
            }
            int localPort = Port(LocalPortKey);
            int stationPort = Port(StationPortKey);
            if (string.IsNullOrEmpty(settings.LaneIP) || localPort <= 0 || stationPort <= 0 || !(networkUDP is INetworkUDPPlatform platform))
            {
                return false;
            }
            await platform.Connect(null, localPort, settings.LaneIP, stationPort);
            return networkUDP.IsConnected;
        }

        /// <summary>
        /// Each datagram goes through the frame receiver.
        /// </summary>
        public override void OnMessageReceived(object sender, EventArgs e)
        {
            if (e is MessageReceivedEventArgs args && args.Message?.Data != null)
            {
                Receivemessage(args.Message.Size, args.Message.Data);
            }
        }

        /// <summary>
        /// The port stored under key, or 0 when none is.
        /// </summary>
        protected int Port(string key)
        {
            TSetting setting = new TSetting(key, string.Empty);
            settings.LoadSetting(setting);
            return int.TryParse(setting.Value, out int port) ? port : 0;
        }

        /// <summary>
        /// The packet in flight got no Done in time: it is sent again (or dropped after too many
        /// tries) and the next one follows.
        /// </summary>
        private void TimeOutTimer_Tick(object state)
        {
            TimeOutTimer.Stop();
            DataToSend();
        }
    }
}
