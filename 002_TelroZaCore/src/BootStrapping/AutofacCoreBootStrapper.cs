/*
 * Wraps a built Autofac container in a service locator and installs it as the global
 * CommonServiceLocator provider.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;

namespace TelroZa.Core.BootStrapping
{
    public abstract class AutofacCoreBootStrapper
    {
        protected virtual void ConfigureApplication(IContainer container)
        {
            var locator = new AutofacServiceLocator(container);
            ServiceLocator.SetLocatorProvider(() => locator);
        }
    }
}
