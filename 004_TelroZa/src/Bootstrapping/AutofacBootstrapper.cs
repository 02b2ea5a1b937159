/*
 * Builds the Autofac container and starts the app in a fixed order: create the builder, let
 * ConfigureContainer add registrations, build, resolve the view factory, let the subclass map
 * views, then configure the application with the container. A subclass supplies RegisterViews and
 * can add modules by overriding ConfigureContainer.
 */
using Autofac;
using TelroZa.BootStrapping;
using TelroZa.Core.BootStrapping;
using TelroZa.Factories;
using Xamarin.Forms;

namespace TelroZa.BootStrapping
{
    public abstract class AutofacBootstrapper : AutofacCoreBootStrapper
    {
        /// <summary>
        /// Null until Run creates it, so RegisterModule works only from code that Run calls before
        /// Build.
        /// </summary>
        private ContainerBuilder containerBuilder;

        protected Application application;

        public AutofacBootstrapper() : base() { }
        public AutofacBootstrapper(Application application)
        {
            this.application = application;
        }

        public virtual void Initialize(Application application)
        {
            this.application = application;
        }

        /// <summary>
        /// This method initializes all the bootstrapping process.
        /// </summary>
        public void Run()
        {
            containerBuilder = new ContainerBuilder();
            ConfigureContainer();
            IContainer container = containerBuilder.Build();
            // Needs the IViewFactory registration that the base ConfigureContainer adds through
            // AutofacModule; an override that skips base would make this Resolve throw.
            IViewFactory iViewFactory = container.Resolve<IViewFactory>();
            RegisterViews(iViewFactory);
            ConfigureApplication(container);      
        }

        protected void RegisterModule<TClass>() where TClass : AutofacBaseModule, new()
        {
            containerBuilder.RegisterModule<TClass>();
        }

        protected abstract void RegisterViews(IViewFactory viewFactory);

        protected virtual void ConfigureContainer()
        {
            containerBuilder.RegisterModule<AutofacModule>();
        }

        void ConfigureContainer(ContainerBuilder builder)
        {
            builder.RegisterModule<AutofacModule>();
        }
    }
}
