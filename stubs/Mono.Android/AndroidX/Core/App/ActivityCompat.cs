// Stands in for AndroidX.Core.App.ActivityCompat's permission request: the request is printed on
// the console (the system's dialog).
using Android.App;
using Android.OS;

namespace AndroidX.Core.App
{
    public class ActivityCompat : Java.Lang.Object
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            MainLoop.Print("[request permissions " + requestCode + "] " + string.Join(",", permissions));
        }
    }
}
