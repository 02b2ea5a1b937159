// Stands in for Android.Widget.TextView: a line of text and its alignment.
using Android.Content;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context)
            : base(context)
        {
        }

        public string Text { get; set; }

        public GravityFlags Gravity { get; set; }
    }
}
