// Stands in for Xamarin.Forms.Platform.Android.FormsApplicationActivity, the activity that hosts
// a Xamarin.Forms application. LoadApplication hands the application to the console renderer
// (ConsoleHost), which shows it once the main loop runs.
using Android.App;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsApplicationActivity : Activity
    {
        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            ConsoleHost.Load(application);
        }
    }
}
