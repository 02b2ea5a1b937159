/*
 * Runs an in-ground tyre tread scan for the current axle over the gateway link and turns the
 * replies into display rows. Appearing or Retry sends command 20, then a background loop polls
 * with command 21 until a command 22 reply brings the tyre mask or 60 polls pass. The mask is
 * split into single-tyre bits, and each tyre is requested with command 23, one at a time; every
 * command 24 reply adds a row to a temporary list and triggers the next request. When all are in,
 * UpdateGui publishes the rows and enables OK, which sends each position's colour and minimum
 * depth.
 */
using System.Windows.Input;
using System.Threading.Tasks;
using TelroZa.Core.Interfaces;
using TelroZa.Core.Services.Interfaces;
using System;
using TelroZa.Core.Models;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TelroZa.Core.Events;
using Xamarin.Forms;
using TelroZa.Core.AppControl;
using TelroZa.Core.Helpers;
using TelroZa.Core.Services;
using TelroZa.Core.Enums;

namespace TelroZa.Core.ViewModels.TyreTest
{
    public class TyreInGroundScanViewModel : TyreTreadBase
    {
        /// <summary>
        /// Single-bit flags inside the received tyre mask: bits 7 and 6 are the left outer and
        /// inner tyres, bits 1 and 0 the right inner and outer. The same values are sent back as
        /// the tyre selector in command 23.
        /// </summary>
        private const int LeftOuterTyreMask = 0b10000000;
        private const int LeftInnerTyreMask = 0b01000000;
        private const int RightInnerTyreMask = 0b00000010;
        private const int RightOuterTyreMask = 0b00000001;

        /// <summary>
        /// Created once in the constructor as relay commands and bound by the page.
        /// </summary>
        public ICommand OkCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand RetryCommand { get; set; }
      
