// Stands in for Android.App.Activity: the screen the app runs in, with its window and action bar.
// Starting another activity prints its intent on the console (no other app is there to answer).
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Activity : Context
    {
        Window window;

        public Application Application
        {
            get { return Application.Instance; }
        }

        public ActionBar ActionBar { get; } = new ActionBar();

        public Window Window
        {
            get { return window ?? (window = new Window(this)); }
        }

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            MainLoop.Print("[start activity for result " + requestCode + "] " + intent);
        }

        /// <summary>Nothing is drawn, so the theme changes nothing.</summary>
        public virtual void SetTheme(int resid)
        {
        }
    }
}
