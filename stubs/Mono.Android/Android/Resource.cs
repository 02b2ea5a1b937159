// Stands in for Android.Resource, the ids of the resources Android itself provides (android.R).
namespace Android
{
    public sealed class Resource
    {
        public sealed class Color
        {
            public const int Transparent = 17170445;
        }
    }
}
