// Stands in for Android.Content.ActivityFlags, the flags of an intent.
using System;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1
    }
}
