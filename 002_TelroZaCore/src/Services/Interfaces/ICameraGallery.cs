using System.IO;


namespace TelroZa.Core.Services.Interfaces
{
    /// <summary>
    /// The image arrives as raw bytes through a callback rather than a returned value, so it may
    /// come back after the call returns.
    /// </summary>
    public delegate void OnPhotoCallback(byte[] image);

    public interface ICameraGallery
    {
        /// <summary>
        /// How to use:
        /// App.CameraGallery.CameraMedia( (b) => {
        ///     });
        /// </summary>
        void CameraMedia(OnPhotoCallback callback);

        /// <summary>
        /// Same callback contract as CameraMedia, with the image picked from the gallery.
        /// </summary>
        void GalleryMedia(OnPhotoCallback callback);

        /// <summary>
        /// Returns a compressed Base64 image.
        /// </summary>
        /// <param name="width">No resizing if width is 0</param>
        /// <param name="height">No resizing if height is 0</param>
        byte[] CompressResizeBitmap(Stream stream, int width = 0, int height = 0);
    }
}
