/*
 * Registers the storage and dialog services, three pages and the shared status object. Load does
 * not call base.Load, so this module does not add the registrations from AutofacModule.
 */
using Autofac;
using TelroZa.AppControl;
using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.BootStrapping;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.ViewModels.Interfaces;
using TelroZa.Services;
using TelroZa.Views;
using Xamarin.Forms;

namespace TelroZa.BootStrapping
{
    public class AutofacXFLibModule : AutofacModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Without SingleInstance, these services and the pages below get a new instance on
            // each resolve, which is the Autofac default.
            builder.RegisterType<StorageService                     >().As<IStorageService                      >();
            builder.RegisterType<DialogMessageService               >().As<IDialogMessageService                >();            
            // The pages are registered as their own types so they can be resolved by class.
            builder.RegisterType<OBDBrowsePage                      >();
            builder.RegisterType<OBFCMPagePhone                     >();
            builder.RegisterType<OBFCMPageTablet                    >();            
            // One shared status object, the one the bootstrapper gives CoreControl.
            builder.RegisterType<TAppStatus>().AsSelf().As<IAppStatus>().As<ITAppStatus>().SingleInstance();
        }
    }
}
