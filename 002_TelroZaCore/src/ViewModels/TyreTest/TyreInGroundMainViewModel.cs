/*
 * Shows in-ground tread results per axle and sends the measurement outcome to the server. Events
 * from TyreTreadEvent drive it: a scan request records the start time of the first scan and the
 * axle, then opens the scan view, and a completed scan writes depth text and colours into that
 * axle's model. OK sends the completion message with test, operator and equipment GUIDs plus start
 * and end times, while Cancel sends a cancel request; both clear the models and go back two pages.
 */
using TelroZa.Core.AppControl;
using TelroZa.Core.Enums;
using TelroZa.Core.Events;
using TelroZa.Core.Helpers;
using TelroZa.Core.Interfaces;
using TelroZa.Core.Models;
using TelroZa.Core.Services;
using TelroZa.Core.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;

namespace TelroZa.Core.ViewModels.TyreTest
{
    public class TyreInGroundMainViewModel : TyreTreadBase
    {
        public string TyrePageHeader
        {
            get
            {
                // The translation key includes a trailing space and the literal "In-Ground" is
                // appended after it.
                return Translate("_TreadWear ") + "In-Ground";
            }
        }
        /// <summary>
        /// Command to confirm the measurement
        /// </summary>
        public ICommand OkCommand { get; set; }

        /// <summary>
        /// Command to cancel the measurement
        /// </summary>
        public ICommand CancelCommand { get; set; }

        /// <summary>
        /// The models containing data for current tire treads
        /// </summary>
        public List<TyreTreadDataModelInGround> TireTreadInGroundModels
        {
            get
            {
                return tireTreadInGroundModels;
            }

            set
            {
                if (value != tireTreadInGroundModels)
                {
                    tireTreadInGroundModels = value;
                    OnPropertyChanged("TireTreadInGroundModels");
                }
            }
        }

        private List<TyreTreadDataModelInGround> tireTreadInGroundModels;

        private DateTime startTime;

        /// <summary>
        /// Keeps the start time of the first scan across all axles until CloseAndGoBack clears it.
        /// </summary>
        private bool testInProgress;

        public TyreInGroundMainViewModel(ISettingsMenuHandler settingsMenuHandler, IDataService dataService) : base(settingsMenuHandler, dataService)
        {
            OkCommand = new RelayCommand(OkPressed);
            CancelCommand = new RelayCommand(CancelPressed);

            // Handlers are attached once in the constructor and are not detached anywhere in this
            // class.
            TyreTreadEvent.TyreScanRequestInGround += TyreScanRequest;
            TyreTreadEvent.TyreScanCompletedInGround += TyreScanCompleted;
        }

        public override void OnAppearing()
        {
            ShowCorrectNumberOfAxels();
        }

        private void TyreScanRequest(int AxleNumber)
        {
            if (!testInProgress)
            {
                testInProgress = true;
                startTime = DateTime.Now;
            }
            CurrentAxleNumber = AxleNumber;
            // request a new scan
            LocatorService.Navigation.Navigate<TyreInGroundScanViewModel>();
        }

        /// <summary>
        /// Called when a scan is completed
        /// </summary>
        /// <param name="data"></param>
        private void TyreScanCompleted(TyreTreadInGroundData data)
        {
            // Locate correct UI entity
            TyreTreadDataModelInGround model = TireTreadInGroundModels.SingleOrDefault(n => n.AxleNumber == CurrentAxleNumber);

            // Matches the model by CurrentAxleNumber; a scan for an axle with no model is dropped,
            // and the axle numbers built below are unique, so SingleOrDefault finds at most one.
            if (model != null)
            {
                // set tread values and colors for the four main positions
                model.LeftOuterTireText = FormatMinScanValue(data.LeftOuterTyreMinScanDepth);
                model.LeftOuterTireColor = GetTyreColor(data.LeftOuterTyreColorId);

                model.LeftInnerTireText = FormatMinScanValue(data.LeftInnerTyreMinScanDepth);
                model.LeftInnerTireColor = GetTyreColor(data.LeftInnerTyreColorId);

                model.RightOuterTireText = FormatMinScanValue(data.RightOuterTyreMinScanDepth);
                model.RightOuterTireColor = GetTyreColor(data.RightOuterTyreColorId);

                model.RightInnerTireText = FormatMinScanValue(data.RightInnerTyreMinScanDepth);
                model.RightInnerTireColor = GetTyreColor(data.RightInnerTyreColorId);

                // Double tyres are shown only if an inner depth is above 0; for example, both
                // inner depths at 0 hide them.
                model.DoubleTiresVisible = data.LeftInnerTyreMinScanDepth > 0 || data.RightInnerTyreMinScanDepth > 0;
            }
        }
        private void OkPressed()
        {
            // The local startTime shadows the field, so the field is read through this; both times
            // go through ConvertToDelphiTime before encoding.
            byte[] startTime = StringToByteArray(StringLib.ConvertToDelphiTime(this.startTime));
            byte[] endTime = StringToByteArray(StringLib.ConvertToDelphiTime(DateTime.Now));
            byte[] data = BitConverter.GetBytes((int)TyreTreadCommands.CompletedInGroundMeasurment)
                .Concat(StringToByteArray(CoreControl.appControl.CurrentTest.GUID))
                .Concat(StringToByteArray(CoreControl.appControl.CurrentOperator.Guid))
                .Concat(StringToByteArray(MyVar.EquidmentGuid))
                .Concat(startTime)
                .Concat(endTime).ToArray();

            CoreControl.appControl.CommHost.SendVehicleTyreData(data);

            // Reset and go back to results view
            CloseAndGoBack();
        }

        private void CancelPressed()
        {
            byte[] request = BitConverter.GetBytes((int)TyreTreadCommands.CancelInGroundScan)
                .Concat(Encoding.Unicode.GetBytes(CoreControl.appControl.CurrentTest.GUID).ToArray()).ToArray();
            CoreControl.appControl.CommHost.SendVehicleTyreData(request);

            // Reset and go back to results view
            CloseAndGoBack();
        }

        private void CloseAndGoBack()
        {
            // Clearing the flag and the list lets the next measurement take a new start time and
            // rebuild the axles; two GoBack calls leave both this page and the page below it.
            testInProgress = false;
            TireTreadInGroundModels.Clear();
            LocatorService.Navigation.GoBack();
            LocatorService.Navigation.GoBack();
        }

        private void ShowCorrectNumberOfAxels()
        {
            // Models are built only when the list is missing or empty, so results survive
            // returning from the scan view; axles are numbered from 1 and start with colour
            // 0xFF808080 and double tyres shown.
            if (TireTreadInGroundModels == null || TireTreadInGroundModels.Count == 0)
            {
                int axels = CoreControl.appControl.Queue.CurrentQueueObject.NumberOfAxles;
                List<TyreTreadDataModelInGround> temp = new List<TyreTreadDataModelInGround>();
                for (int i = 0; i < axels; i++)
                {
                    TyreTreadDataModelInGround tempModel = new TyreTreadDataModelInGround()
                    {
                        AxleNumber = i + 1,
                        LeftInnerTireColor = 0xFF808080,
                        LeftOuterTireColor = 0xFF808080,
                        RightInnerTireColor = 0xFF808080,
                        RightOuterTireColor = 0xFF808080,
                        DoubleTiresVisible = true
                    };
                    temp.Add(tempModel);
                }
                TireTreadInGroundModels = temp;
            }
        }

        public override bool OnBackButtonPressed()
        {
            // Returns true for every press and performs no navigation itself.
            return true;
        }
    }
}
