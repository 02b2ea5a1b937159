// Stands in for Java.Text (java.text). 001's AppClass only imports the namespace; this type is
// here so the using binds.
namespace Java.Text
{
    public class SimpleDateFormat : Java.Lang.Object
    {
    }
}
