/*
 * Android bootstrapper that runs the base container setup, then adds this app's Android module and
 * the DroidLib module to the container.
 */
using TelroZa.Bootstrapping;
using Xamarin.Forms;

namespace TelroZa.Droid.BootStrapping
{
    public class BootstrapperDroid : Bootstrapper
    {
        public BootstrapperDroid()
            : base()
        {
        }

        public BootstrapperDroid(Application application)
            : base(application)
        {
        }

        protected override void ConfigureContainer()
        {
            base.ConfigureContainer();
            RegisterModule<AutofacDroidModule>();
            RegisterModule<global::DroidLib.BootStrapping.AutofacDroidLibModule>();
        }
    }
}
