// Stands in for Android.Views.ViewTreeObserver: the global layout event, raised when the window's
// layout changes. The console screen is laid out once and never changes size.
using System;

namespace Android.Views
{
    public class ViewTreeObserver : Java.Lang.Object
    {
        public event EventHandler GlobalLayout;
    }
}
