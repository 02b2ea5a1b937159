// Stands in for Android.OS.Bundle, the saved state an activity is created with (none here).
namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
    }
}
