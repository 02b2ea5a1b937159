// Stands in for Android.Views.Window, the activity's window, and its top-level (decor) view.
using Android.Content;

namespace Android.Views
{
    public class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            DecorView = new View(context);
        }

        public View DecorView { get; }
    }
}
