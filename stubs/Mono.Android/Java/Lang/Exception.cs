// Stands in for Java.Lang.Exception (java.lang.Exception).
namespace Java.Lang
{
    public class Exception : System.Exception
    {
        public Exception(string message)
            : base(message)
        {
        }
    }
}
