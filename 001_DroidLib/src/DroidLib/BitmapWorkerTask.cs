using Android.Content;
using Android.Graphics;
using Android.OS;
using TelroZa.Core.Services.Interfaces;

namespace DroidLib
{
    /// <summary>
    /// Loads a picture chosen in the gallery off the main thread, compresses it as the camera path
    /// does (JPEG, quality 50) and hands the bytes to the callback on the main thread. A picture
    /// that cannot be read gives an empty array.
    /// </summary>
    public class BitmapWorkerTask : AsyncTask<int, int, byte[]>
    {
        private readonly ContentResolver contentResolver;
        private readonly Android.Net.Uri uri;
        private readonly OnPhotoCallback callback;

        public BitmapWorkerTask(ContentResolver contentResolver, Android.Net.Uri uri, OnPhotoCallback callback)
        {
            this.contentResolver = contentResolver;
            this.uri = uri;
            this.callback = callback;
        }

        protected override byte[] RunInBackground(params int[] orientation)
        {
            try
            {
                using (var input = contentResolver.OpenInputStream(uri))
                {
                    Bitmap bitmap = BitmapFactory.DecodeStream(input);
                    if (bitmap == null)
                    {
                        return new byte[0];
                    }
                    using (var output = new System.IO.MemoryStream())
                    {
                        bitmap.Compress(Bitmap.CompressFormat.Jpeg, 50, output);
                        return output.ToArray();
                    }
                }
            }
            catch (Java.IO.IOException)
            {
                return new byte[0];
            }
        }

        protected override void OnPostExecute(byte[] result)
        {
            callback?.Invoke(result);
        }
    }
}
