/*
 * Copies a bundled Android asset into the app's local application data folder under a given name.
 * The copy happens only when that file is missing or overwrite is requested.
 */
using Android.App;
using System;
using System.IO;

namespace TelroZa.DroidLib
{
    public class FileAccessHelper
    {
        public static void CopyToLocalFilePath(string orgFilename, string destFilename, bool overwrite = false)
        {
            CopyDatabaseIfNotExists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), destFilename), orgFilename, overwrite);
        }

        static void CopyDatabaseIfNotExists(string dbPath, string filename, bool overwrite)
        {
            // The two conditions are combined without short-circuiting, with the same outcome.
            // FileMode.Create truncates any existing file.
            if (!File.Exists(dbPath) | overwrite)
            {
                using (BinaryReader br = new BinaryReader(Android.App.Application.Context.Assets.Open(filename)))
                {
                    using (BinaryWriter bw = new BinaryWriter(new FileStream(dbPath, FileMode.Create)))
                    {
                        byte[] buf = new byte[2048];
                        int len = 0;
                        // Copies in 2,048-byte chunks until Read returns zero at the end of the
                        // asset.
                        while ((len = br.Read(buf, 0, buf.Length)) > 0)
                        {
                            bw.Write(buf, 0, len);
                        }
                    }
                }
            }
        }
    }
}
