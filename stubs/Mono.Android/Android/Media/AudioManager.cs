// Stands in for Android.Media. 001's BluetoothStatusReceiver only imports the namespace; this
// type is here so the using binds.
namespace Android.Media
{
    public class AudioManager : Java.Lang.Object
    {
    }
}
