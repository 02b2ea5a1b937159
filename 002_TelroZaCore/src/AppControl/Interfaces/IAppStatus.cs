/*
 * Holds Bluetooth, WiFi and FC link state with icon strings; BluetoothConnected is nullable,
 * allowing an unset state, and Bluetooth levels are set per ConnectionProtocol.
 */
using TelroZa.Core.Communication;

namespace TelroZa.Core.AppControl.Interfaces
{
    public interface IAppStatus
    {
        bool? BluetoothConnected { get; set; }
        ConnectionStatusLevel WiFiConnectionLevel { get; set; }
        string BluetoothIcon { get; set; }
        string WiFiIcon { get; set; }
        bool WiFiConnected { get; set; }
        bool WiFiEnabled { get; set; }
        bool FCConnected { get; set; }
        void SetBluetoothConnectionLevel(ConnectionProtocol protocol, ConnectionStatusLevel level);
    }
}
