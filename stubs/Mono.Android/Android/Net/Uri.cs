// Stands in for Android.Net.Uri.
using Android.OS;

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object, IParcelable
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri FromFile(Java.IO.File file)
        {
            // Unlike Android, which encodes characters such as spaces, the path goes in as it
            // stands.
            return new Uri("file://" + file.Path);
        }

        internal static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public override string ToString()
        {
            return text;
        }
    }
}
