// Stands in for Android.Text.ClipboardManager, the older text-only clipboard interface.
namespace Android.Text
{
    public abstract class ClipboardManager : Java.Lang.Object
    {
        public abstract string Text { get; set; }
    }
}
