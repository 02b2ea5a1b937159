// Stands in for Javax.Crypto (javax.crypto). 001's Android_dependency only imports the
// namespace; this type is here so the using binds.
namespace Javax.Crypto
{
    public class Cipher : Java.Lang.Object
    {
    }
}
