/*
 * Writes text or bytes to files in the app's personal folder and hands them to an email app
 * through a send intent. Every path comes from ProduceFullFilename, which points the shared
 * AppClass._dir at the personal folder, creates it when missing and appends the file name.
 * SendFile exposes the file as a FileProvider content URI rather than a file URI and lets the
 * receiving app read it.
 */
using Android.Content;
using Android.OS;
using Android.Provider;
using System.Threading.Tasks;
using TelroZa.Core.Models;
using TelroZa.Core.Services.Interfaces;
using System.IO;
using Android.Widget;
using AndroidX.Core.Content;
using Xamarin.Essentials;
using Android.Graphics.Pdf;
using static System.Net.Mime.MediaTypeNames;
using TelroZa.Core.Helpers;

namespace DroidLib.Services
{
    public class ShareService : IShareService
    {
        public void SendTextAttachment(string text, ShareOptions shareOptions)
        {
            string source = ProduceFullFilename(shareOptions);
            // Overwrites any existing file of that name before sharing it.
            File.WriteAllText(source, text);
            SendFile(source, shareOptions);
        }

        public async Task<string> WriteArrayToFile(byte[] data, string filename)
        {
            var filePath = ProduceFullFilename(filename);

            await File.WriteAllBytesAsync(filePath, data);

            return filePath;
        }

        /// <summary>
        /// On any read failure it returns false and leaves data as it was. On success data refers
        /// to a new array holding the whole file.
        /// </summary>
        public bool ReadArrayFromFile(ref byte[] data, string filename)
        {
            try
            {
                data = File.ReadAllBytes(ProduceFullFilename(filename));
            }
            catch
            {
                return false;
            }

            return true;
        }


        private string ProduceFullFilename(ShareOptions shareOptions)
        {
            string filename = shareOptions.FileName;

            // Only an exact empty string gets the default log file name.
            if (filename == "")
            {
                filename = "BMTelroZa.log";
            }

            return ProduceFullFilename(filename);
        }

        private string ProduceFullFilename(string filename)
        {
            // Rebuilt on every call and stored in the static AppClass field.
            AppClass._dir = new Java.IO.File(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal));
            if (!AppClass._dir.Exists())
            {
                AppClass._dir.Mkdirs();
            }

            // For example, a personal folder of /data/files and the name "a.log" give
            // /data/files/a.log. The name is used as given, separators included.
            string source = AppClass._dir.Path + "/" + filename;
            return source;
        }

        public void SendBinaryAttachment(byte[] buffer, ShareOptions shareOptions)
        {
            string source = ProduceFullFilename(shareOptions);
            File.WriteAllBytes(source, buffer);
            SendFile(source, shareOptions);
        }

        public void SendFile_XamarinEssentials(string filename, ShareOptions shareOptions)
        {
            // Fire and forget on the thread pool. The method returns before sharing starts, and
            // the caller never sees an exception from RequestAsync.
            _ = Task.Run(async () => 
            {
                await Xamarin.Essentials.Share.RequestAsync(new ShareFileRequest
                {
                    Title = shareOptions.Subject,
                    File = new Xamarin.Essentials.ShareFile(filename)
                });
            });
        }

        /// <summary>
        /// Share file with other apps.
        /// </summary>
        /// <param name="filename">File path and name.</param>
        public void SendFile(string filename, ShareOptions shareOptions)
        {
            var imageFile = new Java.IO.File(filename);

            var androidUri = Android.Net.Uri.FromFile(imageFile);

            // Use FileProvider for compatibility with Android 8.0 (SDK 26)
            Android.Net.Uri fileUri = FileProvider.GetUriForFile(BMMainActivity.Instance,
                                          BMMainActivity.Instance.ApplicationContext.PackageName + ".fileprovider",
                                          imageFile);

            // The intent carries the To and Cc addresses, each as a one-element array, a fixed
            // body text and the content URI built above. That URI's authority, the package name
            // plus ".fileprovider", must match a provider declared for the app, or GetUriForFile
            // throws.
            var emailIntent = new Intent(Android.Content.Intent.ActionSend);

            emailIntent.PutExtra(Intent.ExtraEmail, new string[] { shareOptions.ToEmail });
            emailIntent.PutExtra(Intent.ExtraCc, new string[] { shareOptions.CCEmail });
            emailIntent.PutExtra(Android.Content.Intent.ExtraSubject, shareOptions.Subject);
            emailIntent.PutExtra(Android.Content.Intent.ExtraText, "See attached file");
            emailIntent.PutExtra(Android.Content.Intent.ExtraStream, fileUri);
            // SetFlags replaces all flags with read permission alone, which lets the chosen app
            // open the content URI.
            emailIntent.SetFlags(ActivityFlags.GrantReadUriPermission);
            // The message/rfc822 type steers the chooser toward email apps.
            emailIntent.SetType("message/rfc822");

            // Installs a VM policy built with no checks enabled, replacing whatever policy was
            // active.
            StrictMode.SetVmPolicy(new StrictMode.VmPolicy.Builder().Build());

            // Started from the main activity's static instance, so that activity must exist.
            BMMainActivity.Instance.StartActivity(emailIntent);
        }

        void CopyFile(string source, string dest)
        {
            byte[] bytes = File.ReadAllBytes(source);
            File.WriteAllBytes(dest, bytes);
        }
    }
}