        /// <summary>
        /// Rows shown on the page. The list is replaced as a whole: it is emptied at scan start and
        /// filled by UpdateGui. The setter only notifies when the reference changes, so editing the
        /// list in place would not refresh the page.
        /// </summary>
        private List<TyreTreadInGroundScanData> tireTreadAxelInGroundData;
        public List<TyreTreadInGroundScanData> TireTreadAxelInGroundModels
        {
            get => tireTreadAxelInGroundData;
            set
            {
                if (value != tireTreadAxelInGroundData)
                {
                    tireTreadAxelInGroundData = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Disabled while a scan runs, and enabled again on timeout, error, empty mask or
        /// completion.
        /// </summary>
        private bool retryButtonEnabled;
        public bool RetryButtonEnabled
        {
            get => retryButtonEnabled;
            set
            {
                if (value != retryButtonEnabled)
                {
                    retryButtonEnabled = value;
                    OnPropertyChanged();
                }
            }
        }


        /// <summary>
        /// Set true only by UpdateGui, so OK can send results only after every tyre in the mask has
        /// been collected.
        /// </summary>
        private bool okButtonEnabled;
        public bool OkButtonEnabled
        {
            get => okButtonEnabled;
            set
            {
                if (value != okButtonEnabled)
                {
                    okButtonEnabled = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Cleared at each scan request and set when UpdateGui publishes the finished rows.
        /// </summary>
        private bool showScanResult;

        public bool ShowScanResult
        {
            get => showScanResult;
            set
            {
                if (value != showScanResult)
                {
                    showScanResult = value;
                    OnPropertyChanged();
                }
            }
        }
        
        private bool pollServer;/// Flag for pollserver
        
        private  bool rescanVisible;/// Controls the visiblity of rescan button.
        public bool RescanVisible
        {
            get => rescanVisible;
            set
            {
                if (value != rescanVisible)
                {
                    rescanVisible= value;
                    OnPropertyChanged();
                }
            }
        }

        private bool waitbarActive;    /// Waitbar visibility.
        
        public bool WaitbarActive
        {
            get => waitbarActive;
            set
            {
                if (value != waitbarActive)
                {
                    waitbarActive = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Position in tyreMaskResolved of the tyre whose result is being requested. It is reset to
        /// 0 when a mask arrives and advanced after each command 24 reply.
        /// </summary>
        private int tyreCollectIndex; /// Index for deleting tyremask
        
        private int inGroundPollCounter;///Used to break pollserver after n times
        private List<int> tyreMaskResolved;/// List of all tyremasks. Used to sync tyre results. Double axles - too lists for one axle.
        
        /// <summary>
        /// The two event subscriptions are how gateway replies reach this view model: one handler
        /// for the mask answer and one for each tyre's data.
        /// </summary>
        public TyreInGroundScanViewModel(ISettingsMenuHandler settingsMenuHandler, IDataService dataService) : base(settingsMenuHandler, dataService)
        {
            OkCommand = new RelayCommand(OkPressed);
            CancelCommand = new RelayCommand(CancelPressed);
            RetryCommand = new RelayCommand(RetryPressed);

            TyreTreadEvent.NotifyPollForTyreMaskInGround += NotifyPollForTyreMaskInGround;
            TyreTreadEvent.DataFromIngroundScanner += DataFromIngroundScanner;
        }

        /// <summary>
        /// Every appearance starts a fresh scan, so returning to the page discards any earlier
        /// rows.
        /// </summary>
        public override void OnAppearing()
        {
            RequestScan();
        }
      
        /// Sends scancommand to gateway. Shows wait.
        private void RequestScan()
        {
            // Wait indicator on, and Retry, OK and the result panel off, until polling or
            // collection finishes.
            WaitbarActive = true;
            {
                // Chained assignment: both buttons become false, and reset also holds false for
                // ShowScanResult.
                var reset = RetryButtonEnabled = OkButtonEnabled = false;
                ShowScanResult = reset;
            }
            StatusMessage = string.Empty;///Clear eventual previous error message
            // Fresh temporary list for this scan. Rows from an earlier scan are never mixed in,
            // because UpdateGui publishes this list as a whole.
            tireTreadAxelInGroundDataTemp = new List<TyreTreadInGroundScanData>();
            TireTreadAxelInGroundModels = new List<TyreTreadInGroundScanData>();
            var doubleAxle = 0; /// this settins select correct camera in in_ground_scanner.
            // doubleAxle becomes 1 only when the tyre type picker is visible and the chosen type
            // is not the translated "_Summer". Otherwise it stays 0.
            if (TyreTypeVisible)
                doubleAxle = SelectedTyreType != Translate("_Summer", "") ? 1 : 0;

            // Field order and widths make up the packet: a 4-byte command, the test GUID bytes,
            // then 4-byte axle, class and doubleAxle values, in the platform's byte order.
            // Reordering these changes the bytes sent.
            var b = new byte[0].Concat(BitConverter.GetBytes(20)) //Command
                .Concat(StringToByteArray(CoreControl.appControl.CurrentTest.GUID)) /// GuidTest
                .Concat(BitConverter.GetBytes(CurrentAxleNumber)) /// Axlenumber
                .Concat(BitConverter.GetBytes(Vehicleclass)).Concat(BitConverter.GetBytes(doubleAxle)).ToArray(); /// Classnumber

            CoreControl.appControl.CommHost.SendVehicleTyreData(b); /// Sends command to gateway.
            // Resetting the counter before each poll run gives a retry the full 60 attempts again.
            inGroundPollCounter = 0;
            PollServerForTyreMask();
        }

        private void PollServerForTyreMask()
        {
            // The loop runs on a background task that is not awaited, so RequestScan returns at
            // once. It ends only when pollServer is cleared, either here on timeout or by a reply
            // handler or UpdateGui.
            Task.Factory.StartNew(async () =>
            {
                await Task.Delay(Poll_Interval);
                // The first poll is sent only after one Poll_Interval delay following the scan
                // request.
                pollServer = true;
                while (pollServer) /// Polls server until answers
                {
                    WaitbarActive = true;
                    // Trace: the counter starts at 0 and rises by one per pass. Polls go out while
                    // it is 0 to 59, so after 60 polls with no reply the next pass shows the
                    // error.
                    if (pollServer && inGroundPollCounter >= 60) /// No answer. App shows error and brakes loop
                    {
                        /// Gets here if no answer from server.
                        RetryButtonEnabled = true;
                        // Chained assignment clears the wait indicator, the loop flag and Rescan
                        // together. Clearing pollServer here also skips the poll send and the
                        // delay below, so the loop exits.
                        WaitbarActive = pollServer = RescanVisible = false;
                        TireTreadAxelInGroundModels = new List<TyreTreadInGroundScanData>();
                        await LocatorService.DialogMessage.ShowAsync("", "No reply from In-ground scanner");
                    }

                    if (pollServer)/// Brakes loop if server polls complete.
                    {
                        // Poll packet: a 4-byte command 21, the test GUID bytes and a 4-byte axle
                        // number.
                        var b = new byte[0].Concat(BitConverter.GetBytes(21))
                            .Concat(StringToByteArray(CoreControl.appControl.CurrentTest.GUID))
                            .Concat(BitConverter.GetBytes(CurrentAxleNumber)).ToArray();
                        ///Sends polling...
                        CoreControl.appControl.CommHost.SendVehicleTyreData(b);
                    }

                    inGroundPollCounter++; /// Increase pollcounter for eventual error
                    if (pollServer)
                        await Task.Delay(Poll_Interval); ///Waits before polls again.
                }
            });
        }

        /// <summary>
        /// Runs for each mask notification from the gateway. Polling stops first, even if the
        /// command number below does not match.
        /// </summary>
        private void NotifyPollForTyreMaskInGround(byte[] data)
        {
            pollServer = false; ///Stop loop for polling.

            // The command number is the Int32 at bytes 6 to 9 of the message. Bytes 0 to 5 are not
            // read here.
            var commmandNumber = BitConverter.ToInt32(data.Skip(4 + 2).Take(4).ToArray(),0); ///Ignore 1. and 2. byte.
            if (commmandNumber == 22) ///This to make sure right command
            {
                // Reply layout after the command: the Int32 mask at bytes 10 to 13, an ok flag at
                // byte 14 (any nonzero byte is true), then a 256-byte status text from byte 15.
                var tyreMask = BitConverter
                    .ToInt32(data.Skip(4 + 2 + 4).Take(4).ToArray(), 0); ///TyreMask. 128 = left outer, 64 = left inner, 2 = right inner, 1 = right outer - meaning twin tyres on one axle. 

                var ok = BitConverter
                    .ToBoolean(data.Skip(4 + 2 + 4 + 4).Take(1)
                        .ToArray(), 0); ///Did server manage to answer correctly?
                var status = StringLib.ByteArrayToString(data.Skip(4 + 2 + 4 + 4 + 1).Take(256).ToArray()).Trim(); ///Error is anny

                if (ok) /// Go 
                {
                    // A mask of zero, or a negative one, goes to the "no tyres" branch.
                    if (tyreMask > 0)
                    {
                        // The index and list are reset before collecting, so a rescan starts from
                        // the first tyre again.
                        tyreCollectIndex = 0;
                        tyreMaskResolved = new List<int>();
                        // The fixed test order left outer, left inner, right inner, right outer
                        // sets the request order and so the row order. Example: mask 195
                        // (128+64+2+1) gives four entries and twin display. Mask 129 (128+1) gives
                        // two outer entries and single display.
                        if ((tyreMask & LeftOuterTyreMask) > 0)
                            tyreMaskResolved.Add(LeftOuterTyreMask);
                        if ((tyreMask & LeftInnerTyreMask) > 0)
                            tyreMaskResolved.Add(LeftInnerTyreMask);
                        if ((tyreMask & RightInnerTyreMask) > 0)
                            tyreMaskResolved.Add(RightInnerTyreMask);
                        if ((tyreMask & RightOuterTyreMask) > 0)
                            tyreMaskResolved.Add(RightOuterTyreMask);
                        ///Sets visiblity accordingly.
                        DoubleTyresVisible = tyreMaskResolved.Count > 2 || tyreMaskResolved.Contains(LeftInnerTyreMask) || tyreMaskResolved.Contains(RightInnerTyreMask);
                        CollectTyreMaskResolved(); /// Start collecting separat tyres
                    }
                    else
                    {
                        ///Action when there are no tyres in tyremask!
                        WaitbarActive = false;
                        // Chained assignment shows Rescan and enables Retry, so the user can start
                        // a new scan.
                        RescanVisible = RetryButtonEnabled =true;
                        LocatorService.DialogMessage.ShowAsync("", "No tyres detected in scanner");
                    }
                }
                else
                {
                    //// App gets here if someting is worng..unspecified.
                    WaitbarActive = false;
                    // A failed answer leaves the rows empty and shows the trimmed status text in
                    // StatusMessage.
                    RescanVisible = RetryButtonEnabled = true;
                    StatusMessage = string.Format("Error in tyremask: {0}", status);
                }
            }
        }

        /// <summary>
        /// Drives collection one tyre at a time. Each call either requests the tyre at
        /// tyreCollectIndex or, once the index passes the last entry, publishes the rows. The next
        /// call comes from DataFromIngroundScanner after each reply, so the stack does not deepen
        /// across tyres.
        /// </summary>
        private void CollectTyreMaskResolved()
        {
            /// Recursive loop to resolve received tyremask
            if (tyreCollectIndex <= tyreMaskResolved.Count - 1)
            {
                CollectTyre(tyreMaskResolved[tyreCollectIndex]);
            }
            else
            {
                ///This updates the gui.
                UpdateGui();
            }
        }
        /// <summary>
        /// Request packet: a 4-byte command 23, the 4-byte class, the GUID bytes, the 4-byte axle
        /// and the 4-byte single-bit mask. Here the class comes before the GUID, unlike the scan
        /// request.
        /// </summary>
        private void CollectTyre(int tyreMask)
        {
            var b = new byte[0].Concat(BitConverter.GetBytes(23))/// Command to get tyreresults
                .Concat(BitConverter.GetBytes(Vehicleclass))/// 
                .Concat(StringToByteArray(CoreControl.appControl.CurrentTest.GUID)) ///GUID of test
                .Concat(BitConverter.GetBytes(CurrentAxleNumber)) ///Axle
                .Concat(BitConverter
                    .GetBytes(tyreMask)).ToArray(); /// TyreMask to distinct right, left,single or double

            CoreControl.appControl.CommHost.SendVehicleTyreData(b);/// Sends
        }

        /// <summary>
        /// Runs for each tyre-data message. Only command 24 is handled, and each accepted message
        /// adds one row and moves on to the next tyre.
        /// </summary>
        private void DataFromIngroundScanner(byte[] data)
        {
            ///Sorts out wrong commado
            var commmandNumber = BitConverter.ToInt32(data.Skip(4 + 2).Take(4).ToArray(), 0);
            if (commmandNumber == 24)
            {
                ///Retrives data from gateway
                var tyreSide = BitConverter
                    .ToInt32(data.Skip(4 + 2 + 4 + 4).Take(4).ToArray(), 0);/// Side of tyre. 0 = left, 1 = right.
                // The twin position is the Int32 at bytes 18 to 21.
                var tyrePosition = BitConverter
                    .ToInt32(data.Skip(4 + 2 + 4 + 4 + 4).Take(4).ToArray(), 0);/// Position on twin tyres. 1 = outer, 2 = inner.
               
                ///Scanvalue for 10 potential grooves! If number is 777.7 that tells that app should not use value.
                var scanValue1 = BitConverter.ToDouble(data.Skip(4 + 2 + 4 + 4 + 4 + 4).Take(8).ToArray(), 0);
                // The ten 8-byte doubles sit back to back from byte 22, at offsets 22, 30, 38 and
                // so on up to 94, ending at byte 101.
                var scanValue2 = BitConverter.ToDouble(data.Skip(4 + 2 + 4 + 4 + 4 + 4 + 8).Take(8).ToArray(), 0);
                var scanValue3 = BitConverter.ToDouble(data.Skip(4 + 2 + 4 + 4 + 4 + 4 + 8 + 8).Take(8).ToArray(), 0);
                var scanValue4 = BitConverter.ToDouble(data.Skip(4 + 2 + 4 + 4 + 4 + 4 + 8 + 8 + 8).Take(8).ToArray(), 0);
                var scanValue5 = BitConverter.ToDouble(data.Skip(4 + 2 + 4 + 4 + 4 + 4 + 8 + 8 + 8 + 8).Take(8).ToArray(), 0);
                var scanValue6 = BitConverter.ToDouble(data.Skip(4 + 2 + 4 + 4 + 4 + 4 + 8 + 8 + 8 + 8 + 8).Take(8).ToArray(), 0);
                var scanValue7 = BitConverter.ToDouble(data.Skip(4 + 2 + 4 + 4 + 4 + 4 + 8 + 8 + 8 + 8 + 8 + 8).Take(8).ToArray(), 0);
                var scanValue8 = BitConverter.ToDouble(data.Skip(4 + 2 + 4 + 4 + 4 + 4 + 8 + 8 + 8 + 8 + 8 + 8 + 8).Take(8).ToArray(), 0);
                var scanValue9 = BitConverter.ToDouble(data.Skip(4 + 2 + 4 + 4 + 4 + 4 + 8 + 8 + 8 + 8 + 8 + 8 + 8 + 8).Take(8).ToArray(), 0);
                var scanValue10 = BitConverter.ToDouble(data.Skip(4 + 2 + 4 + 4 + 4 + 4 + 8 + 8 + 8 + 8 + 8 + 8 + 8 + 8 + 8).Take( 8).ToArray(), 0);
               
                ///Side slip value used for the toe in / toe out image.
                var sideSlip = BitConverter.ToInt32(data.Skip(4 + 2 + 4 + 4 + 4 + 4 + 8 + 8 + 8 + 8 + 8 + 8 + 8 + 8 + 8 + 8).Take(4).ToArray(), 0);
                
                // Color status of tyre.
                var colorStatus = BitConverter.ToInt32(data.Skip(4 + 2 + 4 + 4 + 4 + 4 + 8 + 8 + 8 + 8 + 8 + 8 + 8 + 8 + 8 + 8 + 4).Take(4).ToArray(), 0);
                
                // After the side slip (bytes 102 to 105) and colour (bytes 106 to 109), every
                // remaining byte from 110 onward is the image. Take stops at the end of the array.
                var image = data.Skip(4 + 2 + 4 + 4 + 4 + 4 + 8 + 8 + 8 + 8 + 8 + 8 + 8 + 8 + 8 + 8 + 4 + 4).Take(data.Length - (4 + 2 + 4 + 4 + 4 + 4 + 8 + 8 + 8 + 8 + 8 + 8 + 8 + 8 + 8 + 8 + 4 + 4)).ToArray();

                var tyreTreadInGroundScanData = new TyreTreadInGroundScanData();
                
                // The filtered values feed both the per-groove fields and the minimum below. Min
                // throws on an empty list, so ManageScanDepth must return at least one value.
                var scanValues = ManageScanDepth(
                    new List<double>() { scanValue1, scanValue2, scanValue3, scanValue4, scanValue5, scanValue6, scanValue7, scanValue8, scanValue9, scanValue10 });///Client sets scan value to 777.7 if not used.

                ///Handles scan values. Sets Visiblity and other as needed!
                ManageScanValues(scanValues,tyreTreadInGroundScanData);
              
                tyreTreadInGroundScanData.AxleNr = Translate("_Axle ", "") + CurrentAxleNumber;

                // The smallest filtered depth is what OK later sends for this tyre position.
                tyreTreadInGroundScanData.MinScanValue = scanValues.Min();
                tyreTreadInGroundScanData.MinScanValueText = FormatMinScanValue(tyreTreadInGroundScanData.MinScanValue);
                
                ///Sets Grrn = 0, Yello = 1 or red = 2
                tyreTreadInGroundScanData.ColorIdentifier = (ColorId)colorStatus;

                ///Saves image of scan.
                tyreTreadInGroundScanData.ScanImageByteArray = image;

                ///Gets correct image for toe in /toe out []\  |\ /| \[] of right or left axle. It comes as ints on byre array. ex 111
                tyreTreadInGroundScanData.ToeInOutImage = ManageToeInOut(sideSlip);
                tyreTreadInGroundScanData.ToeInOutText = Translate("_SideSlip", "");
                
                ///Sets on single axle left or right image of tyre.                
                if (tyreSide == 0)
                {
                    // DoubleTyresVisible was set from the mask before collection began, so it
                    // decides whether twin or single images apply. A side other than 0 or 1 sets
                    // neither Index nor image.
                    if (DoubleTyresVisible)
                    {
                        // In twin mode, a position other than 1 or 2 leaves Index at its default
                        // and no image chosen.
                        if (tyrePosition == 1)
                        {
                            tyreTreadInGroundScanData.Index = TyreIndex.LeftOuter;
                            tyreTreadInGroundScanData.TyreIndexImage = "TyrePos_DoubleLeftOuter.png";
                        }
                        else if (tyrePosition == 2)
                        {
                            tyreTreadInGroundScanData.Index = TyreIndex.LeftInner;
                            tyreTreadInGroundScanData.TyreIndexImage = "TyrePos_DoubleLeftInner.png";
                        }
                    }
                    else
                    {
                        // In single mode, a left tyre is stored as LeftOuter. CollectAndSendData
                        // therefore fills the outer fields for it.
                        tyreTreadInGroundScanData.Index = TyreIndex.LeftOuter;
                        tyreTreadInGroundScanData.TyreIndexImage = "TyrePos_SingleLeft.png";
                    }
                    
                }
                else if (tyreSide == 1)
                {
                    if (DoubleTyresVisible)
                    {
                        if (tyrePosition == 1)
                        {
                            tyreTreadInGroundScanData.Index = TyreIndex.RightOuter;
                            tyreTreadInGroundScanData.TyreIndexImage = "TyrePos_DoubleRightOuter.png";
                        }
                        else if (tyrePosition == 2)
                        {
                            tyreTreadInGroundScanData.Index = TyreIndex.RightInner;
                            tyreTreadInGroundScanData.TyreIndexImage = "TyrePos_DoubleRightInner.png";
                        }
                    }
                    else
                    {
                        tyreTreadInGroundScanData.Index = TyreIndex.RightOuter;
                        tyreTreadInGroundScanData.TyreIndexImage = "TyrePos_SingleRight.png";
                    }
                }

                // The light or dark theme variant is applied after the base image name has been
                // chosen.
                tyreTreadInGroundScanData.TyreIndexImage = GetDarkOrLightThemeImageName(tyreTreadInGroundScanData.TyreIndexImage);
               
                ///Add this to temp list and collect the next tyre.
                tireTreadAxelInGroundDataTemp.Add(tyreTreadInGroundScanData);
                // Advance the index before the next call. Otherwise the same tyre would be
                // requested again.
                tyreCollectIndex++;
                CollectTyreMaskResolved();
            }
        }

        /// <summary>
        /// Rows are built here, away from the page, and swapped in at once by UpdateGui. The page
        /// never sees a half-collected axle.
        /// </summary>
        private List<TyreTreadInGroundScanData> tireTreadAxelInGroundDataTemp;
        /// <summary>
        /// Clears pollServer as well, in case the poll loop is still running, then publishes the
        /// rows and enables OK, Retry, Rescan and the result panel.
        /// </summary>
        private void UpdateGui()
        {
          WaitbarActive =  pollServer = false;
          ///Updates gui with new TyreTreadInGroundScanData
          TireTreadAxelInGroundModels = tireTreadAxelInGroundDataTemp;
          {
              // Chained assignment: b holds true and is reused for the result panel and Rescan.
              var b = RetryButtonEnabled = OkButtonEnabled = true;
              ShowScanResult = RescanVisible =b;
          }
        }

        ///Collects the scan result of all tyres, sends it and goes back.
        protected virtual void OkPressed()
        {
            // Data is sent before navigating back, while TireTreadAxelInGroundModels still holds
            // the published rows.
            CollectAndSendData();
            LocatorService.Navigation.GoBack();
        }

        protected virtual void CancelPressed()
        {
            LocatorService.Navigation.GoBack();
        }

        /// <summary>
        /// Maps each row to its position in one TyreTreadInGroundData. If two rows share an Index,
        /// the later one wins. Positions with no row keep that object's default values.
        /// </summary>
        private void CollectAndSendData()
        {
            var inGroundData = new TyreTreadInGroundData();
            foreach (var data in TireTreadAxelInGroundModels)
            {
                switch (data.Index)
                {
                    case TyreIndex.LeftOuter:
                        inGroundData.LeftOuterTyreColorId= data.ColorIdentifier;
                        inGroundData.LeftOuterTyreMinScanDepth= data.MinScanValue;
                        break;
                    case TyreIndex.LeftInner:
                        inGroundData.LeftInnerTyreColorId= data.ColorIdentifier;
                        inGroundData.LeftInnerTyreMinScanDepth= data.MinScanValue;
                        break;
                    case TyreIndex.RightOuter:
                        inGroundData.RightOuterTyreColorId= data.ColorIdentifier;
                        inGroundData.RightOuterTyreMinScanDepth= data.MinScanValue;
                        break;
                    case TyreIndex.RightInner:
                        inGroundData.RightInnerTyreColorId= data.ColorIdentifier;
                        inGroundData.RightInnerTyreMinScanDepth= data.MinScanValue;
                        break;
                }
            }

            // The null-conditional invoke does nothing when no handler is attached.
            TyreTreadEvent.TyreScanCompletedInGround?.Invoke(inGroundData);
        }

        /// User request retry = new scan same as first start
        private void RetryPressed()
        {
            RequestScan();
        }

        /// <summary>
        /// Fills at most six groove fields. Values past index 5 match no case and are dropped.
        /// Example: four values make TreadValue1 to 4 visible, while 5 and 6 stay hidden because of
        /// the reset above.
        /// </summary>
        private void ManageScanValues(List<double> scanValues, TyreTreadInGroundScanData tyreData)
        {
            /// Reset
            tyreData.TreadValue1Visible = tyreData.TreadValue2Visible = tyreData.TreadValue3Visible =
                tyreData.TreadValue4Visible = tyreData.TreadValue5Visible = tyreData.TreadValue6Visible = false;
            ///Sets data correctly regardlesss of number of grooves (max allowed = 6)
            for (var i = 0; i < scanValues.Count; i++)
            {
                ///Format uses same rules for app and protocols
                switch (i)
                {
                    case 0:
                        tyreData.TreadValue1 = FormatMinScanValue(scanValues[0]);
                        tyreData.TreadValue1Visible = true;
                        break;
                    case 1:
                        tyreData.TreadValue2 = FormatMinScanValue(scanValues[1]);
                        tyreData.TreadValue2Visible = true;
                        break;
                    case 2:
                        tyreData.TreadValue3 = FormatMinScanValue(scanValues[2]);
                        tyreData.TreadValue3Visible = true;
                        break;
                    case 3:
                        tyreData.TreadValue4 = FormatMinScanValue(scanValues[3]);
                        tyreData.TreadValue4Visible = true;
                        break;
                    case 4:
                        tyreData.TreadValue5 = FormatMinScanValue(scanValues[4]);
                        tyreData.TreadValue5Visible = true;
                        break;
                    case 5:
                        tyreData.TreadValue6 = FormatMinScanValue(scanValues[5]);
                        tyreData.TreadValue6Visible = true;
                        break;
                }
            }
        }
    }
    }
