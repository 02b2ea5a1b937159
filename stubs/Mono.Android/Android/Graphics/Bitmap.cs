// Stands in for Android.Graphics.Bitmap. There is no image codec here: a bitmap keeps the
// encoded image it was decoded from, and Compress writes that image back unchanged.
using System.IO;

namespace Android.Graphics
{
    public sealed class Bitmap : Java.Lang.Object
    {
        readonly byte[] encoded;

        internal Bitmap(byte[] encoded)
        {
            this.encoded = encoded;
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            stream.Write(encoded, 0, encoded.Length);
            return true;
        }

        public enum CompressFormat
        {
            Jpeg
        }
    }
}
