// Stands in for Android.Icu.Text. 001's BluetoothAndroid only imports the namespace; this type is
// here so the using binds.
namespace Android.Icu.Text
{
    public class DecimalFormat : Java.Lang.Object
    {
    }
}
