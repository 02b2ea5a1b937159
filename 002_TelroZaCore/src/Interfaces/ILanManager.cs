using System.Collections.Generic;
using System.Threading.Tasks;

namespace TelroZa.Core.Interfaces
{
    /// <summary>
    /// Wi-Fi and host network queries, with async and blocking forms of the network list.
    /// ConnectToHost takes an SSID and a password.
    /// </summary>
    public interface ILanManager
    {
        Task<bool> IsReachableAsync(string SSID);
        Task<List<string>> GetAvaibleWiFiNetworksAsync();
        string AssignedIp();
        string HostName();
        string HostIp();
        bool ConnectToHost(string SSID, string Password);
        List<string> GetAvaibleWiFiNetworks();
    }
}
