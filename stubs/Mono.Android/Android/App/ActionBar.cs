// Stands in for Android.App.ActionBar, the activity's title bar: it keeps the titles the app sets;
// the custom view, the display options and the icon go nowhere (the console shows the
// Xamarin.Forms page's own title bar).
using Android.Views;

namespace Android.App
{
    public class ActionBar : Java.Lang.Object
    {
        public string Title { get; set; }

        public string Subtitle { get; set; }

        public void SetCustomView(View view)
        {
        }

        public void SetDisplayShowCustomEnabled(bool showCustom)
        {
        }

        public void SetDisplayShowTitleEnabled(bool showTitle)
        {
        }

        public void SetIcon(int resId)
        {
        }
    }
}
