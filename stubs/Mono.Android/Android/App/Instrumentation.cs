// Stands in for Android.App.Instrumentation: how the system (here the host program or a test)
// calls an activity's life-cycle methods.
using Android.OS;

namespace Android.App
{
    public class Instrumentation
    {
        public virtual void CallActivityOnCreate(Activity activity, Bundle icicle)
        {
            activity.OnCreate(icicle);
        }
    }
}
