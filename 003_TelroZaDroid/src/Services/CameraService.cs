using DroidLib;
using System.IO;
using TelroZa.Core.Services.Interfaces;

namespace TelroZa.Droid.Services
{
    /// <summary>
    /// Camera and gallery through DroidLib's Android_dependency, which starts the camera or
    /// gallery activity and gets its result from MainActivity's OnActivityResult.
    /// </summary>
    public class CameraService : ICameraGallery
    {
        readonly Android_dependency dependency;

        /// <summary>
        /// Needs BMMainActivity.Instance, so it is built once the activity runs.
        /// </summary>
        public CameraService()
        {
            dependency = new Android_dependency();
        }

        public void CameraMedia(OnPhotoCallback callback)
        {
            dependency.CameraMedia(callback);
        }

        public void GalleryMedia(OnPhotoCallback callback)
        {
            dependency.GalleryMedia(callback);
        }

        public byte[] CompressResizeBitmap(Stream stream, int width = 0, int height = 0)
        {
            return dependency.CompressResizeBitmap(stream, width, height);
        }
    }
}
