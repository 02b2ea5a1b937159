// Stands in for Android.Bluetooth.LE (Bluetooth low energy). 001's BluetoothAndroid only imports
// the namespace; this type is here so the using binds.
namespace Android.Bluetooth.LE
{
    public sealed class BluetoothLeScanner : Java.Lang.Object
    {
    }
}
