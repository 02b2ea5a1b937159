// Stands in for Android.App.Application: the one application object of the process.
using Android.Content;

namespace Android.App
{
    public class Application : Context
    {
        static Application instance;

        internal static Application Instance
        {
            get { return instance ?? (instance = new Application()); }
        }

        /// <summary>The application's context.</summary>
        public static Context Context
        {
            get { return Instance; }
        }
    }
}
