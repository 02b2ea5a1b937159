/*
 * Wraps Android's WifiManager to scan for networks, test whether an SSID is in range, switch to a
 * network and report the current IP, SSID and DHCP server address. The async scan methods start a
 * scan and poll a static flag that OnReceive sets when Android broadcasts that scan results are
 * ready. They wait about two seconds at most, then read whatever results the system holds. Because
 * the flag is static, the instance Android delivers the broadcast to and the instance a caller
 * awaits on share it. Every method catches its exceptions, logs them to the console and returns a
 * fallback value.
 */
using Android.Content;
using Android.Net.Wifi;
using TelroZa.Droid.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Context = Android.Content.Context;
using TelroZa.Core.Interfaces;
using AndroidApp = Android.App.Application;
using Android.Net;
using Android.Text.Format;

namespace TelroZa.Droid.BroadcastReceivers
{
    [BroadcastReceiver(Enabled = true)]
    public class BMWiFiManager : BroadcastReceiver, ILanManager
    {
        /// <summary>
        /// Reset to false before each scan and set true only by OnReceive. Calls running at the
        /// same time share it, so one scan's broadcast can end another's wait.
        /// </summary>
        static bool scanIsDone = false;

        public async Task<bool> IsReachableAsync(string SSID)
        {
            return await Task.Run(async () =>
            {
                // Clears both the result and the shared flag in one statement before the new scan
                // starts.
                bool res = scanIsDone = false;
                try
                {
                    WifiManager wifiManager = (WifiManager)AndroidApp.Context.GetSystemService(Context.WifiService);
                    wifiManager.StartScan();

                    int waitCounter = 0;
                    while (!scanIsDone)
                    {
                        // The check comes before the delay, so the loop sleeps at most twice,
                        // about two seconds, and then goes on even without a broadcast.
                        if (waitCounter >= 2)//wait 2 seconds at max
                        {
                            break;
                        }
                        await Task.Delay(1000);
                        waitCounter++;
                    };

                    // Reads ScanResults whether or not the scan finished, so after a timeout the
                    // list may come from an earlier scan.
                    wifiManager = (WifiManager)AndroidApp.Context.GetSystemService(Context.WifiService);
                    // Exact, case-sensitive match of the SSID as Android reports it. Any exception
                    // leaves res false.
                    res = wifiManager.ScanResults.Any(n => string.Equals(n.Ssid, SSID));
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("Exception in BMWiFiManager::IsReachableAsync - {0}", e.Message);
                }
                System.Console.WriteLine("BMWiFiManager::ConnectedToHost - {0}", res);
                return res;
            });
        }

        public async Task<List<string>> GetAvaibleWiFiNetworksAsync()
        {
            return await Task.Run(async () =>
            {
                scanIsDone = false;
                List<string> res = new List<string>();
                try
                {
                    WifiManager wifiManager = (WifiManager)AndroidApp.Context.GetSystemService(Context.WifiService);
                    wifiManager.StartScan();

                    int waitCounter = 0;
                    while (!scanIsDone)
                    {
                        if (waitCounter >= 2)//wait 2 seconds at max
                        {
                            break;
                        }
                        await Task.Delay(1000);
                        waitCounter++;
                    };

                    wifiManager = (WifiManager)AndroidApp.Context.GetSystemService(Context.WifiService);
                    // One entry per scan result, so an SSID heard from several access points
                    // appears more than once.
                    res = wifiManager.ScanResults.Select(n => n.Ssid).ToList();
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("Exception in BMWiFiManager::GetAvaibleWiFiNetworksAsync - {0}", e.Message);
                }
                return res;
            });
        }

        public override void OnReceive(Context context, Intent intent)
        {
            // Only the scan-results broadcast matters here; any other action delivered to this
            // receiver is ignored.
            if(intent.Action.Equals(Android.Net.Wifi.WifiManager.ScanResultsAvailableAction))
            {
                System.Console.WriteLine("BMWifiManager::OnReceive - Scan is done");
                scanIsDone = true;
            }
        }

        /// <summary>
        /// Looks only at the results of the last scan the system holds and starts no new scan.
        /// </summary>
        private bool IsReachable(string SSID)
        {
            bool res = false;
            try
            {
                res = ((WifiManager)AndroidApp.Context.GetSystemService(Context.WifiService)).ScanResults.Any(n => string.Equals(n.Ssid, SSID));
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Exception in BMWiFiManager::IsReachable - {0}", e.Message);
            }
            System.Console.WriteLine("BMWiFiManager::IsReachable - {0}", res);
            return res;
        }

