/*
 * Runs the handheld tyre tread test screen. It builds one model per axle, moves to the scan screen
 * when a tyre is chosen, and writes each scan result into the chosen axle's tyre slot. Results
 * come back through static TyreTreadEvent handlers. OK sends a test record to the comm host and
 * Cancel discards the test; both leave through CloseAndGoBack. The handlers share testInProgress,
 * startTime, CurrentAxleNumber and CurrentTireIndex, so the axle and tyre must be set by
 * TyrePressed before a scan result arrives.
 */
using TelroZa.Core.AppControl;
using TelroZa.Core.Enums;
using TelroZa.Core.Events;
using TelroZa.Core.Helpers;
using TelroZa.Core.Interfaces;
using TelroZa.Core.Models;
using TelroZa.Core.Services;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TelroZa.Core.ViewModels.TyreTest
{
    /// <summary>
    /// Axle models are reached through TireTreadModels and matched by AxleNumber, which
    /// ShowCorrectNumberOfAxles makes unique from 1 to the axle count.
    /// </summary>
    public class TyreHandheldMainViewModel : TyreTreadBase
    {
        #region Events
        public ICommand OkCommand { get; set; }

        public ICommand CancelCommand { get; set; }

        public ICommand AutomaticModeCommand { get; set; }
        #endregion

        #region Properties
        public bool OkButtonEnabled
        {
            get
            {
                return okButtonEnabled;
            }
            set
            {
                if (value != okButtonEnabled)
                {
                    okButtonEnabled = value;
                    OnPropertyChanged("OkButtonEnabled");
                }
            }
        }

        public bool AutomaticModeVisible
        {
            get
            {
                return automaticModeVisible;
            }
            set
            {
                if (value != automaticModeVisible)
                {
                    automaticModeVisible = value;
                    OnPropertyChanged("AutomaticModeVisible");
                }
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// Set by the first tyre press of a test and sent as the start timestamp in SendScanData.
        /// </summary>
        DateTime startTime;

        /// <summary>
        /// Keeps later tyre presses from moving startTime; it is cleared when the page is pushed
        /// and in CloseAndGoBack.
        /// </summary>
        bool testInProgress;

        bool automaticModeVisible;

        bool okButtonEnabled;
        #endregion


        #region Constructor
        public TyreHandheldMainViewModel(ISettingsMenuHandler settingsMenuHandler, IDataService dataService) : base(settingsMenuHandler, dataService)
        {
            OkCommand = new RelayCommand(OkPressed);
            CancelCommand = new RelayCommand(CancelPressed);
            AutomaticModeCommand = new RelayCommand(AutomaticMode);


            // The scan screen reports back through these static events, so results land here while
            // the scan page is on top.
            TyreTreadEvent.TyreScanRequestHandheld += TyrePressed;
			TyreTreadEvent.TyreScanCancledHandheld += TyreScanCancled;
			TyreTreadEvent.TyreScanCompletedHandheld += TyreScanCompleted;
			TyreTreadEvent.UpdateTyreModelHandheld += UpdateTyreModelHandheld;
			TyreTreadEvent.TyreScanAutomaticCompletedHandheld += TyreScanAutomaticCompletedHandheld;
		}
        #endregion

        #region Tasks
        /// <summary>
        /// The flag is set before navigating; a later manual tyre press in TyrePressed clears it
        /// again.
        /// </summary>
        public void AutomaticMode()
        {
            AutomaticModeEnabled = true;

            LocatorService.Navigation.Navigate<TyreHandheldScanViewModel>(null);
        }
        #endregion

        #region Callbacks
        public override void OnAppearing()
        {
            base.OnAppearing();

            // Only a fresh push resets the test; coming back from the scan screen keeps the
            // progress already made.
            if (LastAction == NavigatorAction.push)
            {
                AutomaticModeEnabled = testInProgress = false;
            }

            // Axle models are built only when the list is empty, so returning to the page keeps
            // earlier results.
            ShowCorrectNumberOfAxles();

            UpdateBatteryStatus(TyreTreadBase.batteryHack);

            // The automatic button is shown only when the handheld scan direction setting is
            // nonzero.
            AutomaticModeVisible = CoreControl.appControl.Settings.AutomaticScanDirectionHandheld != 0;
            
            if (LastAction == NavigatorAction.push)
            {
                // A fresh test starts with OK disabled until some axle has data.
                OkButtonEnabled = false;
            }

            base.OnAppearing();
        }

        /// <summary>
        /// Records which axle and tyre are being scanned; the scan result handlers later read
        /// CurrentAxleNumber and CurrentTireIndex to find the slot to fill.
        /// </summary>
        private void TyrePressed(TyreTreadHandheldData tireTreadData)
        {
            if (!testInProgress)
            {
                testInProgress = true;
                startTime = DateTime.Now;
            }

            AutomaticModeEnabled = false;

            CurrentAxleNumber = tireTreadData.AxleNumber;
            CurrentTireIndex = tireTreadData.TyreIndexPosition;
            DoubleTyresVisible = tireTreadData.DoubleTiresVisible;

            LocatorService.Navigation.Navigate<TyreHandheldScanViewModel>(null);
        }

        private void UpdateTyreModelHandheld(TyreTreadHandheldData tireTreadData)
        {
            // SingleOrDefault throws if two models share an axle number and returns null if none
            // matches; null only skips the twin-tyre update, and the OK state is still recomputed.
            var model = TireTreadModels.SingleOrDefault(n => n.AxleNumber == tireTreadData.AxleNumber);
			if (model != null)
			{
				model.DoubleTiresVisible = tireTreadData.DoubleTiresVisible;
			}
			OkButtonEnabled = AnyAxlesWithDataExist();
		}

        /// <summary>
        /// Clears the current tyre slot. The double.MinValue sentinel makes UpdateGuiWithScanData
        /// write empty text, and the colour is reset to neutral.
        /// </summary>
        private void TyreScanCancled()
        {
            AutomaticModeEnabled = false;

            var model = TireTreadModels.SingleOrDefault(n => n.AxleNumber == CurrentAxleNumber);
            if (model != null)
            {
                model.MinScanValue = double.MinValue;
                model.ColorId = ColorId.Neutral;
                UpdateGuiWithScanData(model);
            }
        }

        private void TyreScanCompleted(TyreTreadHandheldData data)
        {
            var model = TireTreadModels.SingleOrDefault(n => n.AxleNumber == CurrentAxleNumber);
            // A null result or an unknown axle leaves the screen unchanged, including the battery
            // status.
            if (model != null && data != null)
            {
                model.MinScanValue = data.MinScanDepth;
                model.ColorId = data.ColorId;
                UpdateBatteryStatus(data.BatteryStatus);
                UpdateGuiWithScanData(model);
            }
        }

        /// <summary>
        /// An automatic run fills all four slots of each reported axle at once. Entries for axles
        /// without a model are skipped, and axles not in the list keep their values.
        /// </summary>
        private void TyreScanAutomaticCompletedHandheld(List<TyreTreadDataAutomaticModelHandheld> data)
        {
            foreach (var tyreData in data)
            {
                var model = TireTreadModels.SingleOrDefault(n => n.AxleNumber == tyreData.AxleNumber);
                if (model == null)
                {
                    continue;
                }
                model.LeftOuterTireColor = model.LeftInnerTireColor = model.RightOuterTireColor = model.RightInnerTireColor = 0;
                model.LeftOuterTireText = model.LeftInnerTireText = model.RightOuterTireText = model.RightInnerTireText = string.Empty;

                model.LeftOuterTireColor = GetTyreColor(tyreData.LeftOuterColorId);
                // double.MinValue means no reading for that tyre, so its text stays empty.
                model.LeftOuterTireText = tyreData.LeftOuterMinScanValue == double.MinValue ? string.Empty : FormatMinScanValue(tyreData.LeftOuterMinScanValue);

                model.LeftInnerTireColor = GetTyreColor(tyreData.LeftInnerColorId);
                model.LeftInnerTireText = tyreData.LeftInnerMinScanValue == double.MinValue ? string.Empty : FormatMinScanValue(tyreData.LeftInnerMinScanValue);

                model.RightOuterTireColor = GetTyreColor(tyreData.RightOuterColorId);
                model.RightOuterTireText = tyreData.RightOuterMinScanValue == double.MinValue ? string.Empty : FormatMinScanValue(tyreData.RightOuterMinScanValue);

                model.RightInnerTireColor = GetTyreColor(tyreData.RightInnerColorId);
                model.RightInnerTireText = tyreData.RightInnerMinScanValue == double.MinValue ? string.Empty : FormatMinScanValue(tyreData.RightInnerMinScanValue);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Writes one reading into the slot named by CurrentTireIndex. An index outside the four
        /// cases changes no slot, but the OK state is still recomputed.
        /// </summary>
        void UpdateGuiWithScanData(TyreTreadDataModelHandheld model)
        {
            var color = GetTyreColor(model.ColorId);
            var text = model.MinScanValue == double.MinValue ? string.Empty : FormatMinScanValue(model.MinScanValue);

            switch (CurrentTireIndex)
            {
                case TyreIndex.LeftOuter:
                    model.LeftOuterTireColor = color;
                    model.LeftOuterTireText = text;
                    break;
                case TyreIndex.LeftInner:
                    model.LeftInnerTireColor = color;
                    model.LeftInnerTireText = text;
                    break;
                case TyreIndex.RightOuter:
                    model.RightOuterTireColor = color;
                    model.RightOuterTireText = text;
                    break;
                case TyreIndex.RightInner:
                    model.RightInnerTireColor = color;
                    model.RightInnerTireText = text;
                    break;
            }
			
			OkButtonEnabled = AnyAxlesWithDataExist();
		}

        private void SendScanData()
        {
            var startTimeStamp = StringToByteArray(StringLib.ConvertToDelphiTime(startTime));
            var endTmeStamp = StringToByteArray(StringLib.ConvertToDelphiTime(DateTime.Now));

            // The command starts with the integer 4 as four bytes in the machine's byte order. It
            // then holds the test GUID, the operator GUID, the empty GUID and the start and end
            // timestamps, in that order.
            var command = BitConverter.GetBytes(4)
                                      .Concat(StringToByteArray(CoreControl.appControl.CurrentTest.GUID))
                                      .Concat(StringToByteArray(CoreControl.appControl.CurrentOperator.Guid))
                                      .Concat(StringToByteArray(MyVar.EmptyGuid))
                                      .Concat(startTimeStamp)
                                      .Concat(endTmeStamp).ToArray();

            CoreControl.appControl.CommHost.SendVehicleTyreData(command);

            // Sending ends the test, so the models are cleared and the screen closes.
            CloseAndGoBack();
        }

        async void OkPressed()
        {
            // With no axle data, OK does nothing. If every axle and tyre is complete, the data is
            // sent at once. Otherwise a dialog asks first: Yes sends the partial data and No keeps
            // the user on the page.
            if (AnyAxlesWithDataExist())
            {
                if (AllAxlesAndTiresCompleted())
                {
                    SendScanData();
                }
                else
                {
                    string title = Translate("_PartialTest ") + PageTitle;
                    string message = Translate("_ReturnIncompleteData");
                    var answers = new Dictionary<string, Action>
                                {
                                    {"_Yes", () => SendScanData()},
                                    {"_No", () => {} }
                                };
                    await new LocatorService().DialogMessageService().ShowAsync(title, message, answers);
                }
            }
        }

        /// <summary>
        /// The handheld cancel is awaited before the models are cleared and the screen closes.
        /// </summary>
        async Task CancelAction()
        {
            await CancelHandheldTest();

            CloseAndGoBack();
        }

        async void CancelPressed()
        {
            // The confirmation is needed only when there is data to lose; with none, the test is
            // cancelled at once.
            if (AnyAxlesWithDataExist())
            {
                string title = Translate("_Cancel ") + PageTitle;
                string message = Translate("_CancelAndDelete");
                var answers = new Dictionary<string, Action>
                                {
                                    {"_Yes", () => CancelAction() },
                                    {"_No", () => {} }
                                };
                await new LocatorService().DialogMessageService().ShowAsync(title, message, answers);
            }
            else
            {
                CancelAction();
            }
        }

        /// <summary>
        /// Clearing the models makes the next OnAppearing build fresh axles. The two GoBack calls
        /// leave two navigation steps.
        /// </summary>
        void CloseAndGoBack()
        {
            AutomaticModeEnabled = testInProgress = false;
            TireTreadModels.Clear();
            LocatorService.Navigation.GoBack();
            LocatorService.Navigation.GoBack();
        }

        void ShowCorrectNumberOfAxles()
		{
			if (TireTreadModels == null || TireTreadModels.Count == 0)
			{
				// The axle count comes from the current queue object. For example, 3 axles gives
				// models numbered 1, 2 and 3, each with the same starting colour on all four tyre
				// slots.
				int numberOfAxles = CoreControl.appControl.Queue.CurrentQueueObject.NumberOfAxles;
				List<TyreTreadDataModelHandheld> models = new List<TyreTreadDataModelHandheld>();
				for (int i = 0; i < numberOfAxles; i++)
				{
					var model = new TyreTreadDataModelHandheld { 
                        AxleNumber = i + 1, 
                        LeftInnerTireColor = uint.Parse("ff808080", System.Globalization.NumberStyles.HexNumber),
                        LeftOuterTireColor = uint.Parse("ff808080", System.Globalization.NumberStyles.HexNumber),
                        RightInnerTireColor = uint.Parse("ff808080", System.Globalization.NumberStyles.HexNumber),
                        RightOuterTireColor = uint.Parse("ff808080", System.Globalization.NumberStyles.HexNumber)
                    };
					models.Add(model);
				}
				TireTreadModels = models;
			}
		}

        /// <summary>
        /// Returns true without asking when no axle has data; otherwise it returns the user's
        /// answer to the cancel alert.
        /// </summary>
        public bool QueryCancelScan()
        {
            bool goBack = true;

            if (AnyAxlesWithDataExist())
            {
                goBack = LocatorService.DialogMessage.Alert(Translate("_Cancel ") + PageTitle, Translate("_CancelAndDelete"));
            }

            return goBack;
        }
        #endregion

        #region Device Back Button
        /// <summary>
        /// Returning true marks the hardware back press as handled, so the cancel flow runs instead
        /// of plain back navigation.
        /// </summary>
        public override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();

            CancelPressed();

            return true;
        }
        #endregion
    }
}
