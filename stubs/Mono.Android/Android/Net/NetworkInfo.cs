// Stands in for Android.Net.NetworkInfo, the network state a Wi-Fi state broadcast carries.
using Android.OS;

namespace Android.Net
{
    public enum ConnectivityType
    {
        Wifi = 1
    }

    public sealed class NetworkInfo : Java.Lang.Object, IParcelable
    {
        internal NetworkInfo(ConnectivityType type, bool isConnected, string extraInfo)
        {
            Type = type;
            IsConnected = isConnected;
            ExtraInfo = extraInfo;
        }

        public ConnectivityType Type { get; }

        public bool IsConnected { get; }

        /// <summary>For Wi-Fi, the network's SSID in double quotes.</summary>
        public string ExtraInfo { get; }
    }
}
