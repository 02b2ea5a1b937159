// Stands in for what an Android device is set up with: the app's package name, its data folder
// and the screen class. Read from the environment: TELROZA_DATA (data folder; default a folder
// TelroZa under the user's LocalApplicationData) and TELROZA_IDIOM (Tablet, else a phone).
using System;
using System.IO;

namespace Android.App
{
    internal static class HostSettings
    {
        internal const string PackageName = "com.telroza.droid";

        internal static string DataFolder
        {
            get
            {
                string folder = System.Environment.GetEnvironmentVariable("TELROZA_DATA");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "TelroZa");
                }
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        internal static bool IsTablet
        {
            get { return string.Equals(System.Environment.GetEnvironmentVariable("TELROZA_IDIOM"), "Tablet", StringComparison.OrdinalIgnoreCase); }
        }
    }
}
