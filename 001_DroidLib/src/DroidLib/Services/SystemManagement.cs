/*
 * Carries out Android-side system actions for the core: ending the process, applying the light or
 * dark theme to the main activity, asking the permission service to check permissions and
 * reporting Bluetooth state. The applied theme choice is kept in a static field, so a repeat call
 * with the same choice does nothing.
 */
using Android;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Net.Wifi;
using Android.OS;
using Android.Runtime;
using CommonServiceLocator;
using TelroZa.Core.Interfaces;
using TelroZa.Core.Services.Interfaces;
using Xamarin.Essentials;

namespace DroidLib.Services
{
    public class SystemManagement : ISystemManagement
    {
        public static ColorThemeChoice CurrentColorThemeChoice;

        public void CloseApp()
        {
            // Kills the app's own process at once, with no further lifecycle callbacks.
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }

        /// <summary>
        /// Must only be called during startup.
        /// </summary>
        public void SetAppTheme(ColorThemeChoice themeChoice = ColorThemeChoice.System)
        {
            // After a change the stored value is the resolved choice, not System. A later call
            // with System therefore passes this test again and re-reads night mode.
            if (themeChoice != CurrentColorThemeChoice)
            {
                if (themeChoice == ColorThemeChoice.System)
                {
                    // https://developer.android.com/training/dark-theme
                    if (BMMainActivity.Instance.Resources.Configuration.UiMode.HasFlag(UiMode.NightYes))
                    {
                        themeChoice = ColorThemeChoice.Dark;
                    }
                    else
                    {
                        themeChoice = ColorThemeChoice.Light;
                    }
                }

                if (themeChoice == ColorThemeChoice.Dark)
                {
                    // The style is looked up by name in the app package. SetTheme affects views
                    // created after it, which is why this belongs at startup.
                    var resource = BMMainActivity.Instance.Resources.GetIdentifier("MainDarkTheme", "style", BMMainActivity.Instance.ApplicationContext.PackageName);
                    BMMainActivity.Instance.SetTheme(resource);
                }
                else
                {
                    var resource = BMMainActivity.Instance.Resources.GetIdentifier("MainLightTheme", "style", BMMainActivity.Instance.ApplicationContext.PackageName);
                    BMMainActivity.Instance.SetTheme(resource);
                }
                CurrentColorThemeChoice = themeChoice;
            }
        }

        public void CheckAppPermissions()
        {
            ServiceLocator.Current.GetInstance<IPermissionService>().CheckAndRequestPermissions();
        }

        public bool BluetoothPermissionsGranted()
        {
            // Returns true without checking, so Bluetooth.RetrieveAvailableDevices always goes on
            // to the bonded list.
            return true;
        }

        public bool BluetoothResourceEnabled()
        {
            return Android.Bluetooth.BluetoothAdapter.DefaultAdapter.IsEnabled;
        }
    }
}
