/*
 * Drives the page that takes tyre tread depth readings from a handheld scanner through a server
 * link, either one tyre at a time or, in automatic mode, across every tyre of every axle in a
 * fixed walking order. Requests go out as byte packets through CommHost.SendVehicleTyreData, and a
 * polling loop resends a poll packet until a reply arrives through the DataFromHandheldSigmaVision
 * event. That handler parses the reply, loads the groove depths into scanResult and sets the
 * button and image properties the view binds to. In manual mode OK reports one tyre's result and
 * navigates back; in automatic mode a timer or OK moves on to the next tyre until
 * AutomaticModeDone reports all axles. The pollServer flag is shared between the polling loop, the
 * reply handler and cancel, and clearing it is what ends a poll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using TelroZa.Core.Models;
using TelroZa.Core.Interfaces;
using TelroZa.Core.Enums;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.Settings;
using TelroZa.Core.Helpers;
using TelroZa.Core.AppControl;
using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.ViewModels.Interfaces;
using TelroZa.Core.Events;
using TelroZa.Core.Services;
using Xamarin.Forms;
using System.ComponentModel;

namespace TelroZa.Core.ViewModels.TyreTest
{
	public class TyreHandheldScanViewModel : TyreTreadBase
	{
		/// <summary>
		/// Per-axle results for automatic mode, one entry per tread model; stays null until
		/// AutomaticModeInitialize runs, and SetMinDepth returns early while it is null.
		/// </summary>
		private List<TyreTreadDataAutomaticModelHandheld> AutomaticModelHandheldData;
		/// <summary>
		/// Milliseconds a successful automatic scan stays on screen before the timer moves on, set
		/// in AutomaticModeInitialize.
		/// </summary>
		private int ShowScanImageTime;
		/// <summary>
		/// Created only in AutomaticModeInitialize, so it is null in manual mode and every use goes
		/// through ?.
		/// </summary>
		public IThreadPoolTimerWrapper ShowScanImageTimer { get; set; }
		/// <summary>
		/// Declared with new, so it hides the base class's AbortCommand; here it runs the
		/// confirmation flow in QueryAbortTest.
		/// </summary>
		public new ICommand AbortCommand { get; set; }
		public ICommand CancelCommand { get; set; }
		public ICommand OKCommand { get; set; }
		public ICommand RetryCommand { get; set; }
		public ICommand ReconnectCommand { get; set; }
		public ICommand DisconnectCommand { get; set; }
		public ICommand ConnectCommand { get; set; }
		public ICommand SelectCommand { get; set; }

		/// <summary>
		/// Spacing between groove items, shrinking as more grooves are shown. On iOS the count is
		/// capped at 8, and 3 grooves give 4 + (8 − 3) × 5 = 29; elsewhere 3 grooves give 10 + (10
		/// − 3) × 15 = 115.
		/// </summary>
		public int ItemSpacing
		{
			get { return CoreControl.appControl.Platform == PlatformType.iOS ? 4 + (8 - Math.Min(scanResult.Count, 8)) * 5 : 10 + (10 - scanResult.Count) * 15; }
		}

		/// <summary>
		/// Set while a connect or scan poll loop runs; clearing it from the reply handler, cancel
		/// or abort is what ends the loop.
		/// </summary>
		private bool pollServer;
		public bool PollServer
		{
			get { return pollServer; }
			set
			{
				// CountDownTime and RearrangeButtonPanel depend on this flag, so their bindings
				// are refreshed along with it.
				if (value != pollServer)
				{
					pollServer = value;
					OnPropertyChanged("PollServer");
					OnPropertyChanged("CountDownTime");
					OnPropertyChanged("RearrangeButtonPanel");
					OnButtonVisibilityChanged?.Invoke();
				}
			}
		}

		public bool pollingForData;
		public bool PollingForData
		{
			// Reads false whenever PollServer is off, even if the backing field is still set, so
			// the waiting text cannot report a data wait once polling has stopped.
			get { return pollingForData && PollServer; }
			set
			{
				if (value != pollingForData)
				{
					pollingForData = value;
					OnPropertyChanged("PollingForData");
				}
			}
		}

		public bool RearrangeButtonPanel
		{
			get { return true; }
		}

		private bool reconnectButtonEnabled;
		public bool ReconnectButtonEnabled
		{
			get { return reconnectButtonEnabled; }
			set
			{
				if (value != reconnectButtonEnabled)
				{
					reconnectButtonEnabled = value;
					OnPropertyChanged("ReconnectButtonEnabled");
					OnButtonVisibilityChanged?.Invoke();
				}
			}
		}

		private bool reconnectVisible;
		public bool ReconnectVisible
		{
			get { return reconnectVisible; }
			set
			{
				if (value != reconnectVisible)
				{
					reconnectVisible = value;
					OnPropertyChanged("ReconnectVisible");
					OnButtonVisibilityChanged?.Invoke();
				}
			}
		}

		private bool rescanVisible;
		public bool RescanVisible
		{
			get { return rescanVisible; }
			set
			{
				if (value != rescanVisible)
				{
					rescanVisible = value;
					OnPropertyChanged("RescanVisible");
					OnButtonVisibilityChanged?.Invoke();
				}
			}
		}

		public string TreadValueDescription
		{
			get { return Translate("_TreadDepth") + " (Min)"; }
		}

		public string AxleNr
		{
			// The getter builds the label from CurrentAxleNumber; the setter ignores its value and
			// only raises a change when the value differs from the current label, so assigning
			// string.Empty works as a refresh.
			get { return Translate("_Axle ") + CurrentAxleNumber; }
			set
			{
				if (value != Translate("_Axle ") + CurrentAxleNumber)
				{
					OnPropertyChanged("AxleNr");
				}
			}
		}

		public string TreadValueText
		{
			// Formats the minimum depth with the unit from the app settings: " mm" for millimetres
			// and " inches" for any other unit.
			get { return FormatMinScanValue(minTreadDepth) + (CoreControl.appControl.Settings.ScannerUnits == TyreScannerUnits.mm ? " mm" : " inches"); }
		}

		private double minTreadDepth;
		/// <summary>
		/// Raises changes for the colour and text properties derived from the depth, so assigning
		/// this property refreshes all of them.
		/// </summary>
		private double MinTreadDepth
		{
			get { return minTreadDepth; }
			set
			{
				minTreadDepth = value;
				OnPropertyChanged("MinTreadDepth");
				OnPropertyChanged("TreadValueTextColor");
				OnPropertyChanged("TreadValueBackgroundColor");
				OnPropertyChanged("TreadValueText");
			}
		}

		public ColorId TreadValueColorId
		{
			get { return EvaluateMinDepth(minTreadDepth); }
		}

		public uint TreadValueBackgroundColor
		{
			get { return GetTyreColor(TreadValueColorId); }
		}

		public Color TreadValueTextColor
		{
			// Black text on the yellow warning colour, white on every other colour.
			get { return TreadValueColorId == ColorId.Yellow ? Color.Black : Color.White; }
		}

		public string TyreIndexImage
		{
			// Maps the current tyre position to a picture, choosing a double-tyre or single-tyre
			// picture for outer positions; an unknown position yields an empty string and skips
			// the theme lookup.
			get
			{
				var result = string.Empty;
				switch (CurrentTireIndex)
				{
					case TyreIndex.LeftOuter:
						result = DoubleTyresVisible ?
							"TyrePos_DoubleLeftOuter.png" :
							"TyrePos_SingleLeft.png";
						break;
					case TyreIndex.LeftInner:
						result = "TyrePos_DoubleLeftInner.png";
						break;
					case TyreIndex.RightOuter:
						result = DoubleTyresVisible ? "TyrePos_DoubleRightOuter.png" :
							"TyrePos_SingleRight.png";
						break;
					case TyreIndex.RightInner:
						result = "TyrePos_DoubleRightInner.png";
						break;
				}

				if (result != string.Empty)
				{
					result = GetDarkOrLightThemeImageName(result);
				}

				return result;
			}
			// The setter ignores its value and only raises a change, so callers assign any string
			// to make the view re-read the getter.
			set
			{
				OnPropertyChanged("TyreIndexImage");
			}
		}

		private byte[] imageByteArray;
		public byte[] ImageByteArray
		{
			get { return imageByteArray; }
			set
			{
				if (value != imageByteArray)
				{
					imageByteArray = value;
					OnPropertyChanged("ImageByteArray");
				}
			}
		}

		private bool okButtonEnabled;
		public bool OkButtonEnabled
		{
			get { return okButtonEnabled; }
			set
			{
				if (value != okButtonEnabled)
				{
					okButtonEnabled = value;
					OnPropertyChanged("OkButtonEnabled");
					OnButtonVisibilityChanged?.Invoke();
				}
			}
		}

		private bool cancelButtonEnabled;
		public bool CancelButtonEnabled
		{
			get { return cancelButtonEnabled; }
			set
			{
				if (value != cancelButtonEnabled)
				{
					cancelButtonEnabled = value;
					OnPropertyChanged("CancelButtonEnabled");
					OnButtonVisibilityChanged?.Invoke();
				}
			}
		}

		private bool showNotConnectedImage;
		public bool ShowNotConnectedImage
		{
			get { return showNotConnectedImage; }
			set
			{
				if (value != showNotConnectedImage)
				{
					showNotConnectedImage = value;
					OnPropertyChanged("ShowNotConnectedImage");
				}
			}
		}

		private bool retryButtonEnabled;
		public bool RetryButtonEnabled
		{
			get { return retryButtonEnabled; }
			set
			{
				if (value != retryButtonEnabled)
				{
					retryButtonEnabled = value;
					OnPropertyChanged("RetryButtonEnabled");
					OnButtonVisibilityChanged?.Invoke();
				}
			}
		}

		private bool showResult;
		public bool ShowResult
		{
			get { return showResult; }
			set
			{
				if (value != showResult)
				{
					showResult = value;
					OnPropertyChanged("ShowResult");
				}
			}
		}

		private string treadValueText;

		private string toeInOutText;
		public string ToeInOutText
		{
			get { return toeInOutText; }
			set
			{
				if (value != toeInOutText)
				{
					toeInOutText = value;
					OnPropertyChanged("ToeInOutText");
				}
			}
		}

		private string toeInOutImage;
		public string ToeInOutImage
		{
			get { return toeInOutImage; }
			set
			{
				if (value != toeInOutImage)
				{
					toeInOutImage = value;
					OnPropertyChanged("ToeInOutImage");
				}
			}
		}

		private bool waitbarActive;
		public bool WaitbarActive
		{
			get { return waitbarActive; }
			set
			{
				if (value != waitbarActive)
				{
					waitbarActive = value;
					// ShowResult always takes the opposite value, so the result area hides while
					// the wait bar shows.
					ShowResult = !value;
					// WaitingMeassage is re-read only when the bar turns on, so PollingForData
					// must be set before this property for the right text; PollServerForScanResult
					// sets it first in both branches.
					if (value)
					{
						OnPropertyChanged("WaitingMeassage");
					}
					OnPropertyChanged("WaitbarActive");
				}
			}
		}

		/// <summary>
		/// Counts poll iterations for the current request; drives CountDownTime and the timeouts in
		/// PollServerForScanResult, and is reset to 0 before each poll starts.
		/// </summary>
		private int pollCounter;
		private TSettings settings;
		/// <summary>
		/// True while a dialog is open; the poll loops stop counting while it is set, so the
		/// countdown pauses.
		/// </summary>
		private bool inQuery;
		public string WaitingMeassage
		{
			get
			{
				return PollingForData ? Translate("_WaitingForData") : Translate("_Connecting");
			}
		}

		/// <summary>
		/// Manual-mode result for one tyre, built on a good scan reply and completed and reported
		/// by OkPressed.
		/// </summary>
		private TyreTreadHandheldData scanData;

		public ScanResult scanResult { get; } = new ScanResult();

		/// <summary>
		/// The two handlers hooked here feed reply data and groove selection changes into this view
		/// model.
		/// </summary>
		public TyreHandheldScanViewModel(ISettingsMenuHandler settingsMenuHandler, TSettings settings, IDataService dataService) : base(settingsMenuHandler, dataService)
		{
			this.settings = settings;
			ToeInOutText = Translate("_SideSlip");
			ShowNotConnectedImage = false;

			AbortCommand = new RelayCommand(ExecuteAbortCommand);
			OKCommand = new RelayCommand(OkPressed);
			CancelCommand = new RelayCommand(CancelPressed);
			RetryCommand = new RelayCommand(RetryPressed);
			ReconnectCommand = new RelayCommand(Reconnect);
			ConnectCommand = new RelayCommand(ExecuteConnectCommand);
			DisconnectCommand = new RelayCommand(ExecuteDisconnectCommand);

			SelectCommand = new RelayCommand<string>(ToggleGrooveSelection);
			TyreTreadEvent.DataFromHandheldSigmaVision += DataFromHandheldSigmaVision;
			scanResult.ItemPropertyChanged += ScanValueHasChanged;
			MyDebug.includeTimeStamp = true;
		}


		/// <summary>
		/// Sends a disconnect for the last connected scanner on a worker task, then shows a restart
		/// notice on another task; the notice appears even when no scanner name is known and
		/// nothing is sent.
		/// </summary>
		private void ExecuteDisconnectCommand()
		{
            Task.Factory.StartNew(async () =>
			{
				if (!string.IsNullOrEmpty(previousScannerConnected))
				{
					ShowScanImageTimer?.Stop();
					ReconnectButtonEnabled = false;
					ToeInOutImage = string.Empty;
					ImageByteArray = null;
					ShowNotConnectedImage = true;
					// The scanner name is copied into a fixed 256-byte zero-padded field; CopyTo
					// throws if its bytes exceed 256.
					byte[] scanner_Obj = new byte[256];
					StringToByteArray(previousScannerConnected).CopyTo(scanner_Obj, 0);
					// Packet layout: command as a 4-byte int, the test GUID bytes, then the
					// 256-byte scanner field.
					var byteD_scannerdisconnect = BitConverter.GetBytes((int)TyreTreadCommands.DisconnectRequestHandheld)
							.Concat(StringToByteArray(CoreControl.appControl.CurrentTest.GUID)).Concat(scanner_Obj).ToArray();
					CoreControl.appControl.CommHost.SendVehicleTyreData(byteD_scannerdisconnect);
				}
			});
			IDialogMessageService dialogMessageService = new LocatorService().DialogMessageService();
			Task.Run(() => dialogMessageService.ShowAsync(Translate("_Disconnecting"), Translate("_RestartAndConnectScanner")));
		}

		/// <summary>
		/// Uses the same packet start as the disconnect, adds the vehicle class and a tyre type,
		/// then starts the connect poll loop with a fresh counter.
		/// </summary>
		private void ExecuteConnectCommand()
		{
			Task.Factory.StartNew(async () =>
			{
				if (!string.IsNullOrEmpty(previousScannerConnected))
				{
					ShowScanImageTimer?.Stop();
					ReconnectButtonEnabled = false;
					ToeInOutImage = string.Empty;
					ImageByteArray = null;
					ShowNotConnectedImage = true;
					byte[] scanner_Obj = new byte[256];
					StringToByteArray(previousScannerConnected).CopyTo(scanner_Obj, 0);
					// Tyre type is 0 when the tyre type picker is hidden or summer is selected,
					// and 1 otherwise.
					var tyreType = 0;
					if(TyreTypeVisible)
					{
						tyreType = SelectedTyreType == Translate("_Summer") ? 0 : 1;
					}

					var byteD_scannerconnect = BitConverter.GetBytes((int)TyreTreadCommands.ConnectRequestHandheld)
							.Concat(StringToByteArray(CoreControl.appControl.CurrentTest.GUID)).Concat(BitConverter.GetBytes(Vehicleclass)).Concat(scanner_Obj).Concat(BitConverter.GetBytes(tyreType)).ToArray();
					CoreControl.appControl.CommHost.SendVehicleTyreData(byteD_scannerconnect);
					pollCounter = 0;
					PollServerForScanResult(TyreTreadCommands.ConnectRequestPollHandheld);
				}
			});
		}

		/// <summary>
		/// Used when a scan poll times out, so the test ends without asking and then tells the user
		/// to restart the scanner.
		/// </summary>
		private void AutoAbortTest()
		{
			AbortTest();
			DisplayAbortNotice();
		}

		private void AbortTest()
		{
            // Stopping the poll first ends any running loop before the server state is reset and
            // the stack pops to the root page.
            PollServer = false;
			ResetServer();
            LocatorService.Navigation.PopToRootAsync();
		}

		public bool isBetaVersion => false;

		/// <summary>
		/// Asks for confirmation; inQuery is held while the dialog is open so the poll countdown
		/// pauses.
		/// </summary>
		private async void QueryAbortTest()
		{
			var title = Translate("_Abort") + PageTitle;
			var message = Translate("_AbortRestartScanner");
			IDialogMessageService dialogMessageService = new LocatorService().DialogMessageService();
			inQuery = true;
			var confirmed = await dialogMessageService.ShowAlertAsync(title, message, "OK", "Cancel");
			inQuery = false;
			if (confirmed)
			{
				AbortTest();
				DisplayAbortNotice();
			}
		}

		/// <summary>
		/// Shows the restart notice on a worker task and sets inQuery, which pauses poll counting.
		/// </summary>
		private void DisplayAbortNotice()
		{
			var title = Translate("_Abort") + PageTitle;
			var message = Translate("_RestartBeforeConnect");
			IDialogMessageService dialogMessageService = new LocatorService().DialogMessageService();
			inQuery = true;
			var buttonActions = new Dictionary<string, Action>()
			{
				{"_Close", new Action(() =>
						{
							inQuery = false;
						})
				}
			};
			Task.Run(() => dialogMessageService.Alert(title, message, "OK", " "));
		}

		private void ExecuteAbortCommand()
		{
            QueryAbortTest();
		}


		/// <summary>
		/// Resets the shown result and disables every action button; inQuery is cleared too so the
		/// countdown runs again.
		/// </summary>
		private void ClearScanResult()
		{
			scanResult.Clear();
			MinTreadDepth = 0.0;
			ToeInOutImage = string.Empty;
			ImageByteArray = null;
			CancelButtonEnabled = false;
			RetryButtonEnabled = false;
			OkButtonEnabled = false;
			ReconnectButtonEnabled = false;
			inQuery = false;
		}

		/// <summary>
		/// Called for any property change of a groove item, such as a selection toggle. Stopping
		/// the timer keeps automatic mode from moving on while the user edits the choice; the
		/// minimum is recomputed over selected grooves only, OK needs at least one selected, and in
		/// automatic mode the new minimum is written to the current tyre's entry.
		/// </summary>
		private void ScanValueHasChanged(object sender, PropertyChangedEventArgs e)
		{
			ShowScanImageTimer?.Stop();
			MyDebug.Write("item property has changed");
            MinTreadDepth = scanResult.MinSelectedDepth();
            OkButtonEnabled = scanResult.HasMinOneSelected();
            if (AutomaticModeEnabled)
			{
				SetMinDepth(CurrentTireIndex, scanResult.MinSelectedDepth());
			}
		}

		/// <summary>
		/// Takes a 1-based groove number from the view: "3" toggles scanResult[2]. Text that does
		/// not parse leaves 0 and is ignored, as is any number above the groove count.
		/// </summary>
		private void ToggleGrooveSelection(string param)
		{
			var I = -1;
			int.TryParse(param, out I);
			if (I > 0 && I <= scanResult.Count)
			{
				I--;
				scanResult[I].ToggleSelection();
			}
		}

		private void RequestScan()
		{
			// Only a handheld scanner outside automatic mode gets a single scan request; every
			// other case starts an automatic run from the first axle.
			if (settings.ScannerType == TyreScannerType.Handheld && !AutomaticModeEnabled)
			{
				OkButtonEnabled = RetryButtonEnabled = false;
				// Packet: command, test GUID, then axle, side and outer position as 4-byte ints.
				var byteD_scanrequest = BitConverter.GetBytes((int)TyreTreadCommands.ScanRequestHandheld)
						.Concat(StringToByteArray(CoreControl.appControl.CurrentTest.GUID))
						.Concat(BitConverter.GetBytes(CurrentAxleNumber))
						.Concat(BitConverter.GetBytes(SideNumberTelroZa))
						.Concat(BitConverter.GetBytes(OuterNumberTelroZa)).ToArray();
				CoreControl.appControl.CommHost.SendVehicleTyreData(byteD_scanrequest);
				pollCounter = 0;
				PollServerForScanResult(TyreTreadCommands.ScanRequestPollHandheld);
				MyDebug.Write("RequestScan", "ScanRequestPollHandheld");
			}
			else
			{
				AutomaticModeInitialize();
			}
		}

		/// <summary>
		/// Builds one result entry per tread model, copying its axle number and double-tyre flag,
		/// then scans axle 1 at the outer tyre on the side given by the scan direction. With
		/// ScanDataShowTime 3 the timer fires after (3 + 1) × 1000 = 4000 ms. Does nothing while
		/// TireTreadModels is null.
		/// </summary>
		private void AutomaticModeInitialize()
		{
			if (TireTreadModels != null)
			{
				OkButtonEnabled = false;
				ShowScanImageTime = (settings.ScanDataShowTime + 1) * 1000;
				ShowScanImageTimer = new ThreadPoolTimerWrapper(DoOnTimerTick, new TimeSpan(0, 0, 0, 0, ShowScanImageTime));
				CurrentAxleNumber = 1;
				CurrentTireIndex = settings.AutomaticScanDirectionHandheld == AutomaticScanDirection.CounterClockWise ?
				    TyreIndex.LeftOuter : TyreIndex.RightOuter;

				AutomaticModelHandheldData = new List<TyreTreadDataAutomaticModelHandheld>();
				foreach (TyreTreadDataModelHandheld handheldModel in TireTreadModels)
				{
					var e = new TyreTreadDataAutomaticModelHandheld()
					{
						AxleNumber = handheldModel.AxleNumber,
						DoubleTiresVisible = handheldModel.DoubleTiresVisible
					};
					AutomaticModelHandheldData.Add(e);
				}

				// Expects exactly one entry for axle 1.
				DoubleTyresVisible = AutomaticModelHandheldData.SingleOrDefault(n => n.AxleNumber == 1).DoubleTiresVisible;
				AutomaticModeScan();
				MyDebug.Write("AutomaticModeInitialize", "AutomaticModeScan");
			}
		}

		/// <summary>
		/// Moves to the next tyre in walking order and scans it, or reports completion.
		/// Counterclockwise goes up the left side from axle 1, then back down the right side, outer
		/// before inner on each axle. With two axles, axle 1 single and axle 2 double: L1 outer, L2
		/// outer, L2 inner, R2 outer, R2 inner, R1 outer, then done. Clockwise mirrors this,
		/// starting on the right.
		/// </summary>
		private void AutomaticModeNextTyre()
		{
			bool done = false;
			// The clear is queued to the UI thread, so it runs after this method has moved on.
			CoreControl.appControl.GetDispatcher().BeginInvoke(() => ClearScanResult());
			// The double-tyre flag read here belongs to the axle being left, and decides whether
			// an inner tyre follows.
			DoubleTyresVisible = AutomaticModelHandheldData.SingleOrDefault(n => n.AxleNumber == CurrentAxleNumber).DoubleTiresVisible;
			if (settings.AutomaticScanDirectionHandheld == AutomaticScanDirection.CounterClockWise && CurrentAxleNumber <= AutomaticModelHandheldData.Count)
			{
				if (CurrentTireIndex == TyreIndex.LeftOuter && DoubleTyresVisible)
				{
					CurrentTireIndex = TyreIndex.LeftInner;
				}
				else if (CurrentTireIndex == TyreIndex.LeftOuter && !DoubleTyresVisible)
				{
					if (CurrentAxleNumber < AutomaticModelHandheldData.Count)
					{
						CurrentAxleNumber++;
					}
					else
					{
						CurrentTireIndex = TyreIndex.RightOuter;
					}
				}
				else if (CurrentTireIndex == TyreIndex.LeftInner)
				{
					if (CurrentAxleNumber < AutomaticModelHandheldData.Count)
					{
						CurrentAxleNumber++;
						CurrentTireIndex = TyreIndex.LeftOuter;
					}
					else
					{
						CurrentTireIndex = TyreIndex.RightOuter;
					}
				}
				else if (CurrentTireIndex == TyreIndex.RightOuter && DoubleTyresVisible)
				{
					CurrentTireIndex = TyreIndex.RightInner;
				}
				else if (CurrentTireIndex == TyreIndex.RightOuter && !DoubleTyresVisible)
				{
					if (CurrentAxleNumber > 1)
					{
						CurrentAxleNumber--;
					}
					else
					{
						done = true;
					}
				}
				else if (CurrentTireIndex == TyreIndex.RightInner)
				{
					if (CurrentAxleNumber > 1)
					{
						CurrentAxleNumber--;
						CurrentTireIndex = TyreIndex.RightOuter;
					}
					else
					{
						done = true;
					}
				}
			}

			// A setting holds one direction, so at most one of the two blocks moves the position.
			if (settings.AutomaticScanDirectionHandheld == AutomaticScanDirection.ClockWise && CurrentAxleNumber <= AutomaticModelHandheldData.Count)
			{
				if (CurrentTireIndex == TyreIndex.RightOuter && DoubleTyresVisible)
				{
					CurrentTireIndex = TyreIndex.RightInner;
				}
				else if (CurrentTireIndex == TyreIndex.RightOuter && !DoubleTyresVisible)
				{
					if (CurrentAxleNumber < AutomaticModelHandheldData.Count)
					{
						CurrentAxleNumber++;
					}
					else
					{
						CurrentTireIndex = TyreIndex.LeftOuter;
					}
				}
				else if (CurrentTireIndex == TyreIndex.RightInner)
				{
					if (CurrentAxleNumber < AutomaticModelHandheldData.Count)
					{
						CurrentAxleNumber++;
						CurrentTireIndex = TyreIndex.RightOuter;
					}
					else
					{
						CurrentTireIndex = TyreIndex.LeftOuter;
					}
				}
				else if (CurrentTireIndex == TyreIndex.LeftOuter && DoubleTyresVisible)
				{
					CurrentTireIndex = TyreIndex.LeftInner;
				}
				else if (CurrentTireIndex == TyreIndex.LeftOuter && !DoubleTyresVisible)
				{
					if (CurrentAxleNumber > 1)
					{
						CurrentAxleNumber--;
					}
					else
					{
						done = true;
					}
				}
				else if (CurrentTireIndex == TyreIndex.LeftInner)
				{
					if (CurrentAxleNumber > 1)
					{
						CurrentAxleNumber--;
						CurrentTireIndex = TyreIndex.LeftOuter;
					}
					else
					{
						done = true;
					}
				}
			}

			// done is set only on the last tyre of axle 1 on the return side.
			if (done)
			{
				AutomaticModeDone();
			}
			else
			{
				AutomaticModeScan();
				MyDebug.Write("AutomaticModeNextTyre", "AutomaticModeScan");
			}
		}

		/// <summary>
		/// Refreshes the position labels, shows the wait bar and sends the same scan request as
		/// manual mode; does nothing if no entry matches the current axle.
		/// </summary>
		private void AutomaticModeScan()
		{
			var axleScan = AutomaticModelHandheldData.SingleOrDefault(n => n.AxleNumber == CurrentAxleNumber);

			if (axleScan != null)
			{
				CurrentAxleNumber = axleScan.AxleNumber;
				DoubleTyresVisible = axleScan.DoubleTiresVisible;
				// Both setters only raise property changes, so this refreshes the tyre picture and
				// axle label for the new position.
				TyreIndexImage = AxleNr = string.Empty;
				OkButtonEnabled = RetryButtonEnabled = false;
				WaitbarActive = true;
				var byteD_scanrequest = BitConverter.GetBytes((int)TyreTreadCommands.ScanRequestHandheld)
					.Concat(StringToByteArray(CoreControl.appControl.CurrentTest.GUID))
					.Concat(BitConverter.GetBytes(CurrentAxleNumber))
					.Concat(BitConverter.GetBytes(SideNumberTelroZa))
					.Concat(BitConverter.GetBytes(OuterNumberTelroZa)).ToArray();
				CoreControl.appControl.CommHost.SendVehicleTyreData(byteD_scanrequest);
				pollCounter = 0;
				PollServerForScanResult(TyreTreadCommands.ScanRequestPollHandheld);
				MyDebug.Write("AutomaticModeScan", "ScanRequestPollHandheld");
			}
		}

		/// <summary>
		/// Timer callback after a good automatic scan has been shown; clears the picture and moves
		/// to the next tyre.
		/// </summary>
		private void DoOnTimerTick(object state)
		{
			ShowScanImageTimer?.Stop();
			ToeInOutImage = string.Empty;
			ShowNotConnectedImage = false;
			ImageByteArray = null;
			AutomaticModeNextTyre();
		}

		/// <summary>
		/// Time left before PollData_Timeout, as mm:ss. With a Poll_Interval of 500 and pollCounter
		/// 100: ms = 900000 − 50000 = 850000, sec = 850, min = 14, remainder 10, giving "14:10".
		/// Shows "00:00" when no poll runs.
		/// </summary>
		public string CountDownTime
		{
			get
			{
				if (PollServer)
				{
					var ms = PollData_Timeout - pollCounter * Poll_Interval;
					var sec = ms / 1000;
					var min = sec / 60;
					var secExMin = Math.Max(sec - min * 60, 0);
					return min.ToString("00") + ":" + secExMin.ToString("00");
				}
				return "00:00";
			}
		}

		/// <summary>
		/// Inverse of CountDownTime: sets the counter so that ms milliseconds remain.
		/// </summary>
		private void setCountDownTime(int ms)
		{
			pollCounter = (PollData_Timeout - ms) / Poll_Interval;
		}

		private const int PollData_Timeout = 900000; // [ms]
		/// <summary>
		/// Starts a poll loop for either a scan or a connect request. Both loops resend a poll
		/// packet every Poll_Interval until PollServer is cleared, normally by
		/// DataFromHandheldSigmaVision when the reply arrives; counting pauses while inQuery is
		/// set.
		/// </summary>
		private async void PollServerForScanResult(TyreTreadCommands command)
		{
			PollServer = true;
			ShowNotConnectedImage = false;
			StatusMessage = string.Empty;
			CancelButtonEnabled = false;
			var timedOut = false;
			if (command == TyreTreadCommands.ScanRequestPollHandheld)
			{

				PollingForData = true;
				WaitbarActive = true;
				await Task.Run(async () =>
				{
					// Ends when the reply handler or cancel clears PollServer, or after 1800
					// counted polls, which aborts the test.
					while (PollServer && !timedOut)
					{
						await Task.Delay(Poll_Interval);
						if (PollServer)
						{
							// Poll layout: command, vehicle class, test GUID, a zero int, then
							// axle, side and outer position.
							var byteD_pollscanresult = BitConverter.GetBytes((int)TyreTreadCommands.ScanRequestPollHandheld).Concat(BitConverter.GetBytes(Vehicleclass))
								.Concat(StringToByteArray(CoreControl.appControl.CurrentTest.GUID)).Concat(BitConverter.GetBytes(0))
								.Concat(BitConverter.GetBytes(CurrentAxleNumber))
								.Concat(BitConverter.GetBytes(SideNumberTelroZa))
								.Concat(BitConverter.GetBytes(OuterNumberTelroZa)).ToArray();
							CoreControl.appControl.CommHost.SendVehicleTyreData(byteD_pollscanresult);
							MyDebug.Write(AutomaticModeEnabled ? "Automatic" : "Manual", "Poll for tyre tread data");
						}

						if(!inQuery)
						{
							pollCounter++;
							OnPropertyChanged("CountDownTime");
						}

						MyDebug.Write("pollServer = " + (PollServer ? "true" : "false") + " pollCounter = " + pollCounter);
						if (PollServer && pollCounter >= 1800)
						{
							timedOut = true;
						}
					}
				});
				// Set only by the counter limit, not by an ordinary reply.
				if (timedOut)
				{
					AutoAbortTest();
				}
				PollingForData = false;
			}
			else if (command == TyreTreadCommands.ConnectRequestPollHandheld)
			{
				PollingForData = false;
				WaitbarActive = true;
				// Task.Factory.StartNew with an async lambda returns a Task<Task>, so this await
				// finishes when the lambda reaches its first await; the loop keeps running until
				// PollServer is cleared.
				await Task.Factory.StartNew(async () =>
				{
					while (PollServer)
					{
						await Task.Delay(Poll_Interval);

						if (PollServer)
						{
							ReconnectButtonEnabled = false;
							// The connect poll carries only the command and the test GUID.
							var byteD_pollscanresult = BitConverter.GetBytes((int)command)
								.Concat(StringToByteArray(CoreControl.appControl.CurrentTest.GUID)).ToArray();
							CoreControl.appControl.CommHost.SendVehicleTyreData(byteD_pollscanresult);
						}
						if (!inQuery)
						{
							pollCounter++;
							OnPropertyChanged("CountDownTime");
						}
						// After 60 counted polls without a reply, the loop reports the missing
						// handheld, offers reconnect and cancel, and clears PollServer, which ends
						// the loop.
						if (PollServer && pollCounter >= 60)
						{
							StatusMessage = Translate("_NoReplyFromHandheld");
							MyDebug.Write("PollServerForScanResult - connect timeout", "pollServer set to false");
							ReconnectButtonEnabled = CancelButtonEnabled = true;
							PollServer = WaitbarActive = false;
							OnPropertyChanged("ConnectHandheldEnabled");
							await LocatorService.DialogMessage.ShowAsync("", StatusMessage);
						}
					}

				});
			}
		}

		/// <summary>
		/// Maps a depth to a traffic-light colour using the wear class of the vehicle class, with
		/// winter limits only when the class allows winter tyres and winter is selected. Depths at
		/// or below 0.01, or a vehicle class without a wear class, give Neutral. Comparisons are
		/// strict: with a warning limit of 3 and a legal limit of 1.6, a depth of 3 is Yellow and
		/// 1.6 is Red.
		/// </summary>
		private ColorId EvaluateMinDepth(double minDepth)
		{
			if (minDepth > 0.01 && CoreControl.appControl.Settings.TyreTreadWearClasses.ContainsKey(Vehicleclass))
			{
				var wearClass = settings.TyreTreadWearClasses[Vehicleclass];
				if (wearClass.WinterTirePossible && SelectedTyreType == Translate("_Winter"))
				{
					if (wearClass.WinterWarningLimit < minDepth)
						return ColorId.Green;
					else if (wearClass.WinterLegalLimit < minDepth)
						return ColorId.Yellow;
					else
						return ColorId.Red;
				}
				else
				{
					if (wearClass.SummerWarningLimit < minDepth)
						return ColorId.Green;
					else if (wearClass.SummerLegalLimit < minDepth)
						return ColorId.Yellow;
					else
						return ColorId.Red;
				}
			}

			return ColorId.Neutral;
		}

		/// <summary>
		/// Stores the minimum and its colour in the current axle's entry for the given position;
		/// positions outside the four cases are ignored.
		/// </summary>
		private void SetMinDepth(TyreIndex tireIndex, double minDepth)
		{
			if (AutomaticModelHandheldData == null) { return; }
			var handheldModel = AutomaticModelHandheldData.SingleOrDefault(n => n.AxleNumber == CurrentAxleNumber);
			var colorId = EvaluateMinDepth(minDepth);
			switch (tireIndex)
			{
				case TyreIndex.LeftOuter:
					handheldModel.LeftOuterMinScanValue = minDepth;
					handheldModel.LeftOuterColorId = colorId;
					break;
				case TyreIndex.LeftInner:
					handheldModel.LeftInnerMinScanValue = minDepth;
					handheldModel.LeftInnerColorId = colorId;
					break;
				case TyreIndex.RightOuter:
					handheldModel.RightOuterMinScanValue = minDepth;
					handheldModel.RightOuterColorId = colorId;
					break;
				case TyreIndex.RightInner:
					handheldModel.RightInnerMinScanValue = minDepth;
					handheldModel.RightInnerColorId = colorId;
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Handles every reply from the server. Bytes 6 to 9 hold the command. A scan reply fills
		/// the groove list, picture and buttons according to mode and outcome, and a connect reply
		/// sets the connection state. For any command, and also after a parse error, polling and
		/// the wait bar stop at the end.
		/// </summary>
		private void DataFromHandheldSigmaVision(byte[] data)
		{
			ScanResultList scanResultList = null;
			bool startTimer = false;
			try
			{
				StatusMessage = string.Empty;
				int command = BitConverter.ToInt32(data.Skip(6).Take(4).ToArray(), 0);
				MyDebug.Write("DataFromHandheldSigmaVision", "pollServer set to false");
				MyDebug.Write("DataFromHandheldSigmaVision", "command = " + command);
                bool connectionOK = false;
				double lo = 0.0, li = 0.0, ro = 0.0, ri = 0.0, meanDepth = 0.0;
				double so = 0.0, si = 0.0, so2 = 0.0, si2 = 0.0, sideSlip = 0.0;

				int colorId = 0;
				bool scanOK;
				string scannerString;
				if (command == (int)TyreTreadCommands.ScanRequestPollHandheld)
				{
					ReconnectVisible = false;
					RescanVisible = RetryButtonEnabled = CancelButtonEnabled = true;
                    PollServer = PollingForData = WaitbarActive = false;
					// Scan reply layout: ten doubles from byte 30, toe-in/out in centimetres at
					// 110, a colour id at 118, a connected flag at 122, a 256-byte scanner message
					// at 123, and the picture bytes from 379 to the end.
					lo = BitConverter.ToDouble(data.Skip(30).Take(8).ToArray(), 0);
					li = BitConverter.ToDouble(data.Skip(38).Take(8).ToArray(), 0);
					ro = BitConverter.ToDouble(data.Skip(46).Take(8).ToArray(), 0);
					ri = BitConverter.ToDouble(data.Skip(54).Take(8).ToArray(), 0);

					so = BitConverter.ToDouble(data.Skip(62).Take(8).ToArray(), 0);
					si = BitConverter.ToDouble(data.Skip(70).Take(8).ToArray(), 0);
					so2 = BitConverter.ToDouble(data.Skip(78).Take(8).ToArray(), 0);
					si2 = BitConverter.ToDouble(data.Skip(86).Take(8).ToArray(), 0);
					meanDepth = BitConverter.ToDouble(data.Skip(94).Take(8).ToArray(), 0);
					sideSlip = BitConverter.ToDouble(data.Skip(102).Take(8).ToArray(), 0);
					int ToeInOutCentimeters = BitConverter.ToInt32(data.Skip(110).Take(4).ToArray(), 0);
					BitConverter.ToInt32(data.Skip(114).Take(4).ToArray(), 0);
					colorId = BitConverter.ToInt32(data.Skip(118).Take(4).ToArray(), 0);
					connectionOK = BitConverter.ToBoolean(data.Skip(122).Take(1).ToArray(), 0);
					scannerString = StringLib.ByteArrayToString(data.Skip(123).Take(256).ToArray(), 0).Trim();
					var imageData = data.Skip(379).Take(data.Length - 379).ToArray();
					// The order of this list is what ManageScanDepthEx2 receives.
					var depths = new List<double>() { lo, li, ro, ri, so, si, so2, si2, meanDepth, sideSlip };
					scanResultList = ManageScanDepthEx2(depths);
					scanOK = scanResultList.AllValuesAreValid();
					startTimer = false;
					var toeInOutImageName = ManageToeInOut(ToeInOutCentimeters);

					if (AutomaticModeEnabled)
					{
						// Automatic mode needs a connection, at least one groove and all values
						// valid; only then is the result stored for the current tyre and the timer
						// started to move on.
						if (connectionOK && scanResultList.Any() && scanOK)
						{
							ShowNotConnectedImage = false;
							RetryButtonEnabled = CancelButtonEnabled = RescanVisible = true;
							ImageByteArray = imageData;
							minTreadDepth = scanResultList.Min().Depth;
							ToeInOutImage = toeInOutImageName;
							var handheldModel = AutomaticModelHandheldData.SingleOrDefault(n => n.AxleNumber == CurrentAxleNumber);
							SetMinDepth(CurrentTireIndex, scanResultList.Min().Depth);
							startTimer = true;
						}
						else
						{
							ShowScanImageTimer?.Stop();
							StatusMessage = scannerString;
							ToeInOutImage = string.Empty;
							ShowNotConnectedImage = false;
							ImageByteArray = null;
							RetryButtonEnabled = CancelButtonEnabled = RescanVisible = true;
							StatusMessage = Translate("_NoScanDepthsFound");
						}
					}
					else if (connectionOK && !AutomaticModeEnabled)
					{
						// Manual mode shows the picture whenever connected, but enables OK and
						// builds scanData only for a valid scan.
						ShowNotConnectedImage = false;
						ImageByteArray = imageData;
						if (scanResultList.Any() && scanOK)
						{
							minTreadDepth = scanResultList.Min().Depth;
							ToeInOutImage = toeInOutImageName;
							scanData = new TyreTreadHandheldData()
							{
								AxleNumber = CurrentAxleNumber,
								TyreIndexPosition = CurrentTireIndex,
								MinScanDepth = scanResultList.Min().Depth,
								ColorId = (ColorId)colorId
							};
							RetryButtonEnabled = CancelButtonEnabled = OkButtonEnabled = true;
						}
						else
						{
							ToeInOutImage = string.Empty;
							OkButtonEnabled = false;
							RetryButtonEnabled = CancelButtonEnabled = RescanVisible = true;
							StatusMessage = Translate("_NoScanDepthsFound");
						}
					}
					else
					{
						// No connection: the scanner's own message is shown when there is one, and
						// reconnect is offered.
						StatusMessage = scannerString != string.Empty ? scannerString : Translate("_NoScanDepthsFound");
						ToeInOutImage = string.Empty;
						ShowNotConnectedImage = false;
						ImageByteArray = null;
						RetryButtonEnabled = CancelButtonEnabled = RescanVisible = ReconnectButtonEnabled = true;
					}

					// The groove list is loaded on the UI thread, and the timer starts only after
					// the load, so the display time counts from when the results appear.
					CoreControl.appControl.GetDispatcher().BeginInvoke(() =>
					{
                        scanResult.Load(scanResultList);
                        if (startTimer)
                        {
                            ShowScanImageTimer?.Start();
                        }
                    });
				}
				else if (command == (int)TyreTreadCommands.ConnectRequestPollHandheld)
				{
					// Connect reply layout: a connected flag at byte 10 and a 256-byte scanner
					// message at 11.
					bool connected = BitConverter.ToBoolean(data.Skip(10).Take(1).ToArray(), 0);
					string scannerstr = StringLib.ByteArrayToString(data.Skip(11).Take(256).ToArray(), 0).Trim();
					ToeInOutImage = string.Empty;
					ImageByteArray = null;
					ShowNotConnectedImage = true;
					if (connected)
					{
                        RetryButtonEnabled = RescanVisible = CancelButtonEnabled = true;
						ShowNotConnectedImage = ReconnectVisible = false;
						ReconnectButtonEnabled = false;
                    }
					else
					{
						StatusMessage = scannerstr;
						RetryButtonEnabled = RescanVisible = false;
						CancelButtonEnabled = false;
						ShowNotConnectedImage = ReconnectVisible = true;
						ReconnectButtonEnabled = true;
						LocatorService.DialogMessage.ShowAsync("", Translate("_ErrorConectingToHandheld"));
                    }
					WaitbarActive = PollServer = false;
				}
			}
			catch (Exception ex)
			{
				// A reply too short for an offset makes BitConverter throw, and the exception text
				// is shown in place of results.
				StatusMessage = !string.IsNullOrEmpty(ex.Message) ? ex.Message : Translate("_ErrorReadingScanData");
				ToeInOutImage = string.Empty;
				ShowNotConnectedImage = false;
				ImageByteArray = null;
				ReconnectButtonEnabled = RetryButtonEnabled = CancelButtonEnabled = RescanVisible = true;
			}
			WaitbarActive = PollServer = false;
			PollingForData = false;
			MyDebug.Write(StatusMessage);
		}

		/// <summary>
		/// Hands the per-axle results for every tyre to subscribers and navigates back on the UI
		/// dispatcher.
		/// </summary>
		private void AutomaticModeDone()
		{
			TyreTreadEvent.TyreScanAutomaticCompletedHandheld?.Invoke(AutomaticModelHandheldData);
			CoreControl.appControl.CoreDispatcher.BeginInvoke(() => LocatorService.Navigation.GoBack());
		}

		private void OkPressed()
		{
            // Any changed groove choice is sent before the result is used. Manual mode expects
            // scanData from a good scan: its depth and colour are recomputed from the selected
            // grooves before the completed event and navigation back.
            ShowScanImageTimer?.Stop();
            SendGrooveSelection();
            if (AutomaticModeEnabled)
			{
				AutomaticModeNextTyre();
			}
			else
			{
				scanData.MinScanDepth = scanResult.MinSelectedDepth();
				scanData.ColorId = EvaluateMinDepth(scanData.MinScanDepth);
				TyreTreadEvent.TyreScanCompletedHandheld?.Invoke(scanData);
				CoreControl.appControl.CoreDispatcher.BeginInvoke(() => LocatorService.Navigation.GoBack());
			}
            OkButtonEnabled = true;
		}

		private void SendGrooveSelection()
		{
			// Sends only when at least one groove is unselected; the packet is the scan poll
			// layout with the changed depths appended.
			if (scanResult.IsAGroveUnselected())
			{
				var byteD_pollscanresult = BitConverter.GetBytes((int)TyreTreadCommands.TireScanCmdChangedDepths).Concat(BitConverter.GetBytes(Vehicleclass))
				.Concat(StringToByteArray(CoreControl.appControl.CurrentTest.GUID)).Concat(BitConverter.GetBytes(0)).Concat(BitConverter.GetBytes(CurrentAxleNumber))
				.Concat(BitConverter.GetBytes(SideNumberTelroZa))
				.Concat(BitConverter.GetBytes(OuterNumberTelroZa)).Concat(scanResult.DepthsAsByteArray()).ToArray();
				CoreControl.appControl.CommHost.SendVehicleTyreData(byteD_pollscanresult);
            }
		}

        /// <summary>
        /// Leaves automatic mode, stops polling, tells the server to cancel the scan at the current
        /// position, raises the cancelled event and navigates back.
        /// </summary>
        private async Task CancelAction()
        {
            ShowScanImageTimer?.Stop();
			AutomaticModeEnabled = false;
			PollServer = WaitbarActive = PollingForData = false;
			MyDebug.Write("CancelPressed", "pollServer set to false");
			OkButtonEnabled = RetryButtonEnabled = true;
			var cancelByteD = BitConverter.GetBytes((int)TyreTreadCommands.ScanCancelHandheld)
				.Concat(StringToByteArray(CoreControl.appControl.CurrentTest.GUID))
				.Concat(BitConverter.GetBytes(CurrentAxleNumber))
				.Concat(BitConverter.GetBytes(SideNumberTelroZa))
				.Concat(BitConverter.GetBytes(OuterNumberTelroZa)).ToArray();
			CoreControl.appControl.CommHost.SendVehicleTyreData(cancelByteD);
			TyreTreadEvent.TyreScanCancledHandheld?.Invoke();
            LocatorService.Navigation.GoBack();
        }

		private async void CancelPressed()
		{
			// CancelAction contains no await, so all of its steps run synchronously within this
			// call.
			CancelAction();
		}

		private void RetryPressed()
		{
			ShowScanImageTimer?.Stop();
			ClearScanResult();

			// Retry rescans the same tyre in automatic mode rather than restarting the run; manual
			// mode sends a new single request.
			if (AutomaticModeEnabled)
			{
				AutomaticModeScan();
			}
			else
			{
				RequestScan();
			}
		}


		/// <summary>
		/// Disconnects the last scanner, waits one second, then connects it again with the same
		/// packet as ExecuteConnectCommand and starts the connect poll.
		/// </summary>
		private void Reconnect()
		{
			Task.Factory.StartNew(async () =>
			{
				if (!string.IsNullOrEmpty(previousScannerConnected))
				{
					ShowScanImageTimer?.Stop();
					ReconnectButtonEnabled = false;
					ToeInOutImage = string.Empty;
					ImageByteArray = null;
					ShowNotConnectedImage = true;
					byte[] scanner_Obj = new byte[256];
					StringToByteArray(previousScannerConnected).CopyTo(scanner_Obj, 0);
					var byteD_scannerdisconnect = BitConverter.GetBytes((int)TyreTreadCommands.DisconnectRequestHandheld)
							.Concat(StringToByteArray(CoreControl.appControl.CurrentTest.GUID)).Concat(scanner_Obj).ToArray();
					CoreControl.appControl.CommHost.SendVehicleTyreData(byteD_scannerdisconnect);
					await Task.Delay(1000); // Be sure disconnect happens before connect a new scanner
					WaitbarActive = true;

					var tyreType = 0;
					if (TyreTypeVisible)
					{
						tyreType = SelectedTyreType == Translate("_Summer") ? 0 : 1;
					}

					scanner_Obj = new byte[256];
					StringToByteArray(previousScannerConnected).CopyTo(scanner_Obj, 0);
					var byteD_scannerconnect = BitConverter.GetBytes((int)TyreTreadCommands.ConnectRequestHandheld)
							.Concat(StringToByteArray(CoreControl.appControl.CurrentTest.GUID)).Concat(BitConverter.GetBytes(Vehicleclass)).Concat(scanner_Obj).Concat(BitConverter.GetBytes(tyreType)).ToArray();
					CoreControl.appControl.CommHost.SendVehicleTyreData(byteD_scannerconnect);
					pollCounter = 0;
					PollServerForScanResult(TyreTreadCommands.ConnectRequestPollHandheld);
				}
			});
		}

		/// <summary>
		/// Asks only when results exist and returns the answer; with no results it returns true
		/// without asking.
		/// </summary>
		public bool QueryCancelScan()
		{
			var returnValue = true;
			if (scanResult.Any())
			{
				returnValue = LocatorService.DialogMessage.Alert(Translate("_Cancel ") + PageTitle, Translate("_CancelAndDelete"));
			}
			return returnValue;
		}

		/// <summary>
		/// Returning true tells Xamarin.Forms the back press is handled; CancelPressed does the
		/// navigation back itself after cancelling on the server.
		/// </summary>
		public override bool OnBackButtonPressed()
		{
			base.OnBackButtonPressed();
			CancelPressed();
			return true;
		}

		/// <summary>
		/// Raised by the button and poll state setters so the view can rearrange its button panel.
		/// </summary>
		public Action OnButtonVisibilityChanged { get; set; }

		/// <summary>
		/// Every appearance clears old results and starts a fresh scan, or a new automatic run from
		/// axle 1.
		/// </summary>
		public override void OnAppearing()
		{
			base.OnAppearing();
            ShowScanImageTimer?.Stop();
			ClearScanResult();
			RequestScan();
		}
	}
}
