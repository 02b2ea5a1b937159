// Stands in for Android.Graphics.Drawables. 001's Android_dependency only imports the namespace;
// this type is here so the using binds.
namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
    }
}
