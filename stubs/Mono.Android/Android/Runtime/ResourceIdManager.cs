// Stands in for Android.Runtime.ResourceIdManager, which the generated Resource designer files
// call. The ids in those files are the final ones here, so there is nothing to update.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
