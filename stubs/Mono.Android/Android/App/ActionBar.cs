// Stands in for Android.App.ActionBar, the activity's title bar: it keeps what the app sets (the
// console shows the Xamarin.Forms page's own title bar).
using Android.Views;

namespace Android.App
{
    public class ActionBar : Java.Lang.Object
    {
        public string Title { get; set; }

        public string Subtitle { get; set; }

        public View CustomView { get; private set; }

        internal bool ShowCustom { get; private set; }

        internal bool ShowTitle { get; private set; } = true;

        internal int IconResId { get; private set; }

        public void SetCustomView(View view)
        {
            CustomView = view;
        }

        public void SetDisplayShowCustomEnabled(bool showCustom)
        {
            ShowCustom = showCustom;
        }

        public void SetDisplayShowTitleEnabled(bool showTitle)
        {
            ShowTitle = showTitle;
        }

        public void SetIcon(int resId)
        {
            IconResId = resId;
        }
    }
}
