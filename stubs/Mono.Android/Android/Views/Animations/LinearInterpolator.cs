// Stands in for Android.Views.Animations. 001's Bluetooth only imports the namespace; this type
// is here so the using binds.
namespace Android.Views.Animations
{
    public class LinearInterpolator : Java.Lang.Object
    {
    }
}
