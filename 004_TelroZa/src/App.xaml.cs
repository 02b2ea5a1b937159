using TelroZa.BootStrapping;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelroZa
{
    /// <summary>
    /// The application: its resources hold the accent colour and the converters that the pages
    /// look up by key, and the bootstrapper it is given builds the container and sets the main
    /// page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public App(AutofacBootstrapper bootstrapper)
        {
            // The resources must be loaded before the bootstrapper runs, since it reads the accent
            // colour when it sets the main page.
            InitializeComponent();

            bootstrapper.Initialize(this);
            bootstrapper.Run();
        }
    }
}
