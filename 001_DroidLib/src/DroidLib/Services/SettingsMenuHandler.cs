/*
 * Opens the system Wi-Fi and Bluetooth settings screens as new activities through the
 * Xamarin.Forms context, and opens a fixed store page URI with whatever app handles it.
 */
using Android.Content;
using TelroZa.Core.Interfaces;
using Xamarin.Forms;

namespace DroidLib.Services
{
    public class SettingsMenuHandler : ISettingsMenuHandler
    {
        public void ShowWiFiSettings()
        {
            Forms.Context.StartActivity(new Intent(Android.Provider.Settings.ActionWifiSettings));
        }

        public void ShowBluetoothSettings()
        {
            Forms.Context.StartActivity(new Intent(Android.Provider.Settings.ActionBluetoothSettings));
        }

        public void ShowRemoteSupport()
        {
            Device.OpenUri(new System.Uri(@"https://play.google.com/store/apps/details?id=com.teamviewer.quicksupport.market"));
        }
    }
}
