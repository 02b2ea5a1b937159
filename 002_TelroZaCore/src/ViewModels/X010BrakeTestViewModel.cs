/*
 * View model for the X010 car brake tester page. Start binds it to the X010 tester and keeps its
 * realtime object. It also subscribes to sideslip changes, so the sideslip and axle properties
 * refresh. Each brake test command first updates a local digit buffer shown as KeyPadData, then
 * records the key and goes to the tester. ResendCommand skips the buffer and goes straight to the
 * X010 communication.
 */
using TelroZa.Core.Helpers;
using TelroZa.Core.Interfaces;
using TelroZa.Core.InspectionTest.Braketest;
using TelroZa.Core.Services;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.Settings;
using TelroZa.Core.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TelroZa.Core.ViewModels
{
    public class X010BrakeTestViewModel : BrakeTestViewModel, IX010BrakeTestViewModel
    {
        private X010RealtimeBase x010RTBase;
        private string keyPadData;

        /// <summary>
        /// Read from settings each time it is accessed, not cached.
        /// </summary>
        public bool BraketestShowSideslip => settings.BraketestShowSideslip;

        public X010RealtimeBase X010RTBase
        {
            get => x010RTBase;
            set => SetProperty(ref x010RTBase, value);
        }

        public string KeyPadData
        {
            get => keyPadData;
            set => SetProperty(ref keyPadData, value);
        }

        /// <summary>
        /// Reads X010RTBase directly, so it needs Start to have set the realtime object first.
        /// </summary>
        public List<X010_IR> X010ButtonGuide => X010RTBase.GuideCommands;

        /* Sideslip display */
        public bool VisibleSideslipOut => RealTimeData?.Sideslip > 0;
        /// <summary>
        /// When RealTimeData is null the lifted comparisons give false, so both Out and In are
        /// hidden, while VisibleSideslipZero below is true because of the ?? 0.
        /// </summary>
        public bool VisibleSideslipIn => RealTimeData?.Sideslip < 0;
        public bool VisibleSideslipZero => (RealTimeData?.Sideslip ?? 0) == 0;
        public int AxleNo => RealTimeData?.AxleNo ?? 0;
        public short Sideslip => RealTimeData?.Sideslip ?? 0;

        /// <summary>
        /// The data service argument is not stored. The handler subscribed here lives in the base
        /// class and stays attached for the life of the instance.
        /// </summary>
        public X010BrakeTestViewModel(IDataService dataService, INavigationService navigationService, ISettingsMenuHandler settingsMenuHandler, TSettings settings, PrintViewModelX010 printViewModel)
            : base(navigationService, settingsMenuHandler, settings, printViewModel)
        {
            /* Commands */
            KeyPadPressedCommand = new RelayCommand<object>(ExecuteKeyPadPressedCommand);

            /* Event subscriptions */
            Test.OnKeydataReceivedForNewTest += KeydataReceivedForNewTest;

            /* Page info */
            PageTitle = "X010 _CarBrakeTester";
        }

        /// <summary>
        /// Hands the base class the X010 realtime object, which is null until Start succeeds.
        /// </summary>
        protected override BraketestRealtime getRealTimeData() => x010RTBase;

        /* Sideslip */
        private void SideSlipchanged(short value = 0) => OnPropertyChanged(nameof(VisibleSideslipOut), nameof(VisibleSideslipIn),
            nameof(VisibleSideslipZero), nameof(AxleNo), nameof(Sideslip));

        /* BraketestViewModelBase overrides */
        #region
        public override bool Start()
        {
            // Assigned before base.Start, so brakeTest already refers to the X010 tester during
            // that call. On failure the tester is not started and X010RTBase keeps its previous
            // value.
            brakeTest = AppControl.X010;
            if (base.Start())
            {
                AppControl.X010.Start();
                X010RTBase = AppControl.X010.GetRTX010();
                // Raised once right away so the bindings show the new realtime object's sideslip
                // before its first change event.
                SideSlipchanged();
                // Removed first, so repeated starts on the same instance keep one handler.
                X010RTBase.OnSideslipChanged -= SideSlipchanged;
                X010RTBase.OnSideslipChanged += SideSlipchanged;
                return true;
            }
            return false;
        }

        public override void Stop()
        {
            // The base stops first, then the X010 tester. The sideslip handler stays attached
            // until the next Start replaces it.
            base.Stop();
            AppControl.X010.Stop();
        }

        protected override void ExecuteBraketestCommand(object command)
        {
            // The cast throws if the command parameter is not an X010_IR value.
            X010_IR com = (X010_IR)command;
            // The keypad buffer is updated before the key is recorded and sent, so KeyPadData
            // already shows the press when the command goes out.
            HandleKeyPadPressed(com);
            SentKey = (int)com;
            ((X010BraketestBase)brakeTest).SendCommand(com);
        }

        protected override void ResendCommand(object command)
        {
            X010_IR com = (X010_IR)command;
            // Goes straight to the communication layer, so neither the keypad buffer nor SentKey
            // changes on a resend.
            AppControl.X010.Communication.SendCommand(com);
        }

        public override async Task UpLoadConfig()
        {
            X010AddressViewModel configLoader = new X010AddressViewModel();
            await configLoader.UploadConfig();
        }

        protected override void ExecuteQuickButtonSetupCommand()
        {
            // LatestDialog is recorded even while a test runs. Only the navigation to the guide
            // settings page is skipped then.
            LatestDialog = DialogType.QuickButtonSetup;
            if (!IsRunning)
            {
                navigationService.Navigate<X010ButtonSettingsViewModel>(); //<-- Guide setting page
            }
        }
        #endregion

        /* X010 */
        private string keyBuffer = string.Empty;
        /// <summary>
        /// Builds the number shown as KeyPadData from digit commands and sets Signal88 per command.
        /// Every press first clears Signal88.
        /// </summary>
        private void HandleKeyPadPressed(X010_IR command)
        {
            // "-1" marks a command that adds no digit; it makes the method return before touching
            // the buffer.
            string key = "-1";
            x010RTBase.Signal88 = false;
            switch (command)
            {
                case X010_IR.CMD_0:
                    key = "0";
                    break;
                case X010_IR.CMD_1:
                    key = "1";
                    break;
                case X010_IR.CMD_2:
                    key = "2";
                    break;
                case X010_IR.CMD_3:
                    key = "3";
                    break;
                case X010_IR.CMD_4:
                    key = "4";
                    break;
                case X010_IR.CMD_5:
                    key = "5";
                    break;
                case X010_IR.CMD_6:
                    key = "6";
                    break;
                case X010_IR.CMD_7:
                    key = "7";
                    break;
                case X010_IR.CMD_8:
                    key = "8";
                    break;
                case X010_IR.CMD_9:
                    key = "9";
                    break;
                case X010_IR.CMD_STOP:
                case X010_IR.CMD_LR:
                case X010_IR.CMD_S1:
                case X010_IR.CMD_S2:
                case X010_IR.CMD_MINUS50:
                case X010_IR.CMD_PLUS50:
                    // These commands discard any typed digits and show "0" without raising
                    // Signal88.
                    keyBuffer = string.Empty;
                    KeyPadData = "0";
                    break;
                case X010_IR.CMD_CLEAR:
                    keyBuffer = string.Empty;
                    KeyPadData = "0";
                    // CLEAR is the only command that both resets the buffer and sets Signal88.
                    x010RTBase.Signal88 = true;
                    break;
                case X010_IR.CMD_PRINT:
                case X010_IR.CMD_PRINTHANDBRAKE:
                case X010_IR.CMD_PRINTSERVICE:
                case X010_IR.CMD_PRINTGR:
                    // Print commands raise Signal88 but keep the typed digits on display.
                    x010RTBase.Signal88 = true;
                    break;
                // These commands, and any value not listed, leave the buffer alone; Signal88 stays
                // false.
                case X010_IR.CMD_RevL:
                    break;
                case X010_IR.CMD_L:
                    break;
                case X010_IR.CMD_R:
                    break;
                case X010_IR.CMD_RevR:
                    break;
                case X010_IR.CMD_UP:
                    break;
                case X010_IR.CMD_DOWN:
                    break;
                case X010_IR.CMD_BRAKE:
                    break;
                case X010_IR.CMD_X1:
                    break;
                case X010_IR.CMD_X2:
                    break;
                case X010_IR.CMD_F1:
                    break;
                case X010_IR.CMD_AUTOMAN:
                    break;
                case X010_IR.CMD_SUSPENSION:
                    break;
                case X010_IR.CMD_4X4:
                    break;
                case X010_IR.CMD_PEDAL_IMBAL:
                    break;
            }
            if (key == "-1")
            {
                return;
            }

            // Holds at most five digits. With "12345" buffered, pressing 6 finds length 5 > 4,
            // clears the buffer, and shows "6".
            if (keyBuffer.Length > 4)
            {
                keyBuffer = string.Empty;
            }
            // Inserting at the current length appends the digit to the end.
            keyBuffer = keyBuffer.Insert(keyBuffer.Length, key);

            KeyPadData = keyBuffer;
        }

    }
}
