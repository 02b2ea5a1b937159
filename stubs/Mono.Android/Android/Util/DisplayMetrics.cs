// Stands in for Android.Util.DisplayMetrics: a phone 1080 by 1920 pixels, a tablet 1600 by 2560.
namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        internal DisplayMetrics(int widthPixels)
        {
            WidthPixels = widthPixels;
            HeightPixels = widthPixels * 16 / 9;
        }

        public int WidthPixels { get; }

        public int HeightPixels { get; }
    }
}
