/*
 * Launches the camera or a gallery picker from the current Forms activity and returns the chosen
 * image to a stored OnPhotoCallback as JPEG bytes. CameraMedia and GalleryMedia store the callback
 * and start an activity with their own request code. The result comes back through
 * ActivityCompleted, which the constructor subscribes to the main activity's OnActivityCompleted
 * delegate. Camera photos are read from AppClass._file, downscaled with BitmapHelpers and
 * compressed, while gallery picks go to a BitmapWorkerTask with their orientation. Only one
 * callback is held, so a later request replaces a pending one.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Shared;
using Java.Net;
using Xamarin.Forms;
using Javax.Crypto;
using Bitmap = Android.Graphics.Bitmap;
using Java.IO;
using System;
using System.IO;
using System.Linq;
using Application = Android.App.Application;
using Environment = System.Environment;

namespace DroidLib
{
    public class Android_dependency : Activity
                                       , ICameraGallery
    {

        #region Camera Code

        const int CameraRequestCode = 1010;
        const int GalleryRequestCode = 1020;

        /// <summary>
        /// Null until CameraMedia or GalleryMedia runs; in that case the camera branch's ?.Invoke
        /// skips the call.
        /// </summary>
        OnPhotoCallback cameraCallback = null;

        public Android_dependency()
        {
            // BMMainActivity.Instance must already be set when this object is built, or this line
            // throws. Each instance adds its own handler.
            BMMainActivity.Instance.OnActivityCompleted += ActivityCompleted;
        }

        public void ActivityCompleted(int requestCode, Result resultCode, Intent data)
        {
            // Any result other than Canceled gets past this check. The camera branch does not
            // require Ok, but the gallery branch does.
            if (resultCode != Result.Canceled)
            {
                var activity = (Activity)Forms.Context;
                if (requestCode == CameraRequestCode)
                {
                    var mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);
                    var contentUri = Android.Net.Uri.FromFile(AppClass._file);
                    mediaScanIntent.SetData(contentUri);
                    activity.SendBroadcast(mediaScanIntent);

                    // The screen width is used for both bounds. On a 1080-pixel-wide screen, the
                    // photo's sample size is chosen against a 1080 by 1080 box.
                    int height = activity.Resources.DisplayMetrics.WidthPixels;
                    AppClass.bitmap = BitmapHelpers.LoadAndResizeBitmap(AppClass._file.Path, height, height);
                    // Stays empty when decoding fails, so the callback then gets a zero-length
                    // array rather than null.
                    byte[] bitmapData = new byte[0];
                    if (AppClass.bitmap != null)
                    {
                        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
                        {
                            AppClass.bitmap.Compress(Bitmap.CompressFormat.Jpeg, 50, stream);
                            bitmapData = stream.ToArray();
                        }
                        // Cleared after compressing at quality 50, so the forced collection below
                        // can reclaim the bitmap.
                        AppClass.bitmap = null;
                    }

                    System.GC.Collect();

                    cameraCallback?.Invoke(bitmapData);
                }
                else if (requestCode == GalleryRequestCode && resultCode == Result.Ok)
                {
                    // An Ok result with no data URI is ignored, and no callback is made.
                    if (data?.Data != null)
                    {
                        Android.Net.Uri uri = data.Data;
                        // This is -1 when the orientation query doesn't return exactly one row,
                        // and it becomes the task's execute argument.
                        int orientationColumnIndex = getOrientation(uri);
                        BitmapWorkerTask task = new BitmapWorkerTask(activity.ContentResolver, uri, cameraCallback);
                        task.Execute(orientationColumnIndex);
                    }
                }
            }
        }

        public int getOrientation(Android.Net.Uri photoUri)
        {

            Android.Database.ICursor cursor = ((Activity)Forms.Context).Application.ApplicationContext.ContentResolver.Query(
                photoUri, new[] { "orientation" }, null, null, null);

            if (cursor.Count != 1)
            {
                return -1;
            }

            cursor.MoveToFirst();
            return cursor.GetInt(0);
        }

        /// <summary>
        /// Returns JPEG bytes at quality 20. When both bounds are positive, it reads only the size
        /// first, picks a sample size, then decodes again. Otherwise it decodes at full size.
        /// </summary>
        public byte[] CompressResizeBitmap(System.IO.Stream stream, int width = 0, int height = 0)
        {
            Bitmap imageBitMap;

            if (width > 0 && height > 0)
            {
                //setting inJustDecodeBounds property to true while decoding 
                //avoids memory allocation, returning null for the bitmap object but setting 
                //outWidth, outHeight and outMimeType
                BitmapFactory.Options options = new BitmapFactory.Options()
                {
                    InJustDecodeBounds = true
                };

                BitmapFactory.DecodeStream(stream, null, options);

                int imageHeight = options.OutHeight;
                int imageWidth = options.OutWidth;
                var inSampleSize = 1;

                if (imageHeight > height || imageWidth > width)
                {
                    // The smaller side is divided by its own bound. For example, a 4000 by 3000
                    // image with 1000 by 1000 bounds gives 3000 / 1000 = 3.
                    inSampleSize = imageWidth > imageHeight
                        ? imageHeight / height
                        : imageWidth / width;
                }

                options.InSampleSize = inSampleSize;
                options.InJustDecodeBounds = false;

                // The bounds pass has already read the stream, so it is rewound before the real
                // decode when seeking is possible.
                if (stream.CanSeek)
                {
                    stream.Position = 0;
                }

                imageBitMap = BitmapFactory.DecodeStream(stream, null, options);
            }
            else
            {
                imageBitMap = BitmapFactory.DecodeStream(stream);
            }

            using (System.IO.MemoryStream memstream = new System.IO.MemoryStream())
            {
                imageBitMap.Compress(Bitmap.CompressFormat.Jpeg, 20, memstream);
                return memstream.ToArray();
            }
        }

        public void CameraMedia(OnPhotoCallback callback)
        {
            cameraCallback = callback;

            // storage of picture start 
            AppClass._dir = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures), "JALRERIX TelroZa");
            if (!AppClass._dir.Exists())
            {
                AppClass._dir.Mkdirs();
            }
            // storage of picture End


            var intent = new Intent(MediaStore.ActionImageCapture);
            // A GUID in the name gives each capture its own file. ActivityCompleted later reads
            // the photo from AppClass._file.
            AppClass._file = new Java.IO.File(AppClass._dir, $"myPhoto_{Guid.NewGuid()}" + ".jpg");
            intent.PutExtra(MediaStore.ExtraOutput, Android.Net.Uri.FromFile(AppClass._file));

            StrictMode.SetVmPolicy(new StrictMode.VmPolicy.Builder().Build());

            ((Activity)Forms.Context).StartActivityForResult(intent, CameraRequestCode);
        }

        public void GalleryMedia(OnPhotoCallback callback)
        {
            cameraCallback = callback;
            var intent = new Intent();
            intent.SetType("image/*");
            intent.SetAction(Intent.ActionGetContent);
            ((Activity)Forms.Context).StartActivityForResult(Intent.CreateChooser(intent, "Select photo"), GalleryRequestCode);
        }

        #endregion
    }

    public static class BitmapHelpers
    {
        /// <summary>
        /// Uses the same two-pass decode and sample-size rule as CompressResizeBitmap, but reads
        /// from a file path. For example, a 3000 by 4000 portrait with 1080 by 1080 bounds gives
        /// 3000 / 1080 = 2.
        /// </summary>
        public static Bitmap LoadAndResizeBitmap(this string fileName, int width, int height)
        {
            //setting inJustDecodeBounds property to true while decoding 
            //avoids memory allocation, returning null for the bitmap object but setting 
            //outWidth, outHeight and outMimeType
            BitmapFactory.Options options = new BitmapFactory.Options
            {
                InJustDecodeBounds = true
            };

            BitmapFactory.DecodeFile(fileName, options);

            int imageHeight = options.OutHeight;
            int imageWidth = options.OutWidth;

            var inSampleSize = 1;

            if (imageHeight > height || imageWidth > width)
            {
                inSampleSize = imageWidth > imageHeight
                    ? imageHeight / height
                    : imageWidth / width;
            }

            options.InSampleSize = inSampleSize;

            options.InJustDecodeBounds = false;

            return BitmapFactory.DecodeFile(fileName, options);
        }
    }
}
