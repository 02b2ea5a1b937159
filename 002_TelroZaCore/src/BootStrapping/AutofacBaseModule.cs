/*
 * Base Autofac module that keeps the ContainerBuilder passed to Load so subclasses can use the
 * Register helpers. These register a type, optionally under an interface, as a singleton when
 * asked and otherwise as a new instance per resolve.
 */
using Autofac;

namespace TelroZa.Core.BootStrapping
{
    public class AutofacBaseModule : Module
    {
        private ContainerBuilder builder;

        protected virtual void Register<TInterface, TClass>(Lifetime singleInstance = Lifetime.Transient)
            where TInterface : class
            where TClass : class
        {
            var reg = builder.RegisterType<TClass>().As<TInterface>();
            if (singleInstance == Lifetime.SingleInstance)
                reg.SingleInstance();
        }

        protected virtual void Register<TClass>(Lifetime singleInstance = Lifetime.Transient)
            where TClass : class
        {
            var reg = builder.RegisterType<TClass>();
            if (singleInstance == Lifetime.SingleInstance)
                reg.SingleInstance();
        }

        protected override void Load(ContainerBuilder builder)
        {
            // Subclasses must call base.Load before any Register call; until then builder is null.
            this.builder = builder;            
        }



		protected enum Lifetime
        {
            SingleInstance,
            Transient
        }
    }
}
