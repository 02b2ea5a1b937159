// Stands in for Java.IO.IOException (java.io.IOException).
namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message)
            : base(message)
        {
        }
    }
}
