// Stands in for Android.OS.StrictMode. Nothing here checks the VM, so setting a policy only
// records it.
namespace Android.OS
{
    public static class StrictMode
    {
        internal static VmPolicy CurrentVmPolicy { get; private set; }

        public static void SetVmPolicy(VmPolicy policy)
        {
            CurrentVmPolicy = policy;
        }

        public sealed class VmPolicy : Java.Lang.Object
        {
            VmPolicy()
            {
            }

            public sealed class Builder : Java.Lang.Object
            {
                public VmPolicy Build()
                {
                    return new VmPolicy();
                }
            }
        }
    }
}
