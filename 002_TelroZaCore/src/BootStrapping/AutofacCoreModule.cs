/*
 * Registers the app's services, view models, tests and device communication classes with Autofac
 * through the base module's helpers. The helpers work only after base.Load has stored the builder.
 * In Autofac, the later of two registrations for the same service wins, and each registration is
 * its own component. So a class registered once per interface gets a separate instance per
 * registration, while one RegisterType call exposing several services shares a single instance
 * among them.
 */
using Autofac;

using TelroZa.Core.Services;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.ViewModels;
using TelroZa.Core.ViewModels.Interfaces;
using TelroZa.Core.Settings;
using TelroZa.Core.Helpers;
using TelroZa.Core.InspectionTest;
using TelroZa.Core.Communication;
using TelroZa.Core.Communication.OBD;
using TelroZa.Core.Models;
using TelroZa.Core.InspectionTest.Braketest;
using TelroZa.Core.ViewModels.Settings;
using TelroZa.Core.ViewModels.OBD;
using TelroZa.Core.ViewModels.HeadlightTest;
using TelroZa.Core.ViewModels.TyreTest;

namespace TelroZa.Core.BootStrapping
{
	public class AutofacCoreModule : AutofacBaseModule
	{
		protected override void Load(ContainerBuilder builder)
		{
			// Must run first, because it stores the builder that the Register helpers write to.
			base.Load(builder);

			// One SQLiteDataService is shared by every consumer of IDataService.
			Register<IDataService, SQLiteDataService>(Lifetime.SingleInstance);
			// The app control is made by the bootstrapper after the container; the station host is
			// built on it, one for the app (CoreControl.ConnectToPC takes the same one).
			builder.Register(c => AppControl.CoreControl.appControl).As<AppControl.CoreControl>().As<AppControl.Interfaces.ITAppControl>().ExternallyOwned();
			Register<Communication.Interfaces.ICommunicationHost, CommunicationHost>(Lifetime.SingleInstance);

			Register<IOverviewResultsViewModel, OverviewResultsViewModel>();
			Register<IInspectionResultViewModel, InspectionResultViewModel>();
			Register<LoginViewModel>(Lifetime.SingleInstance);
			Register<IUserLoginViewModel, UserLoginViewModel>();
			
			Register<IVisualInspectionViewModel, VisualInspectionViewModel>();
			Register<IVIFieldViewModel, VIFieldViewModel>();
			Register<IVIFaultViewModel, VIFaultViewModel>();

			Register<IX200BrakeTestViewModel, X200BrakeTestViewModel>();
			Register<IX200BrakeTestViewModel2, X200BrakeTestViewModel2>();
			Register<IX210BrakeTestViewModel, X210BrakeTestViewModel>();
			Register<SuspensionViewModel>(Lifetime.SingleInstance);
			// One registration sits behind three services, so the main page and both interface
			// views resolve to the same singleton.
			builder.RegisterType<MainPageViewModel>()
				.As<MainPageViewModel>()
				.As<IMainPagePhoneViewModel>()
				.As<ITestSelectionPageViewModel>()
				.SingleInstance();

			Register<IEmissionQueryViewModel, EmissionQueryViewModel>();
			Register<ISmokeViewModel, SmokeViewModel>(Lifetime.SingleInstance);
			Register<IGasViewModel, GasViewModel>(Lifetime.SingleInstance);

			Register<IAddVehicleViewModel, AddVehicleViewModel>();
			Register<IRenameBTTesterViewModel, RenameBTTesterViewModel>(Lifetime.SingleInstance);

			// Transient is already the default, so this explicit argument changes nothing.
			Register<IX010AddressViewModel, X010AddressViewModel>(Lifetime.Transient);
			Register<TintViewModel>(Lifetime.SingleInstance);
			Register<InspectionTest.TintTest>(Lifetime.SingleInstance);
			Register<OBDTest>(Lifetime.SingleInstance);

			Register<TachoViewModel>(Lifetime.SingleInstance);
			Register<TachographTest>(Lifetime.SingleInstance);
			Register<CommAutoLight>(Lifetime.SingleInstance);
			Register<ConnAutoLight>(Lifetime.SingleInstance);

			Register<OBDBrowseViewModel>(Lifetime.Transient);
			Register<OBFCMViewModel>(Lifetime.Transient);

			Register<SettingsBaseViewModel>(Lifetime.SingleInstance);
			Register<GeneralSettingsViewModel>(Lifetime.SingleInstance);
			Register<TesterSettingsViewModel>(Lifetime.SingleInstance);
			Register<BraketestSettingsViewModel>(Lifetime.SingleInstance);
			Register<InspectionSettingsViewModel>(Lifetime.SingleInstance);
			Register<AppearanceSettingsViewModel>(Lifetime.SingleInstance);
			Register<BraketestPanelSettingsViewModel>(Lifetime.Transient);
			Register<BraketestPrintUDFSettingsViewModel>(Lifetime.Transient);
			Register<AboutPageViewModel>(Lifetime.Transient);
			Register<TestSettingsViewModel>(Lifetime.SingleInstance);

			Register<MDO2Bluetooth>(Lifetime.SingleInstance);
			Register<CommCAP4350OBD>(Lifetime.SingleInstance);

			builder.RegisterType<HeadlightViewModel>()
				.As<IHeadlightViewModel>()
				.As<IHeadlightAngleViewModel>()
				.As<IHeadlightIntensityViewModel>()
				.As<IHeadlightSpecViewModel>()
				.As<IHeadlightResultViewModel>()
				.SingleInstance();

			// The interface registration is transient while the class's own registration is a
			// singleton. So resolving ISpeedometerViewModel gives a fresh SpeedTestViewModel each
			// time, never the shared one. The same split holds for noise below.
			Register<ISpeedometerViewModel, SpeedTestViewModel>();
			Register<SpeedTestViewModel>(Lifetime.SingleInstance);
			Register<SpeedTestTargetViewModel>(Lifetime.SingleInstance);
			Register<INoiseViewModel, NoiseTestViewModel>();
			Register<NoiseTestViewModel>(Lifetime.SingleInstance);

			// These self-registrations are separate from the interface registrations above, and
			// each resolve gives a new instance.
			Register<X200BrakeTestViewModel>(Lifetime.Transient);
			Register<X210BrakeTestViewModel>(Lifetime.Transient);
			Register<X010BrakeTestViewModel>(Lifetime.Transient);

			Register<X010ButtonSettingsViewModel>(Lifetime.Transient);
			Register<X200ButtonSettingsViewModel>(Lifetime.Transient);

			Register<LicenseViewModel>(Lifetime.SingleInstance);
			// Resolved by class, AddVehicleViewModel is a singleton, unlike the transient
			// IAddVehicleViewModel registration above.
			Register<AddVehicleViewModel>(Lifetime.SingleInstance);
			Register<UserSelectionViewModel>(Lifetime.SingleInstance);
			Register<BrakeTesterSelectionViewModel>(Lifetime.SingleInstance);

			Register<TyreTreadBase>(Lifetime.SingleInstance);
			Register<TyreHandheldMainViewModel>(Lifetime.SingleInstance);
			Register<TyreHandheldScanViewModel>(Lifetime.SingleInstance);
			Register<TyreInGroundMainViewModel>(Lifetime.SingleInstance);
			Register<TyreInGroundScanViewModel>(Lifetime.SingleInstance);
			Register<TyreloadManualTypeInViewModel>(Lifetime.SingleInstance);
			Register<TyreTreadWearManualTypeInViewModel>(Lifetime.SingleInstance);
			Register<TyrePressureManualTypeInViewModel>(Lifetime.SingleInstance);
			Register<TyreHandheldSetupViewModel>(Lifetime.SingleInstance);

			Register<SubProductViewModel>();

			Register<PrintViewModelX010>(Lifetime.SingleInstance);
			Register<PrintViewModelX200>(Lifetime.SingleInstance);
			Register<PrintViewModelSpeed>(Lifetime.Transient);

			// The combined registration below comes last, so LogViewModel and ILogDetailViewModel
			// both resolve to its one shared instance. The two earlier registrations only appear
			// when all registrations are resolved as a collection.
			Register<LogViewModel>(Lifetime.SingleInstance);
			Register<ILogDetailViewModel, LogViewModel>(Lifetime.SingleInstance);
			builder.RegisterType<LogViewModel>()
				.As<LogViewModel>()
				.As<ILogDetailViewModel>()
				.SingleInstance();
			Register<CommunicationLog>(Lifetime.SingleInstance);

			// These are three separate singleton registrations, so IStationSettings,
			// IOBFCMSettings and TSettings each resolve to a different TSettings instance.
			Register<IStationSettings, TSettings>(Lifetime.SingleInstance);
			Register<IOBFCMSettings, TSettings>(Lifetime.SingleInstance);
			Register<TSettings>(Lifetime.SingleInstance);

			Register<LanguageManager>(Lifetime.SingleInstance);

			// Only X010RealtimeBase is exposed; X010Realtime is not registered as itself, so
			// consumers must ask for the base type.
			Register<X010RealtimeBase, X010Realtime>(Lifetime.SingleInstance);
			Register<BrakeTestHelper>();
			Register<ShareOptionsViewModel>();
			Register<ShareOptions>();
			Register<MessageBroker>(Lifetime.SingleInstance);

			Register<BrakeTestConfigViewModel>();
			Register<LicenseValidation>(Lifetime.SingleInstance);

			Register<CommBrakeTesterLAN>(Lifetime.SingleInstance);
			Register<CommBrakeTesterLAN2>(Lifetime.SingleInstance);
		}
	}
}
