using TelroZa.Core.AppControl;
using TelroZa.Core.Enums;
using TelroZa.Core.Interfaces;
using TelroZa.Core.Models;
using TelroZa.Core.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TelroZa.Core.ViewModels.TyreTest
{
    /// <summary>
    /// Shared part of the tyre tread pages (handheld set-up, main and scan; in-ground main and
    /// scan). One page picks the axle and tyre and the next one scans it, so the state of the test
    /// in progress (axle, tyre, mode, scanner, axle rows) is kept once for all the pages, not per
    /// page. Everything goes to the scanner through the station (SendVehicleTyreData).
    /// </summary>
    public class TyreTreadBase : ViewModelBaseCommunication
    {
        #region Shared test state
        private static int currentAxleNumber;
        private static TyreIndex currentTireIndex;
        private static bool doubleTyresVisible;
        private static bool automaticModeEnabled;
        private static List<TyreTreadDataModelHandheld> tireTreadModels;
        private static string selectedScanner;
        private static string selectedTyreType;
        private static string scannerConnected;

        /// <summary>
        /// The last battery level the handheld reported, in the scanner's own units.
        /// </summary>
        public static int batteryHack { get; set; }
        #endregion

        protected IDataService dataService;

        private string statusMessage;

        public TyreTreadBase(ISettingsMenuHandler settingsMenuHandler, IDataService dataService) : base(settingsMenuHandler)
        {
            this.dataService = dataService;
        }

        #region Properties
        /// <summary>
        /// Axles are numbered from 1.
        /// </summary>
        public int CurrentAxleNumber
        {
            get => currentAxleNumber;
            set
            {
                currentAxleNumber = value;
                OnPropertyChanged(nameof(CurrentAxleNumber), nameof(SideNumberTelroZa), nameof(OuterNumberTelroZa));
            }
        }

        public TyreIndex CurrentTireIndex
        {
            get => currentTireIndex;
            set
            {
                currentTireIndex = value;
                OnPropertyChanged(nameof(CurrentTireIndex), nameof(SideNumberTelroZa), nameof(OuterNumberTelroZa));
            }
        }

        public bool DoubleTyresVisible
        {
            get => doubleTyresVisible;
            set
            {
                doubleTyresVisible = value;
                OnPropertyChanged(nameof(DoubleTyresVisible));
            }
        }

        /// <summary>
        /// Automatic mode walks every tyre of the vehicle in the scan direction from the settings,
        /// instead of scanning the one tyre picked.
        /// </summary>
        public bool AutomaticModeEnabled
        {
            get => automaticModeEnabled;
            set
            {
                automaticModeEnabled = value;
                OnPropertyChanged(nameof(AutomaticModeEnabled));
            }
        }

        /// <summary>
        /// The handheld axle rows of the vehicle being tested.
        /// </summary>
        public List<TyreTreadDataModelHandheld> TireTreadModels
        {
            get => tireTreadModels;
            set
            {
                tireTreadModels = value;
                OnPropertyChanged(nameof(TireTreadModels));
            }
        }

        /// <summary>
        /// The handheld scanner chosen on the set-up page; the connect button depends on it.
        /// </summary>
        public string SelectedScanner
        {
            get => selectedScanner;
            set
            {
                selectedScanner = value;
                OnPropertyChanged(nameof(SelectedScanner), "ConnectHandheldEnabled");
            }
        }

        /// <summary>
        /// The scanner last connected, which the scan page reconnects to.
        /// </summary>
        public string previousScannerConnected
        {
            get => scannerConnected;
            set => scannerConnected = value;
        }

        /// <summary>
        /// The translated tyre type, summer unless winter is picked; it matters only where
        /// TyreTypeVisible.
        /// </summary>
        public string SelectedTyreType
        {
            get => selectedTyreType ?? Translate("_Summer");
            set
            {
                selectedTyreType = value;
                OnPropertyChanged(nameof(SelectedTyreType));
            }
        }

        /// <summary>
        /// The tyre type is asked only when the wear class of the vehicle's class has winter
        /// limits.
        /// </summary>
        public bool TyreTypeVisible
        {
            get
            {
                var wearClasses = CoreControl.appControl.Settings.TyreTreadWearClasses;
                return wearClasses != null && wearClasses.TryGetValue(Vehicleclass, out var wearClass) && wearClass.WinterTirePossible;
            }
        }

        public int Vehicleclass => CoreControl.appControl.Queue.CurrentQueueObject.ClassGroupID;

        /// <summary>
        /// The side of the current tyre as the station numbers it: 0 left, 1 right.
        /// </summary>
        public int SideNumberTelroZa =>
            CurrentTireIndex == TyreIndex.LeftOuter || CurrentTireIndex == TyreIndex.LeftInner ? 0 : 1;

        /// <summary>
        /// The position of the current tyre on its side as the station numbers it: 1 outer, 2
        /// inner.
        /// </summary>
        public int OuterNumberTelroZa =>
            CurrentTireIndex == TyreIndex.LeftOuter || CurrentTireIndex == TyreIndex.RightOuter ? 1 : 2;

        /// <summary>
        /// Milliseconds between two polls of the station; 1800 polls make the 15 minutes a scan may
        /// take.
        /// </summary>
        public int Poll_Interval => 500;

        public bool ClockWiseScanDirection { get; set; }

        public IEnumerable<Equipment> CurrentEquipment { get; set; }

        /// <summary>
        /// Serial numbers of the registered tread readers, offered on the set-up page.
        /// </summary>
        public List<string> SigmaVisionSerials { get; set; }

        /// <summary>
        /// The equipment type of the SigmaVision tread readers. The type's GUID comes from the
        /// station's equipment types and is not known to the app, so until it is set no registered
        /// equipment matches and the scanner list is filled from the station's reply instead.
        /// </summary>
        public string SigmavisionTreadReaderGUID { get; set; }

        public string StatusMessage
        {
            get => statusMessage;
            set
            {
                statusMessage = value;
                OnPropertyChanged(nameof(StatusMessage));
            }
        }
        #endregion

        #region Axle rows
        /// <summary>
        /// True when every tyre shown has a reading: the outer tyres of each axle, and the inner
        /// ones where double tyres are shown.
        /// </summary>
        public bool AllAxlesAndTiresCompleted()
        {
            if (TireTreadModels == null || TireTreadModels.Count == 0)
                return false;

            return TireTreadModels.All(m =>
                HasReading(m.LeftOuterTireText) && HasReading(m.RightOuterTireText) &&
                (!m.DoubleTiresVisible || (HasReading(m.LeftInnerTireText) && HasReading(m.RightInnerTireText))));
        }

        public bool AnyAxlesWithDataExist()
        {
            if (TireTreadModels == null)
                return false;

            return TireTreadModels.Any(m =>
                HasReading(m.LeftOuterTireText) || HasReading(m.LeftInnerTireText) ||
                HasReading(m.RightOuterTireText) || HasReading(m.RightInnerTireText));
        }

        private static bool HasReading(string text)
        {
            return !string.IsNullOrEmpty(text);
        }
        #endregion

        #region Scanner commands
        /// <summary>
        /// Tells the scanner side that the handheld test of the current vehicle is dropped.
        /// </summary>
        public Task CancelHandheldTest()
        {
            var request = BitConverter.GetBytes((int)TyreTreadCommands.TestCancelHandheld)
                .Concat(StringToByteArray(CoreControl.appControl.CurrentTest.GUID)).ToArray();
            CoreControl.appControl.CommHost.SendVehicleTyreData(request);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Asks the station to restart the SigmaVision scan server.
        /// </summary>
        public void ResetServer()
        {
            var request = BitConverter.GetBytes((int)TyreTreadCommands.TireScanCmdResetServer)
                .Concat(StringToByteArray(CoreControl.appControl.CurrentTest.GUID)).ToArray();
            CoreControl.appControl.CommHost.SendVehicleTyreData(request);
        }

        public void UpdateBatteryStatus(int batteryStatus)
        {
            batteryHack = batteryStatus;
            OnPropertyChanged(nameof(batteryHack));
        }

        /// <summary>
        /// One byte per character, as the station reads its fixed-width text fields; null gives no
        /// bytes.
        /// </summary>
        public byte[] StringToByteArray(string text)
        {
            return (text ?? string.Empty).StringToByteArray();
        }
        #endregion

        #region Scan values
        /// <summary>
        /// The in-ground scanner sends ten groove fields and marks the ones without a groove with
        /// the unused value; the grooves left are returned in their order.
        /// </summary>
        public List<double> ManageScanDepth(List<double> depths)
        {
            return depths.Where(d => !ScanValue.IsUnused(d)).ToList();
        }

        /// <summary>
        /// The handheld result list holds the eight groove fields (outer and inner grooves left and
        /// right, then the four shoulder grooves), the mean depth and the side slip, in that order.
        /// The eight groove fields without the unused ones become the grooves of the scan; the mean
        /// and the side slip are not grooves.
        /// </summary>
        public ScanResultList ManageScanDepthEx2(List<double> depths)
        {
            var result = new ScanResultList();
            foreach (var depth in depths.Take(8))
            {
                if (!ScanValue.IsUnused(depth))
                {
                    result.Add(new ScanValue(depth));
                }
            }
            return result;
        }

        /// <summary>
        /// The side slip picture: toe-in for a positive value, toe-out for a negative one, straight
        /// for zero.
        /// </summary>
        public string ManageToeInOut(int sideSlip)
        {
            if (sideSlip > 0)
                return "ToeIn.png";
            if (sideSlip < 0)
                return "ToeOut.png";
            return "ToeStraight.png";
        }

        /// <summary>
        /// Depths are shown with one decimal, on screen and in what is sent.
        /// </summary>
        public string FormatMinScanValue(double value)
        {
            return value.ToString("0.0");
        }

        /// <summary>
        /// The ARGB colour of a rating (TyreTreadData); an unknown rating shows neutral.
        /// </summary>
        public uint GetTyreColor(ColorId colorId)
        {
            switch (colorId)
            {
                case ColorId.Green: return TyreTreadData.TireOkColor;
                case ColorId.Yellow: return TyreTreadData.TireWarningColor;
                case ColorId.Red: return TyreTreadData.TireErrorColor;
                default: return TyreTreadData.TireNeutralColor;
            }
        }

        /// <summary>
        /// With the dark theme an image has a "_Dark" variant: "TyrePos_SingleLeft.png" becomes
        /// "TyrePos_SingleLeft_Dark.png". An empty name stays empty.
        /// </summary>
        public string GetDarkOrLightThemeImageName(string imageName)
        {
            if (string.IsNullOrEmpty(imageName) || Application.Current?.RequestedTheme != OSAppTheme.Dark)
                return imageName;

            var dot = imageName.LastIndexOf('.');
            return dot < 0 ? imageName + "_Dark" : imageName.Substring(0, dot) + "_Dark" + imageName.Substring(dot);
        }
        #endregion
    }
}
