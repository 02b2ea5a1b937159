// Stands in for Android.Graphics.Pdf. 001's ShareService only imports the namespace; this type
// is here so the using binds.
namespace Android.Graphics.Pdf
{
    public class PdfDocument : Java.Lang.Object
    {
    }
}
