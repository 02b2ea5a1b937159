/*
 * Builds the Autofac container with the core and XFLib modules, maps view models to their pages,
 * and then installs the main page on the Xamarin.Forms application, wrapped in a themed
 * NavigationPage. Subclasses supply only that main page, through GetMainPage. The application it
 * goes on must be given first, through the constructor or Initialize.
 */
using Autofac;
using TelroZa.BootStrapping;
using TelroZa.Core.BootStrapping;
using TelroZa.Core.ViewModels.OBD;
using TelroZa.Factories;
using TelroZa.Views;
using Xamarin.Forms;

namespace TelroZa.Bootstrapping
{
    public abstract class XFLibBootstrapper : AutofacBootstrapper
    {
        public XFLibBootstrapper() { }

        public XFLibBootstrapper(Application application)
        {
            this.application = application;
        }

        public virtual void Initialize(Application application)
        {
            this.application = application;
        }

        protected override void ConfigureContainer()
        {
            base.ConfigureContainer();
            RegisterModule<AutofacCoreModule>();
            RegisterModule<AutofacXFLibModule>();
        }

        protected override void RegisterViews(IViewFactory viewFactory)
        {
            // Only the phone idiom gets the phone page; every other idiom, tablet or not, gets the
            // tablet layout.
            if (Xamarin.Forms.Device.Idiom == Xamarin.Forms.TargetIdiom.Phone)
            {
                viewFactory.Register<OBFCMViewModel, OBFCMPagePhone>();
            }
            else
            {
                viewFactory.Register<OBFCMViewModel, OBFCMPageTablet>();
            }
            viewFactory.Register<OBDBrowseViewModel, OBDBrowsePage>();
        }

        protected override void ConfigureApplication(IContainer container)
        {
            base.ConfigureApplication(container);
            var viewFactory = container.Resolve<IViewFactory>();
            var NP = new NavigationPage(GetMainPage(viewFactory));
            // The bar colour is read from the running application's resource dictionary, and that
            // lookup throws if the ApplicationThemeAccentColor key is missing.
            NP.BarBackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["ApplicationThemeAccentColor"];
            NP.BarTextColor = Color.White;
            
            application.MainPage = NP;
        }

        protected abstract Page GetMainPage(IViewFactory viewFactory);
    }
}
