// Stands in for AndroidX.Core.Content.ContextCompat's permission check. The user of this device
// has denied the app the permissions named in TELROZA_DENIED_PERMISSIONS (comma-separated
// Android names) and granted every other it asks for.
using System;
using System.Linq;
using Android.Content;
using Android.Content.PM;

namespace AndroidX.Core.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            string denied = Environment.GetEnvironmentVariable("TELROZA_DENIED_PERMISSIONS") ?? "";
            return denied.Split(',').Contains(permission) ? Permission.Denied : Permission.Granted;
        }
    }
}
