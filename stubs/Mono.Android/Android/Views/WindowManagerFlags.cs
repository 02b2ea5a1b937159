// Stands in for Android.Views. 001's Android_dependency only imports the namespace; this type is
// here so the using binds.
namespace Android.Views
{
    public enum WindowManagerFlags
    {
        KeepScreenOn = 128
    }
}
