// Stands in for Android.Content.ContentResolver. No content provider (media store, gallery)
// exists on this machine, so every query answers with an empty cursor.
using Android.Database;

namespace Android.Content
{
    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();

        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            return new EmptyCursor();
        }

        /// <summary>Only file URIs have content here; they open the file.</summary>
        public System.IO.Stream OpenInputStream(Android.Net.Uri uri)
        {
            string text = uri.ToString();
            if (!text.StartsWith("file://"))
            {
                throw new Java.IO.IOException("No content provider for " + text);
            }
            return System.IO.File.OpenRead(text.Substring("file://".Length));
        }

        sealed class EmptyCursor : Java.Lang.Object, ICursor
        {
            public int Count
            {
                get { return 0; }
            }

            public bool MoveToFirst()
            {
                return false;
            }

            public int GetInt(int columnIndex)
            {
                throw new System.IndexOutOfRangeException("The cursor has no rows.");
            }
        }
    }
}
