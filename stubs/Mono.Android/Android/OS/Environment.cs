// Stands in for Android.OS.Environment: the shared ("external") storage is the folder sdcard in
// the app's data folder.
using System.IO;
using Android.App;

namespace Android.OS
{
    public static class Environment
    {
        public const string DirectoryPictures = "Pictures";

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            return new Java.IO.File(Path.Combine(HostSettings.DataFolder, "sdcard", type));
        }
    }
}
