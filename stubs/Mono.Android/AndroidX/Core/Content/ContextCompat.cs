// Stands in for AndroidX.Core.Content.ContextCompat's permission check. The user of this device
// has granted the app every permission it asks for.
using Android.Content;
using Android.Content.PM;

namespace AndroidX.Core.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            return Permission.Granted;
        }
    }
}
