// Stands in for Java.Nio.Channels (java.nio.channels). 001's BluetoothAndroid only imports the
// namespace; this type is here so the using binds.
namespace Java.Nio.Channels
{
    public interface IChannel
    {
    }
}
