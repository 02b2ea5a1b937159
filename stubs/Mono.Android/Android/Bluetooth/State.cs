// Stands in for Android.Bluetooth.State, the adapter states a state-change broadcast carries.
namespace Android.Bluetooth
{
    public enum State
    {
        Off = 10,
        On = 12
    }
}
