/*
 * Registers the navigation services as singletons, along with a delegate that finds the page
 * currently on screen.
 */
using Autofac;
using TelroZa.Core.BootStrapping;
using TelroZa.Factories;
using TelroZa.Interfaces;
using TelroZa.Services;
using TelroZa.Core.ViewModels.Interfaces;
using Xamarin.Forms;
using System;

namespace TelroZa.BootStrapping
{
    public class AutofacModule : AutofacBaseModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ViewFactory>().As<IViewFactory>().SingleInstance();
            builder.RegisterType<Navigator>().As<INavigator>().SingleInstance();
            // The lambda runs only on the first resolve, and the Navigation of whatever MainPage
            // exists at that moment is then cached for the life of the container.
            builder.Register<INavigation>(context => Application.Current.MainPage.Navigation).SingleInstance();
            // Each RegisterType call is a separate component, so INavigator and INavigationService
            // resolve to two separate Navigator instances.
            builder.RegisterType<Navigator>().As<INavigationService>().SingleInstance();
            builder.RegisterInstance(new Func<Xamarin.Forms.Page>(() =>
            {
                // Runs on every call: it takes the Detail of a MasterDetailPage, then the
                // CurrentPage of a page container such as a NavigationPage or TabbedPage,
                // unwrapping one level of each.
                Page page = Application.Current.MainPage is MasterDetailPage masterDetailPage
                                ? masterDetailPage.Detail
                                : Application.Current.MainPage;
                return page is IPageContainer<Page> pageContainer
                           ? pageContainer.CurrentPage
                           : page;
            }));
        }
    }
}
