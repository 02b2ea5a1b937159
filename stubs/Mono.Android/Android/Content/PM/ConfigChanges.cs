// Stands in for Android.Content.PM.ConfigChanges, the configuration changes an activity handles
// itself (ActivityAttribute.ConfigurationChanges).
using System;

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenLayout = 256,
        UiMode = 512,
        ScreenSize = 1024,
        SmallestScreenSize = 2048
    }
}
