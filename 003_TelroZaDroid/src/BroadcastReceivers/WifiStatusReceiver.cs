/*
 * Turns Android Wi-Fi network-state broadcasts into WiFiEvent callbacks. When lock-to-router is
 * off, every Wi-Fi connect or disconnect is forwarded to WiFiStateChanged. When it is on,
 * WiFiStateLockedToRouterChanged fires false once on loss, and fires true only on reconnecting to
 * the configured network name. A static flag suppresses repeated loss events in between.
 */
using Android.App;
using Android.Content;
using TelroZa.Core.AppControl;
using TelroZa.Core.Events;
using TelroZa.Droid.Tools;
using System;

namespace TelroZa.Droid.BroadcastReceivers
{
    [BroadcastReceiver(Enabled = true)]
    public class WifiStatusReceiver : BroadcastReceiver
    {
        /// <summary>
        /// Static so it survives across receiver instances. It is set on the first loss in locked
        /// mode and cleared only by reconnecting to the configured network.
        /// </summary>
        static bool wifiLostEventFired = false;
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action.Equals(Android.Net.Wifi.WifiManager.NetworkStateChangedAction))
            {
                Android.Net.NetworkInfo networkInfo = (Android.Net.NetworkInfo)intent.GetParcelableExtra(Android.Net.Wifi.WifiManager.ExtraNetworkInfo);
                if (networkInfo.Type == Android.Net.ConnectivityType.Wifi && !networkInfo.IsConnected)
                {
                    if (CoreControl.appControl.Settings.LockToRouterEnabled && !wifiLostEventFired)
                    {
                        wifiLostEventFired = true;
                        WiFiEvent.WiFiStateLockedToRouterChanged?.Invoke(false);
                    }
                    else if(!CoreControl.appControl.Settings.LockToRouterEnabled)
                    {
                        WiFiEvent.WiFiStateChanged?.Invoke(false);
                    }
                }
                else if (networkInfo.Type == Android.Net.ConnectivityType.Wifi && networkInfo.IsConnected)
                {
                    // ExtraInfo carries the SSID, normalized by the same helper used elsewhere for
                    // network names before the comparison below.
                    string newWiFiSSID = IpHelper.GetHostNameFromSsid(networkInfo.ExtraInfo);
                    // In locked mode, a connect to any other network raises no event and leaves
                    // the loss flag set.
                    if (CoreControl.appControl.Settings.LockToRouterEnabled && 
                        !string.IsNullOrEmpty(CoreControl.appControl.Settings.WiFiNetworkName) && 
                        CoreControl.appControl.Settings.WiFiNetworkName == newWiFiSSID)
                    {
                        wifiLostEventFired = false;
                        WiFiEvent.WiFiStateLockedToRouterChanged?.Invoke(true);
                    }
                    else if(!CoreControl.appControl.Settings.LockToRouterEnabled)
                    {
                        WiFiEvent.WiFiStateChanged?.Invoke(true);
                    }
                }
            }
        }
    }
}
