/*
 * View model for the X010 car brake tester page in its X210 setup. Brake forces are read from the
 * X200 tester, while keypad commands go out over the X010 communication. Start binds both realtime
 * objects and lends the X010 guide command handler to the X200 tester. It also subscribes
 * ChangeScale to brake force changes with fixed thresholds.
 */
using TelroZa.Core.AppControl;
using TelroZa.Core.Helpers;
using TelroZa.Core.Interfaces;
using TelroZa.Core.InspectionTest.Braketest;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.Settings;
using TelroZa.Core.ViewModels.Interfaces;

namespace TelroZa.Core.ViewModels
{
    public class X210BrakeTestViewModel : BrakeTestViewModel, IX210BrakeTestViewModel
    {
        private IDataService dataService;
        private X010RealtimeBase x010RTBase;
        private X200RealtimeBase x200RTBase;
        public X010RealtimeBase X010RTBase
        {
            get { return x010RTBase; }
            set
            {
                if(x010RTBase != value)
                {
                    x010RTBase = value;
                    OnPropertyChanged(nameof(X010RTBase));
                }
            }
        }

        public X200RealtimeBase X200RTBase
        {
            get { return x200RTBase; }
            set
            {
                if(x200RTBase != value)
                {
                    x200RTBase = value;
                    OnPropertyChanged(nameof(X200RTBase));
                }
            }
        }

        private string irCommandImg;

        public X210BrakeTestViewModel(IDataService dataService, INavigationService navigationService, ISettingsMenuHandler settingsMenuHandler, TSettings settings, PrintViewModelX010 printViewModel)
            : base(navigationService, settingsMenuHandler, settings, printViewModel)
        {
            this.dataService = dataService;
            /* Commands */
            KeyPadPressedCommand = new RelayCommand<object>((p) => ExecuteKeyPadPressedCommand(p));

            /* Page info */
            PageTitle = "X010 _CarBrakeTester " + ((settings.CustomerIs(Customers.MOTUK)) ? "(MOT)" : "(ATL)");
        }

        /// <summary>
        /// The low scale needs both sides at or below the lower threshold; the high scale needs
        /// either side at or above the upper one. With 400 and 760, BfL 300 and BfR 500 match
        /// neither branch, so the current scale stays.
        /// </summary>
        public override void ChangeScale()
        {     
            if(X200RTBase.BfL <= X200RTBase.LowerBrakeForceThreshold && X200RTBase.BfR <= X200RTBase.LowerBrakeForceThreshold)
            {
                ScaleMaxValue = 8;
                UsingHighScale = false;
            }
            else if(X200RTBase.BfL >= X200RTBase.UpperBrakeForceThreshold || X200RTBase.BfR >= X200RTBase.UpperBrakeForceThreshold)
            {
                ScaleMaxValue = 16;
                UsingHighScale = true;
            }
        }

        protected override void BraketestActiveChange(bool running)
        {
            base.BraketestActiveChange(running);
            // Copies the X200 running flag onto the X010 realtime object so both report the same
            // test state.
            X010RTBase.BTRunning = X200RTBase.BTRunning;
        }
        protected override void ExecuteBraketestCommand(object _command)
        {
            // The cast throws if the parameter is not an X010_IR value. Nothing is logged here,
            // and no keypad buffer is kept.
            AppControl.X010.Communication.SendCommand((X010_IR)_command);
        }

        protected override void ExecuteQuickButtonSetupCommand()
        {
            LatestDialog = DialogType.QuickButtonSetup;
            if (!IsRunning)
            {
                // Opens the X010 button settings because the keypad commands here are X010
                // commands.
                navigationService.Navigate<X010ButtonSettingsViewModel>(); //<-- Guide setting page
            }
        }

        //Return the RT dataclass for x200
        protected override BraketestRealtime getRealTimeData() => x200RTBase;
        public override bool Start()
        {
            // The X200 tester is the main tester here. It is assigned before base.Start.
            brakeTest = AppControl.X200;

            if (base.Start())
            {
                // Only the X200 tester is started here; the X010 realtime object is read without
                // starting the X010 tester.
                AppControl.X200.Start();
                X010RTBase = AppControl.X010.GetRTX010();
                X200RTBase = AppControl.X200.GetRTX200();
                // Keypad guide commands for the X200 tester go to the handler owned by the X010
                // tester.
                brakeTest.GuideCommandHandler = AppControl.X010.GuideCommandHandler;
                //We want to change scales based on brake force values for X200, if its an X210
                X200RTBase.SubscribeOnBrakeForceChange(lowerThreshold: 400, upperThreshold: 760, ChangeScale);
                //Set initial values
                ChangeScale();
                return true;
            }
            return false;
        }

        public override void Stop()
        {
            base.Stop();
            // Stops both testers after the base stop, even though Start started only the X200.
            AppControl.X010.Stop();
            AppControl.X200.Stop();
        }

    }
}
