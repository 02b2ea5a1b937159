// Stands in for Xamarin.Forms.Forms of Xamarin.Forms.Platform.Android: Init readies Xamarin.Forms
// to run off-device, with the console platform services (a single-thread main loop), the device
// idiom (Phone, or Tablet when TELROZA_IDIOM=Tablet) and the system styles.
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>The activity given to Init.</summary>
        public static Context Context { get; private set; }

        /// <summary>The calling thread becomes the main thread.</summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            // Android always has the app's personal folder (SpecialFolder.Personal, here $HOME/Documents).
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal, System.Environment.SpecialFolderOption.Create);
            MainLoop.Adopt();
            Device.PlatformServices = new ConsolePlatformServices();
            Device.Info = new ConsoleDeviceInfo();
            Device.SetIdiom(HostSettings.IsTablet ? TargetIdiom.Tablet : TargetIdiom.Phone);
            Device.SetFlags(new string[0]);
            DependencyService.Register<ISystemResourcesProvider, ConsoleSystemResources>();
        }
    }
}
