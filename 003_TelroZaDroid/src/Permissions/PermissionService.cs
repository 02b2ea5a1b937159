using Android;
using Android.Content.PM;
using Android.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using DroidLib;
using System.Linq;
using System.Threading.Tasks;
using TelroZa.Core.Interfaces;

namespace TelroZa.Droid.Permissions
{
    /// <summary>
    /// Runtime permissions: a check is true when every permission of the group is granted;
    /// otherwise the system is asked for the missing ones and the check is false, and the user's
    /// answer counts from the next check on.
    /// </summary>
    public class PermissionService : IPermissionService
    {
        const int RequestCode = 3000;

        static readonly string[] CameraPermissions =
        {
            Manifest.Permission.Camera,
            Manifest.Permission.WriteExternalStorage
        };

        /// <summary>
        /// Bluetooth and the nearby devices (the scan needs the location as well).
        /// </summary>
        static readonly string[] NearByPermissions =
        {
            Manifest.Permission.Bluetooth,
            Manifest.Permission.BluetoothAdmin,
            Manifest.Permission.BluetoothScan,
            Manifest.Permission.BluetoothConnect,
            Manifest.Permission.AccessFineLocation
        };

        static readonly string[] WifiPermissions =
        {
            Manifest.Permission.AccessWifiState,
            Manifest.Permission.ChangeWifiState
        };

        public Task<bool> CheckAndRequestPermissions()
        {
            return Task.FromResult(CheckAndRequest(CameraPermissions.Concat(NearByPermissions).Concat(WifiPermissions).ToArray()));
        }

        public Task<bool> CheckAndRequestCameraPermissions()
        {
            return Task.FromResult(CheckAndRequest(CameraPermissions));
        }

        public Task<bool> CheckAndRequestNearByPermissions()
        {
            return Task.FromResult(CheckAndRequest(NearByPermissions));
        }

        public void PermissionsAlert(string resourceName)
        {
            Toast.MakeText(BMMainActivity.Instance, "Permission needed: " + resourceName + ". Grant it in the app's settings.", ToastLength.Long).Show();
        }

        bool CheckAndRequest(string[] permissions)
        {
            BMMainActivity activity = BMMainActivity.Instance;
            string[] missing = permissions.Where(p => ContextCompat.CheckSelfPermission(activity, p) != Permission.Granted).ToArray();
            if (missing.Length == 0)
            {
                return true;
            }
            ActivityCompat.RequestPermissions(activity, missing, RequestCode);
            return false;
        }
    }
}
