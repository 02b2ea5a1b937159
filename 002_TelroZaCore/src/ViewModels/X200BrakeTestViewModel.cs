/*
 * View model for the X200 truck brake tester page. Start binds it to the X200 tester and its
 * realtime object. It then sets brake force thresholds for the current unit and picks the initial
 * scale. Every command is logged through the data service and kept in a three-entry history. One
 * exact sequence of commands also shows a warning dialog. Label font sizes come from the platform
 * and from whether the brake type icon is shown.
 */
using TelroZa.Core.AppControl;
using TelroZa.Core.Braketest;
using TelroZa.Core.InspectionTest.Braketest;
using TelroZa.Core.Models;
using TelroZa.Core.Services;
using TelroZa.Core.Helpers;
using TelroZa.Core.Interfaces;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.Settings;
using TelroZa.Core.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TelroZa.Core.ViewModels
{
    public class X200BrakeTestViewModel : BrakeTestViewModel, IX200BrakeTestViewModel
    {
        private IDataService dataService;
        private IDialogMessageService dialogMessageService;

        /// <summary>
        /// Set true by PRINTAX or PRINTTP and false by PRINTTOT or a confirmed exit.
        /// ExitWithWarning asks for confirmation only while it is true.
        /// </summary>
        private bool testInProgress;
        /// <summary>
        /// False whenever VisibleDisplay is false; otherwise it follows the X200 display kind in
        /// settings.
        /// </summary>
        public bool VisibleDisplay1 => VisibleDisplay ? AppControl.Settings.X200displayKind == X200displayKind.display1 : false;
        public bool VisibleDisplay2 => VisibleDisplay ? AppControl.Settings.X200displayKind == X200displayKind.display2 : false;

        private X200RealtimeBase x200RTBase;
        public X200RealtimeBase X200RTBase
        {
            get { return x200RTBase; }
            set
            {
                if (x200RTBase != value)
                {
                    x200RTBase = value;
                    OnPropertyChanged(nameof(X200RTBase));
                }
            }
        }

        /// <summary>
        /// When true, GetScaleLabelFontSize returns the unscaled base size.
        /// </summary>
        public bool IsBrakeTypeIconVisible => settings.CustomerIs(Customers.GalbeRio,
            Customers.DK, Customers.BrakeTest) || settings.LanguageIs("Danish");

        /// <summary>
        /// Gets the scale label font size, depending on wheter or not brake type indicator is visible.
        /// Xamarin.Forms Sizes are as follows: Default 14, Small 10, Medium 12 Large 18
        /// </summary>
        /// <returns>Font size</returns>
        public double GetScaleLabelFontSize(bool largeSize)
        {
            double baseSize = 0;
            if (largeSize)
            {
                baseSize = AppControl.Platform switch
                {
                    PlatformType.Android => 12,
                    _ => 19,
                };
            }
            else
            {
                baseSize = AppControl.Platform switch
                {
                    PlatformType.Android => 10,
                    _ => 12,
                };
            }

            if (IsBrakeTypeIconVisible)
            {
                return baseSize;
            }

            // Without the icon the base size is enlarged. Android gives 12 × 1.75 = 21 large and
            // 10 × 1.4 = 14 small. Other platforms give 19 × 2 = 38 large and 12 × 1.8 = 21.6
            // small.
            if (AppControl.Platform == PlatformType.Android)
            {
                return baseSize * (largeSize ? 1.75 : 1.4);
            }
            else
            {
                return baseSize * (largeSize ? 2 : 1.8);
            }
        }

        /// <summary>
        /// Gets the a mode label font size.
        /// </summary>
        public double AModeLabelFontSize => GetScaleLabelFontSize(x200RTBase.VisibleLScale);

        /// <summary>
        /// Gets the b mode label font size.
        /// </summary>
        public double BModeLabelFontSize => GetScaleLabelFontSize(x200RTBase.VisibleHScale);

        public X200BrakeTestViewModel(IDataService dataService, INavigationService navigationService, ISettingsMenuHandler settingsMenuHandler, TSettings settings, PrintViewModelX200 printViewModel)
            : base(navigationService, settingsMenuHandler, settings, printViewModel)
        {
            // The data service is stored for command logging; the dialog service below comes from
            // a new LocatorService instead of the constructor.
            this.dataService = dataService;

            /* Page info */
            PageTitle = "X200 _TruckBrakeTester";

            /* Commands */
            KeyPadPressedCommand = new RelayCommand<object>((p) => ExecuteKeyPadPressedCommand(p));

            /* service injecting */
            dialogMessageService = new LocatorService().DialogMessageService();
        }

        /// <summary>
        /// The last three commands sent, oldest at index 0. ExecuteBraketestCommand shifts them
        /// left on each command.
        /// </summary>
        X200_IR[] cmdseq = { X200_IR.CMD_NONE , X200_IR.CMD_NONE , X200_IR.CMD_NONE };

        /// <summary>
        /// Called from Start, so a command sequence never spans two sessions.
        /// </summary>
        private void ClearCommandLog()
        {
            cmdseq[0] = X200_IR.CMD_NONE;
            cmdseq[1] = X200_IR.CMD_NONE;
            cmdseq[2] = X200_IR.CMD_NONE;
        }

        protected override void OnUnitsUpdated()
        {
            // The thresholds are 4 and 8 when the brake force unit is kN, and 400 and 760 for any
            // other unit.
            if (Test.TesterConfig.BrakeforceUnit.Unit == TBrakeforceUnit.kN)
            {
                X200RTBase.SubscribeOnBrakeForceChange(lowerThreshold: 4, upperThreshold: 8, ChangeScale);
            }
            else
            {
                X200RTBase.SubscribeOnBrakeForceChange(lowerThreshold: 400, upperThreshold: 760, ChangeScale);
            }
        }

        /// <summary>
        /// Starts from 0, so an empty call or all-negative values return 0.
        /// </summary>
        private double Max(params double[] values)
        {
            double maximum = 0;
            foreach (var item in values)
            {
                maximum = Math.Max(maximum, item);
            }
            return maximum;
        }

        //Override this function to implement brake test variant specific scaling.
        public override void ChangeScale()
        {
            // Both sides plus the ovality extremes decide the scale. With kN thresholds 4 and 8, a
            // maximum of 3 selects the 8 scale and 9 selects the 40 scale. A value of 6 matches
            // neither branch, so the current scale stays.
            double max = Max(X200RTBase.BfL, X200RTBase.BfR, X200RTBase.MaxBFOvalityLeft, X200RTBase.MaxBFOvalityRight, X200RTBase.MinBFOvalityLeft, X200RTBase.MinBFOvalityRight);
            if (max <= X200RTBase.LowerBrakeForceThreshold)
            {
                ScaleMaxValue = 8;
                x200RTBase.Show8Scale = true;
                x200RTBase.Show40Scale = false;
            }
            else if (max >= X200RTBase.UpperBrakeForceThreshold)
            {
                ScaleMaxValue = 40;
                x200RTBase.Show8Scale = false;
                x200RTBase.Show40Scale = true;
            }
        }

        /* BraketestViewModelBase overrides */
        #region
        protected override void ExecuteBraketestCommand(object _command)
        {
            // The cast throws if the parameter is not an X200_IR value.
            X200_IR command = (X200_IR)_command;

            // Each command gets a log entry with the current registration number and operator
            // initials, or empty strings when either is null.
            var log = new CommandLog();
            var regno = "";
            var user = "";
            if (AppControl.CurrentTest.REGNO != null)
            {
                regno = AppControl.CurrentTest.REGNO;
            }
            if (AppControl.CurrentOperator != null)
            {
                user = AppControl.CurrentOperator.Initials;
            }
            
            log.REQNO = regno;
            log.TIME = DateTime.Now;
            log.USER = user;
            log.COMMAND = (int)command;

            var cmd = command;
            // Shifts the history left, dropping the oldest command and appending this one.
            cmdseq[0] = cmdseq[1];
            cmdseq[1] = cmdseq[2];
            cmdseq[2] = cmd;

            switch (cmd)
            {
                case X200_IR.CMD_PRINTTOT:
                    testInProgress = false;
                    break;
                case X200_IR.CMD_PRINTAX:
                case X200_IR.CMD_PRINTTP:
                    testInProgress = true;
                    break;
            }

            // The command goes to the tester before the log is written, and it is sent even when
            // the warning below is shown.
            AppControl.X200.Communication.SendCommand(command);

            // Only F1, then 20/200, then PRINTAX as the last three commands in that order triggers
            // this branch. The log gets a note and the warning dialog is shown without being
            // awaited.
            if (cmdseq[0] == X200_IR.CMD_F1 && cmdseq[1] == X200_IR.CMD_20_200 && cmdseq[2] == X200_IR.CMD_PRINTAX)
            {
                log.NOTE = "F1 + 20/200bar + pedal (P-T-C)";
                dataService.InsertCommandLog(log);

                dialogMessageService.ShowAsync("WARNING - Contoso TelroZa", "Disclaim:\n\nYou have disabled the automatic stop system of the brake tester rollers.\n\nThis may only be done by personnel authorized by Contoso.\n\nPlease immediately re-activate the automatic stop system by re-powering the brake tester.\n\nContoso Velvavio A/S or his partners cannot in any way be held responsible for any damages to humans, the brake tester or vehicles caused by disabling this automatic stop system.");
            }
            else
            {
                // Every other command is logged without a note.
                dataService.InsertCommandLog(log);
            }
        }

        protected override void ExecuteQuickButtonSetupCommand()
        {
            LatestDialog = DialogType.QuickButtonSetup;
            if (!IsRunning)
            {
                // Guide settings open only while no test runs; LatestDialog is set either way.
                navigationService.Navigate<X200ButtonSettingsViewModel>(); //<-- Guide setting page
            }
        }

        //Return the RT dataclass for x200
        protected override BraketestRealtime getRealTimeData() => x200RTBase;

        /// <summary>
        /// Sends the phone's current time to the tester. This needs a connection and an EProm
        /// version of 0 or at least 14195; otherwise a dialog explains which check failed.
        /// </summary>
        protected override void ExecuteSetBraketesterTimeCommand()
        {
            string dialogTitle = "X200 brake tester time synchronization";

            if (brakeTest.Communication.FCConnected)
            {
                if (brakeTest.EPromVersion == 0 || brakeTest.EPromVersion >= 14195)
                {
                    // The send runs on a background task, and the confirmation dialog appears only
                    // after it completes.
                    Task.Run(async () =>
                    {
                        await brakeTest.Communication.SendDateTime(DateTime.Now);

                        dialogMessageService.ShowAsync(dialogTitle, "Current time has been sent to tester");
                    });
                }
                else
                {
                    dialogMessageService.ShowAsync(dialogTitle, "EProm version 14.195 is required");
                }
            }
            else
            {
                dialogMessageService.ShowAsync(dialogTitle, "No connection to tester");
            }
        }

        /// <summary>
        /// Test Button
        /// </summary>
        protected override void ExecuteTestCommand()
        {
            // Toggles MaxBFOvalityLeft; each branch assigns twice, so the value left is 200 when
            // it was 0, otherwise 0.
            if (X200RTBase.MaxBFOvalityLeft == 0)
            {
                X200RTBase.MaxBFOvalityLeft = 100;
                X200RTBase.MaxBFOvalityLeft = 200;
            }
            else
            {
                X200RTBase.MaxBFOvalityLeft = 75;
                X200RTBase.MaxBFOvalityLeft = 0;
            }
        }

        public override bool Start()
        {
            // Assigned before base.Start so brakeTest refers to the X200 tester during that call.
            brakeTest = AppControl.X200;
            if (base.Start())
            {
                AppControl.X200.Start();
                // Set before OnUnitsUpdated and ChangeScale because both read X200RTBase.
                X200RTBase = AppControl.X200.GetRTX200();

                // Added on every successful Start; Stop removes it again.
                X200RTBase.OnABChange += X200RTBase_OnABChange;
                OnUnitsUpdated();
                ChangeScale();
                // Clears the command history so the warning sequence must be entered within this
                // session.
                ClearCommandLog();
                return true;
            }
            return false;
        }

        private void X200RTBase_OnABChange()
        {
            // Both font sizes depend on which scale is visible, so both are refreshed when the
            // realtime object reports an A/B change.
            OnPropertyChanged(nameof(BModeLabelFontSize), nameof(AModeLabelFontSize));
        }

        public override void Stop()
        {
            base.Stop();
            AppControl.X200.Stop();
            // Needs X200RTBase to be set, that is, a successful Start before Stop.
            X200RTBase.OnABChange -= X200RTBase_OnABChange;
        }

        public override async void ExitWithWarning()
        {
            //If there is any real time data labelled for ending a test, it can exit without warning
            if (X200RTBase.CommandFeedbackReceived && testInProgress)
            {
                // Yes clears testInProgress before closing; No leaves the page open and the flag
                // unchanged.
                Dictionary<string, System.Action> dictionary = new Dictionary<string, System.Action>();
                dictionary.Add("_Yes", () =>
                {
                    testInProgress = false;
                    this.CloseAction();
                });
                dictionary.Add("_No", () => { });
                await dialogMessageService.ShowAsync($"_Exit {PageTitle}", "_ExitWithoutSaving", dictionary);
            }
            else
            {
                // Closes without asking when no command feedback has arrived or no test is in
                // progress.
                this.CloseAction();
            }
        }
        #endregion
    }
}
