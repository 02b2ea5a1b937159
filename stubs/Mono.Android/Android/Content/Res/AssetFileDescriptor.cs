// Stands in for Android.Content.Res.AssetFileDescriptor: an opened asset, by name.
namespace Android.Content.Res
{
    public class AssetFileDescriptor : Java.Lang.Object
    {
        internal AssetFileDescriptor(string name)
        {
            Name = name;
        }

        internal string Name { get; }

        public void Close()
        {
        }
    }
}
