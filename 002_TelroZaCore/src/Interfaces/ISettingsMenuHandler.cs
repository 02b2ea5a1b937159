/*
 * Opens the Wi-Fi, Bluetooth and remote-support settings screens.
 */
namespace TelroZa.Core.Interfaces
{
    public interface ISettingsMenuHandler
    {
        void ShowWiFiSettings();

        void ShowBluetoothSettings();

        void ShowRemoteSupport();
    }
}
