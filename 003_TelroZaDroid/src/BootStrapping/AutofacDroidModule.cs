/*
 * Registers the Android implementations of the shared service interfaces in the Autofac container,
 * on top of the registrations made by the base module. Most services are single instances shared
 * by every consumer. The LAN network interfaces and the Moxa and LAN TCP connections are built
 * anew for each resolve. UDPSocketInterfaceDroid takes an ILanManager in its constructor, which
 * resolves to the BMWiFiManager singleton registered here.
 */
using Android.Net.Wifi;
using Autofac;
using Android.Text.Format;
using TelroZa.Core.BootStrapping;
using TelroZa.Core.Communication;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Interfaces;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Droid.BroadcastReceivers;
using TelroZa.Droid.Communication;
using TelroZa.Droid.Permissions;
using TelroZa.Droid.Services;
using TelroZa.Interfaces;
using System.Collections.Generic;
using AndroidApp = Android.App.Application;

namespace TelroZa.Droid.BootStrapping
{
    public class AutofacDroidModule : AutofacBaseModule
    {
        protected override void Load(Autofac.ContainerBuilder builder)
        {
            // Runs the base registrations first. With Autofac the last registration of a service
            // wins, so the Android ones below take precedence over any base ones for the same
            // interface.
            base.Load(builder);

            // One concrete type backs two services. INetworkUDP gets a single shared socket
            // object, while INetworkUDPLAN has no lifetime set, so each resolve creates a separate
            // instance with its own sockets.
            builder.RegisterType<UDPSocketInterfaceDroid>().As<INetworkUDP>().SingleInstance();
            builder.RegisterType<UDPSocketInterfaceDroid>().As<INetworkUDPLAN>();

            builder.RegisterType<TCPClientInterfaceDroid>().As<INetworkTCP>().SingleInstance();
            builder.RegisterType<TCPClientInterfaceDroid>().As<INetworkTCPLAN>();

            builder.RegisterType<ConnUDPDroid>().As<IConnectionUDP>().SingleInstance();
            builder.RegisterType<ConnUDPLAN>().As<IConnectionUDPLAN>().SingleInstance();

            // TypedParameter matches constructor parameters by type, so these values are offered
            // to the constructor's string parameters. With no SingleInstance, each resolve gives a
            // new connection object.
            builder.RegisterType<MoxaTCP>().As<IConnectionMoxaTCP>().WithParameters(new List<Autofac.Core.Parameter>
            {
                new Autofac.TypedParameter(typeof(string), "deviceName"),
                new Autofac.TypedParameter(typeof(string), "ipAddress"),
            });
            builder.RegisterType<ConnTCPLAN>().As<IConnectionTCPLAN>().WithParameters(new List<Autofac.Core.Parameter> 
            { 
                new Autofac.TypedParameter(typeof(string), "deviceName"),
                new Autofac.TypedParameter(typeof(string), "SRNo"),
            });

            builder.RegisterType<SettingsDroid>().As<ISettings>().SingleInstance();

            builder.RegisterType<BMWiFiManager>().As<ILanManager>().SingleInstance();

            //Services
            builder.RegisterType<AudioService>().As<IAudio>().SingleInstance();
            builder.RegisterType<ToolBarDroidService>().As<IToolbarService>().SingleInstance();
            builder.RegisterType<CameraService>().As<ICameraGallery>().SingleInstance();
            builder.RegisterType<AutoLightService>().As<IAutoLight>().SingleInstance();
            builder.RegisterType<PrintServiceDroid>().As<IPrintService>().SingleInstance();
            builder.RegisterType<SoftwareKeyboardService>().As<ISoftwareKeyboardService>().SingleInstance();
            builder.RegisterType<NativePropertyService>().As<INativePropertyService>().SingleInstance();
            builder.RegisterType<PermissionService>().As<IPermissionService>().SingleInstance();
        }
    }
}