        /// <summary>
        /// Returns true when the SSID is in the last scan results and either is already the current
        /// network or a switch to it was requested. It does not wait for the new connection to come
        /// up. False means the SSID was not seen.
        /// </summary>
        public bool ConnectToHost(string SSID, string Password)
        {
            bool connected = false;
            if (IsReachable(SSID))
            {
                if (HostName() != SSID)
                {
                    WifiManager wifiManager = (WifiManager)AndroidApp.Context.GetSystemService(Context.WifiService);
                    // SingleOrDefault throws when more than one saved network maps to the same
                    // name, and that exception is not caught in this method.
                    WifiConfiguration wifiConfiguration = wifiManager.ConfiguredNetworks.SingleOrDefault(n => IpHelper.GetHostNameFromSsid(n.Ssid) == SSID);
                    if (wifiConfiguration == null)
                    {
                        WifiConfiguration conf = new WifiConfiguration();
                        // Android expects the SSID and passphrase of a WPA network in double
                        // quotes, e.g. MyNet becomes "MyNet".
                        conf.Ssid = string.Format("\"{0}\"", SSID);
                        conf.PreSharedKey = string.Format("\"{0}\"", Password);
                        int netwokId = wifiManager.AddNetwork(conf);
                        // Disconnect, then enable with disableOthers set to true, then Reconnect:
                        // this order makes the device move to the chosen network.
                        wifiManager.Disconnect();
                        wifiManager.EnableNetwork(netwokId, true);
                        wifiManager.Reconnect();
                    }
                    else
                    {
                        wifiManager.Disconnect();
                        wifiManager.EnableNetwork(wifiConfiguration.NetworkId, true);
                        wifiManager.Reconnect();
                    }
                    connected = true;
                }
                else
                {
                    connected = true;
                }
            }

            return connected;
        }

        public string AssignedIp()
        {
            string ip = string.Empty;

            try
            {
                WifiManager wifiManager = (WifiManager)AndroidApp.Context.GetSystemService(Context.WifiService);
                // ConnectionInfo.IpAddress is an int, which Formatter turns into dotted text. The
                // empty string remains when this fails.
                ip = Formatter.FormatIpAddress(wifiManager.ConnectionInfo.IpAddress);
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Exception in BMWiFiManager::AssignedIp - {0}", e.Message);
            }
            return ip;
        }

        public string HostName()
        {
            string hostName = string.Empty;
            try
            {
                WifiManager wifiManager = (WifiManager)AndroidApp.Context.GetSystemService(Context.WifiService);
                hostName = IpHelper.GetHostNameFromSsid(wifiManager.ConnectionInfo.SSID);
            }
            catch (Exception e)
            {
                // Callers comparing this with an SSID, such as ConnectToHost, then see a mismatch.
                hostName = "Error getting Hostname";
                System.Console.WriteLine("Exception in BMWiFiManager::HostName - {0}", e.Message);
            }
            return hostName;
        }


        public string HostIp()
        {
            string ip = string.Empty;
            try
            {
                WifiManager wifiManager = (WifiManager)AndroidApp.Context.GetSystemService(Context.WifiService);
                ip = (new System.Net.IPAddress((long)(uint)wifiManager.DhcpInfo.ServerAddress)).ToString();
            }
            catch (Exception e)
            {
                ip = "Error getting Host IP";
                System.Console.WriteLine("Exception in BMWiFiManager::HostIp - {0}", e.Message);
            }
            return ip;
        }

        public List<string> GetAvaibleWiFiNetworks()
        {
            // Clears the flag but does not wait for it, so the returned list comes from the scan
            // results the system held before this call.
            scanIsDone = false;
            List<string> res = new List<string>();
            try
            {
                WifiManager wifiManager = (WifiManager)AndroidApp.Context.GetSystemService(Context.WifiService);
                wifiManager.StartScan();

                res = wifiManager.ScanResults.Select(n => n.Ssid).ToList();
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Exception in BMWiFiManager::GetAvaibleWiFiNetworks - {0}", e.Message);
            }
            return res;
        }
    }
}
