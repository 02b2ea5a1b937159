// Stands in for Android.Graphics.Rect (the padding argument of BitmapFactory.DecodeStream).
namespace Android.Graphics
{
    public sealed class Rect : Java.Lang.Object
    {
    }
}
