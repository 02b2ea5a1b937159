using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Net.Wifi;
using Android.OS;
using CommonServiceLocator;
using DroidLib;
using DroidLib.BroadcastReceivers;
using TelroZa.Core.AppControl;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Droid.BootStrapping;
using TelroZa.Droid.BroadcastReceivers;

namespace TelroZa.Droid
{
    /// <summary>
    /// The activity Android starts: it readies Xamarin.Forms, listens for the Bluetooth and Wi-Fi
    /// broadcasts, builds the app with the Android bootstrapper, applies the theme and shows the
    /// app. Activity results (camera, gallery, Bluetooth enable) go on to OnActivityCompleted.
    /// </summary>
    [Activity(Label = "TelroZa", Theme = "@style/MainLightTheme", MainLauncher = true,
              ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : BMMainActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The services built with the container read the activity through Instance.
            Instance = this;
            base.OnCreate(savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);

            // The receivers carry no intent filter of their own, so they are registered here.
            RegisterReceiver(new BluetoothStatusReceiver(), new IntentFilter(BluetoothAdapter.ActionStateChanged));
            RegisterReceiver(new WifiStatusReceiver(), new IntentFilter(WifiManager.NetworkStateChangedAction));
            RegisterReceiver(new BMWiFiManager(), new IntentFilter(WifiManager.ScanResultsAvailableAction));

            App app = new App(new BootstrapperDroid());
            // The core cannot tell which platform it runs on; the head says so.
            CoreControl.appControl.Platform = PlatformType.Android;
            // The theme is set before the app's pages are shown.
            ServiceLocator.Current.GetInstance<ISystemManagement>().SetAppTheme();
            LoadApplication(app);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            OnActivityCompleted?.Invoke(requestCode, resultCode, data);
        }
    }
}
