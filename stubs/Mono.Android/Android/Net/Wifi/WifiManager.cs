// Stands in for Android.Net.Wifi.WifiManager. A scan finds the networks the environment
// variable TELROZA_WIFI_NETWORKS names ("ssid1;ssid2"); the device joins one when it is
// configured, enabled and reconnected while in range. Its address is this machine's first
// IPv4 address that is up and not loopback, and the DHCP server is that interface's gateway.
// Scans and network changes are broadcast to the registered receivers, as on Android.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Android.Content;

namespace Android.Net.Wifi
{
    /// <summary>
    /// Keeps the configured networks in one locked list, where a network's id is its index;
    /// Reconnect joins the enabled network when the scan lists it, then broadcasts the state
    /// change.
    /// </summary>
    public class WifiManager : Java.Lang.Object
    {
        public const string ScanResultsAvailableAction = "android.net.wifi.SCAN_RESULTS";
        public const string NetworkStateChangedAction = "android.net.wifi.STATE_CHANGE";
        public const string ExtraNetworkInfo = "networkInfo";

        internal static readonly WifiManager Instance = new WifiManager();

        readonly List<WifiConfiguration> configured = new List<WifiConfiguration>();
        int enabledNetworkId = -1;
        string connectedSsid;

        WifiManager()
        {
        }

        public bool StartScan()
        {
            Context.Deliver(new Intent(ScanResultsAvailableAction));
            return true;
        }

        public IList<ScanResult> ScanResults
        {
            get
            {
                string list = System.Environment.GetEnvironmentVariable("TELROZA_WIFI_NETWORKS") ?? "";
                return list.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    .Select(ssid => new ScanResult(ssid))
                    .ToList();
            }
        }

        public IList<WifiConfiguration> ConfiguredNetworks
        {
            get
            {
                lock (configured)
                {
                    return configured.ToList();
                }
            }
        }

        public int AddNetwork(WifiConfiguration config)
        {
            lock (configured)
            {
                config.NetworkId = configured.Count;
                configured.Add(config);
                return config.NetworkId;
            }
        }

        public bool EnableNetwork(int netId, bool attemptConnect)
        {
            lock (configured)
            {
                if (netId < 0 || netId >= configured.Count)
                {
                    return false;
                }
                // attemptConnect is ignored in this stub, while on Android true also starts
                // connecting; here only Reconnect joins.
                enabledNetworkId = netId;
                return true;
            }
        }

        public bool Disconnect()
        {
            if (connectedSsid != null)
            {
                connectedSsid = null;
                BroadcastState(false, null);
            }
            return true;
        }

        /// <summary>Joins the enabled network when a scan finds it.</summary>
        public bool Reconnect()
        {
            WifiConfiguration config;
            lock (configured)
            {
                config = enabledNetworkId >= 0 ? configured[enabledNetworkId] : null;
            }
            // PreSharedKey is never checked in this stub, so any key joins, unlike Android, where
            // a wrong key fails to authenticate.
            if (config == null || !ScanResults.Any(n => "\"" + n.Ssid + "\"" == config.Ssid || n.Ssid == config.Ssid))
            {
                return false;
            }
            connectedSsid = config.Ssid;
            BroadcastState(true, connectedSsid);
            return true;
        }

        /// <summary>SSID is in double quotes, or "&lt;unknown ssid&gt;" while not connected.</summary>
        public WifiInfo ConnectionInfo
        {
            // The address is reported even while not connected, unlike Android, which gives 0
            // then.
            get { return new WifiInfo(ToInt(LocalInterface()?.Address), connectedSsid ?? "<unknown ssid>"); }
        }

        public DhcpInfo DhcpInfo
        {
            get
            {
                IPAddress gateway = null;
                NetworkInterface nic = LocalInterface()?.Nic;
                if (nic != null)
                {
                    gateway = nic.GetIPProperties().GatewayAddresses
                        .Select(g => g.Address)
                        .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                }
                return new DhcpInfo(ToInt(gateway));
            }
        }

        void BroadcastState(bool isConnected, string ssid)
        {
            Intent intent = new Intent(NetworkStateChangedAction);
            intent.PutExtra(ExtraNetworkInfo, new NetworkInfo(ConnectivityType.Wifi, isConnected, ssid));
            Context.Deliver(intent);
        }

        static (NetworkInterface Nic, IPAddress Address)? LocalInterface()
        {
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                {
                    continue;
                }
                foreach (UnicastIPAddressInformation address in nic.GetIPProperties().UnicastAddresses)
                {
                    if (address.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(address.Address))
                    {
                        return (nic, address.Address);
                    }
                }
            }
            return null;
        }

        /// <summary>Android's int form of an IPv4 address: network byte order, first byte lowest.</summary>
        static int ToInt(IPAddress address)
        {
            return address == null ? 0 : BitConverter.ToInt32(address.GetAddressBytes(), 0);
        }
    }

    public class ScanResult : Java.Lang.Object
    {
        internal ScanResult(string ssid)
        {
            Ssid = ssid;
        }

        public string Ssid { get; }
    }

    public class WifiConfiguration : Java.Lang.Object
    {
        public string Ssid { get; set; }

        public string PreSharedKey { get; set; }

        public int NetworkId { get; set; }
    }

    public class WifiInfo : Java.Lang.Object
    {
        internal WifiInfo(int ipAddress, string ssid)
        {
            IpAddress = ipAddress;
            SSID = ssid;
        }

        public int IpAddress { get; }

        public string SSID { get; }
    }

    public class DhcpInfo : Java.Lang.Object
    {
        internal DhcpInfo(int serverAddress)
        {
            ServerAddress = serverAddress;
        }

        public int ServerAddress { get; }
    }
}
