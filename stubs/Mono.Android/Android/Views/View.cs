// Stands in for Android.Views.View: a view's size and its tree observer. The console screen has
// no on-screen keyboard, so the visible part of a window is the whole of it.
using Android.Content;
using Android.Graphics;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public View RootView
        {
            get { return this; }
        }

        public int Height
        {
            get { return Context.Resources.DisplayMetrics.HeightPixels; }
        }

        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();

        public void GetWindowVisibleDisplayFrame(Rect outRect)
        {
            outRect.Set(0, 0, Context.Resources.DisplayMetrics.WidthPixels, Height);
        }
    }

    public enum GravityFlags
    {
        Center = 17
    }
}
