// Stands in for Android.Util.DisplayMetrics: a phone 1080 pixels wide, a tablet 1600.
namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        internal DisplayMetrics(int widthPixels)
        {
            WidthPixels = widthPixels;
        }

        public int WidthPixels { get; }
    }
}
