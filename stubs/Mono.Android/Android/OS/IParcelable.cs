// Stands in for Android.OS.IParcelable: an object an intent can carry as an extra.
namespace Android.OS
{
    public interface IParcelable
    {
    }
}
