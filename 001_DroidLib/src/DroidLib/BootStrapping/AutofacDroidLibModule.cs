/*
 * Registers the Android implementations of core service interfaces with Autofac, each as one
 * shared instance per container, on top of whatever the base module registers.
 */
using Autofac;
using CommonServiceLocator;
using DroidLib.Communication;
using DroidLib.Services;
using TelroZa.Core;
using TelroZa.Core.BootStrapping;
using TelroZa.Core.Communication;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Interfaces;
using TelroZa.Core.Models;
using TelroZa.Core.Services.Interfaces;
using System.Security.Cryptography.X509Certificates;

namespace DroidLib.BootStrapping
{
    public class AutofacDroidLibModule : AutofacBaseModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Base registrations go first. With Autofac the last registration of a service is its
            // default, so these types take precedence over any the base made for the same
            // interfaces.
            base.Load(builder);
            builder.RegisterType<Bluetooth>().As<IBluetooth>().SingleInstance();
            builder.RegisterType<ClipboardDroid>().As<IClipboard>().SingleInstance();
            builder.RegisterType<SystemManagement>().As<ISystemManagement>().SingleInstance();
            builder.RegisterType<SettingsMenuHandler>().As<ISettingsMenuHandler>().SingleInstance();
            builder.RegisterType<ShareService>().As<IShareService>().SingleInstance();
        }
    }
}
