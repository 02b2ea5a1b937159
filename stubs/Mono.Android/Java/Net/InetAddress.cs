// Stands in for Java.Net (java.net). 001's Android_dependency only imports the namespace; this
// type is here so the using binds.
namespace Java.Net
{
    public class InetAddress : Java.Lang.Object
    {
    }
}
