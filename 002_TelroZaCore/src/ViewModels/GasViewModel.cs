using TelroZa.Core.AppControl;
using TelroZa.Core.Communication;
using TelroZa.Core.Helpers;
using TelroZa.Core.Interfaces;
using TelroZa.Core.Models;
using TelroZa.Core.Services;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TelroZa.Core.ViewModels
{
	/// <summary>
	/// View model for a two-stage exhaust gas test. Live readings (CO, CO2, HC, lambda, NOX, O2,
	/// RPM) are stored first as idle values and then as raised-speed values in Emission. Once both
	/// stages are stored, the values are packed into one message, sent over UDP, written through
	/// the data service, and the test is closed.
	/// </summary>
	public class GasViewModel : ViewModelBaseCommunication, IGasViewModel, IEmissionViewModel
	{
		/// <summary>
		/// Static count of constructed view models, shared by all instances; the shown code only
		/// increments it.
		/// </summary>
		public static int InstanceCount;
		private double co;
		private double co2;
		private IDataService dataService;
		private int hc;
		/// <summary>
		/// Together with incrSaved, gates saving: IsReadyToSave is true only after both stages have
		/// been stored.
		/// </summary>
		private bool idleSaved;
		private bool incrSaved;
		private bool isButtonPanelVisible;
		private bool isTxtGuideVisible;
		private double lambd;
		private int nox;
		private double o2;
		private int rpm;

		/// <summary>
		/// Assigned only in SaveAndSendGasAsync, then read by PrepareForSending and
		/// SaveGasTestAsync, so it is empty or stale before the first send.
		/// </summary>
		private string TestGuid { get; set; }
		public string Button1Text
		{
			get => button1Text;
			set => SetProperty(ref button1Text, value);
		}

		public string Button2Text
		{
			get => button2Text;
			set => SetProperty(ref button2Text, value);
		}

		public string Button3Text
		{
			get => button3Text;
			set => SetProperty(ref button3Text, value);
		}

		public string Button4Text
		{
			get => button4Text;
			set => SetProperty(ref button4Text, value);
		}
		public ICommand ButtonCommand { get; }
		public ICommand FunctionButtonCommand { get; }
		public ICommand CancelCommand { get; }

		public double CO
		{
			get => co;
			set => SetProperty(ref co, value);
		}

		public double CO2
		{
			get => co2;
			set => SetProperty(ref co2, value);
		}

		public ICommand CopyIdleValuesCommand { get; }

		public ICommand CopyRaisedValuesCommand { get; internal set; }

		public EquipmentType CurrentEquipment { get; set; }

		public Gas Emission { get; set; }

		public string GuideText
		{
			get => guideText;
			set => SetProperty(ref guideText, value);
		}

		public string GuideTextRaw
		{
			get => guideTextRaw;
			set
			{
				// The name passed is GuideTextASCII rather than this property's own, so views
				// bound to the derived text are told to refresh when the raw text changes.
				SetProperty(ref guideTextRaw, value, "GuideTextASCII");
			}
		}

		/// <summary>
		/// For Xamarin Forms Lable UICase, which can't render special/invisible Characters
		/// </summary>
		public string GuideTextASCII
		{
			// Writes each character followed by its decimal code and a semicolon, so characters a
			// label cannot render still show up; for example "A\t" becomes "A65;\t9;".
			get
			{
				var ret = "";
				foreach (var c in guideTextRaw)
				{
					ret += c + ((int)c).ToString() + ";";
				}
				return ret;
			}
		}


		public bool HasChanges => Emission.IsChanged;

		public int HC
		{
			get => hc;
			set => SetProperty(ref hc, value);
		}

		private bool IdleSaved
		{
			get => idleSaved;
			// IsReadyToSave is computed from both flags, so each flag setter names it for the
			// change notification.
			set => SetProperty(ref idleSaved, value, "IsReadyToSave");
		}

		private bool IncrSaved
		{
			get => incrSaved;
			set => SetProperty(ref incrSaved, value, "IsReadyToSave");
		}

		public bool IsButtonPanelVisible
		{
			get => isButtonPanelVisible;
			set => SetProperty(ref isButtonPanelVisible, value);
		}

		public bool IsReadyToSave => IdleSaved && IncrSaved;

		/// <summary>
		/// True for every customer except LITHUANIA. For that customer it is true only when the
		/// current test has a catalysator; otherwise SaveIdleExecute skips the raised stage.
		/// </summary>
		public bool MeasureWithRaisedRPM =>
			!CoreControl.appControl.Settings.CustomerIs(Customers.LITHUANIA) || (CoreControl.appControl.CurrentTest.HasCatalysator);
		public bool IsTxtGuideVisible
		{
			get => isTxtGuideVisible;
			set => SetProperty(ref isTxtGuideVisible, value);
		}
		public double Lambd
		{
			get => lambd;
			set => SetProperty(ref lambd, value);
		}
		public int Mileage { get; set; }

		public string NoDecimalPointRegex => StringLib.NoDecimalPointRegex;
		public int NOX
		{
			get => nox;
			set => SetProperty(ref nox, value);
		}

		public double O2
		{
			get => o2;
			set => SetProperty(ref o2, value);
		}

		public string OnlyOneDecimalPointRegex => StringLib.OnlyOneDecimalPointRegex;
		public int RPM
		{
			get => rpm;
			set => SetProperty(ref rpm, value);
		}

		public ICommand SaveAndExitCommand { get; }
		public ICommand SaveIdleCommand { get; }
		public ICommand SaveIncrCommand { get; }
		public ICommand TestDataCommand { get; }
		public int Year { get; set; }

		private string button1Text = "";
		private string button2Text = "";
		private string button3Text = "";
		private string button4Text = "";
		private string guideText = "";
		private string guideTextRaw = "";

		/// <summary>
		/// Blocks until the equipment list and Emission are loaded, so Emission is non-null once
		/// construction returns.
		/// </summary>
		public GasViewModel(IDataService dataService,
			ISettingsMenuHandler settingsMenuHandler) : base(settingsMenuHandler)
		{
			this.dataService = dataService;
			InstanceCount++;

			Mileage = 0;
			Year = 0;

			PageTitle = "_GasTest";

			SaveIdleCommand = new RelayCommand(SaveIdleExecute);
			SaveIncrCommand = new RelayCommand(SaveIncrExecute);
			CopyIdleValuesCommand = new RelayCommand(CopyIdleValuesExecute);
			CopyRaisedValuesCommand = new RelayCommand(CopyRaisedValuesExecute);
			SaveAndExitCommand = new RelayCommand(ExecuteSaveAndExitCommand);
			CancelCommand = new RelayCommand(ExecutCancelCommand);
			ButtonCommand = new RelayCommand<object>(ExecuteButtonCommand);
			FunctionButtonCommand = new RelayCommand<string>(ExecuteFunctionButtonCommand);

			IsTxtGuideVisible = true;

			// Whenever CloseAction is invoked, this handler stops the test in the current slot.
			CloseAction += async () =>	// set Action when bluetooth gets lost
			{
				await CoreControl.appControl.CurrentTestSlot.Test.Stop();
			};

			var loadEquipmentTask = Task.Run(async () =>
			{
				var equipment = await dataService.GetEquipmentTypesAsync();
				// Picks the first equipment type whose GUID equals a fixed GUID string, or null if
				// none matches.
				CurrentEquipment = equipment.FirstOrDefault(s => s.GUID.Equals(Guid.Empty.ToString()));
			});
			var loadGasTask = Task.Run(async () =>
			{
				await LoadGasAsync();
			});
			Task.WaitAll(loadEquipmentTask, loadGasTask);

		}

		/// <summary>
		/// Unlike ClearValues, this also resets both save flags, the stored emission values and the
		/// guide text, so a new test starts from nothing.
		/// </summary>
		private void ClearAllValues()
		{
			ClearValues();
			IdleSaved = false;
			IncrSaved = false;
			Emission.Clear();
			GuideText = "";
		}

		private void ClearValues()
		{
			CO = 0;
			CO2 = 0;
			HC = 0;
			Lambd = 0;
			NOX = 0;
			RPM = 0;
			O2 = 0;

		}

		private async Task CloseTest()
		{
			await CloseAction();				// when canceling an active test: stop acive test first
			await CloseAction();
		}

		private void CopyIdleValuesExecute()
		{
			// Restores the stored idle values into the live fields only when all seven are
			// present; a single empty field leaves the live readings untouched.
			if (string.IsNullOrEmpty(Emission.IdleCO) ||
				string.IsNullOrEmpty(Emission.IdleCO2) ||
				string.IsNullOrEmpty(Emission.IdleHC) ||
				string.IsNullOrEmpty(Emission.IdleLambda) ||
				string.IsNullOrEmpty(Emission.IdleNOX) ||
				string.IsNullOrEmpty(Emission.IdleO2) ||
				string.IsNullOrEmpty(Emission.IdleSpeed))
			{
				return;
			}
			// These strings were written with ToString in SaveIdleExecute, so parsing uses the
			// same current culture for the decimal separator.
			CO = double.Parse(Emission.IdleCO);
			CO2 = double.Parse(Emission.IdleCO2);
			HC = int.Parse(Emission.IdleHC);
			Lambd = double.Parse(Emission.IdleLambda);
			NOX = int.Parse(Emission.IdleNOX);
			O2 = double.Parse(Emission.IdleO2);
			RPM = int.Parse(Emission.IdleSpeed);
		}

		private void CopyRaisedValuesExecute()
		{
			if (string.IsNullOrEmpty(Emission.IncrCO) ||
				string.IsNullOrEmpty(Emission.IncrCO2) ||
				string.IsNullOrEmpty(Emission.IncrHC) ||
				string.IsNullOrEmpty(Emission.IncrLambda) ||
				string.IsNullOrEmpty(Emission.IncrNOX) ||
				string.IsNullOrEmpty(Emission.IncrO2) ||
				string.IsNullOrEmpty(Emission.IncrSpeed))
			{
				return;
			}
			CO = double.Parse(Emission.IncrCO);
			CO2 = double.Parse(Emission.IncrCO2);
			HC = int.Parse(Emission.IncrHC);
			Lambd = double.Parse(Emission.IncrLambda);
			NOX = int.Parse(Emission.IncrNOX);
			O2 = double.Parse(Emission.IncrO2);
			RPM = int.Parse(Emission.IncrSpeed);
		}


		private void ExecutCancelCommand()
		{
			ExitWithWarning();
		}

		private void ExecuteFunctionButtonCommand(string sender)
		{
			// The pattern is not anchored, so it accepts any text that contains Button, a digit
			// and Text, such as "Button2Text".
			var reg = new Regex(@"Button\dText");
			if (!reg.IsMatch(sender))
				return;



			// Looks up the property named by the command parameter, ignoring case, and forwards
			// its current caption; if no property matches, s is null and null is passed on.
			var p = GetType().GetRuntimeProperties().FirstOrDefault(p => string.Equals(p.Name, sender, StringComparison.OrdinalIgnoreCase));
			var s = p?.GetValue(this).ToString();
			CoreControl.appControl.CurrentTestSlot.Test.Communication.ButtonPressed(s);
		}

		private void ExecuteButtonCommand(object p)
		{
			CoreControl.appControl.CurrentTestSlot.Test.Communication.ButtonPressed(p.ToString());
		}

		/// <summary>
		/// The order matters: SaveAndSendGasAsync assigns TestGuid, which SaveGasTestAsync then
		/// copies into Emission. ClearAllValues runs last because it wipes the Emission values both
		/// steps read.
		/// </summary>
		private async void ExecuteSaveAndExitCommand()
		{
			if (IsReadyToSave)
			{
				await SaveAndSendGasAsync();
				await SaveGasTestAsync();
				ClearAllValues();
				CloseTest();
			}
		}

		private async Task LoadGasAsync()
		{
			// With no stored emission, Emission becomes a fresh Gas. Otherwise the first one is
			// taken and AcceptChanges marks it unchanged, so HasChanges starts false.
			var _emissions = new List<Gas>();

			if (_emissions == null || !_emissions.Any())
			{
				Emission = new Gas();
				return;
			}


			Emission = _emissions.FirstOrDefault();

			Emission.AcceptChanges();

		}

		/// <summary>
		/// Builds the payload by concatenation in a fixed order: test, user and equipment GUIDs,
		/// then start time, current time and elapsed time in Delphi format, then the idle block and
		/// the raised block.
		/// </summary>
		private async Task<string> PrepareForSending()
		{
			var emissionData = string.Empty;
			emissionData += TestGuid;

			emissionData += MyVar.UserGuid;
			emissionData += await AppControl.GetEquipmentGUID(MyVar.CurrentBTname);

			var starttime = CoreControl.appControl.CurrentTestSlot.Test.StartTime;
			emissionData += StringLib.ConvertToDelphiTime(starttime);
			emissionData += StringLib.ConvertToDelphiTime(DateTime.Now);
			emissionData += StringLib.ConvertToDelphiTime(DateTime.Now.Subtract(starttime));


			// In each block the order is CO, CO2, HC, O2, speed, NOX, a zero integer and lambda,
			// which differs from the Gas property order. Doubles take 8 bytes from BitConverter
			// and integers 4; for example, HC "120" gives 78 00 00 00 on a little-endian machine.
			emissionData += StringLib.ByteArrayToString(BitConverter.GetBytes(Convert.ToDouble(Emission.IdleCO)));
			emissionData += StringLib.ByteArrayToString(BitConverter.GetBytes(Convert.ToDouble(Emission.IdleCO2)));
			emissionData += StringLib.ByteArrayToString(BitConverter.GetBytes(Convert.ToInt32(Emission.IdleHC)), length: 4);
			emissionData += StringLib.ByteArrayToString(BitConverter.GetBytes(Convert.ToDouble(Emission.IdleO2)));
			emissionData += StringLib.ByteArrayToString(BitConverter.GetBytes(Convert.ToInt32(Emission.IdleSpeed)), length: 4);
			emissionData += StringLib.ByteArrayToString(BitConverter.GetBytes(Convert.ToInt32(Emission.IdleNOX)), length: 4);
			// A constant zero integer fills a 4-byte slot in each block.
			emissionData += StringLib.ByteArrayToString(BitConverter.GetBytes(Convert.ToInt32("0")), length: 4);
			emissionData += StringLib.ByteArrayToString(BitConverter.GetBytes(Convert.ToDouble(Emission.IdleLambda)));
			emissionData += StringLib.ByteArrayToString(BitConverter.GetBytes(Convert.ToDouble(Emission.IncrCO)));
			emissionData += StringLib.ByteArrayToString(BitConverter.GetBytes(Convert.ToDouble(Emission.IncrCO2)));
			emissionData += StringLib.ByteArrayToString(BitConverter.GetBytes(Convert.ToInt32(Emission.IncrHC)), length: 4);
			emissionData += StringLib.ByteArrayToString(BitConverter.GetBytes(Convert.ToDouble(Emission.IncrO2)));
			emissionData += StringLib.ByteArrayToString(BitConverter.GetBytes(Convert.ToInt32(Emission.IncrSpeed)), length: 4);
			emissionData += StringLib.ByteArrayToString(BitConverter.GetBytes(Convert.ToInt32(Emission.IncrNOX)), length: 4);
			emissionData += StringLib.ByteArrayToString(BitConverter.GetBytes(Convert.ToInt32("0")), length: 4);
			emissionData += StringLib.ByteArrayToString(BitConverter.GetBytes(Convert.ToDouble(Emission.IncrLambda)));
			// The message ends with two NUL characters and a flag character, 1 or 0, taken from
			// MyVar.DoneManuelAuto.Gas.
			emissionData += "\x00";
			emissionData += "\x00";
			emissionData += "" + (char)(MyVar.DoneManuelAuto.Gas ? 1 : 0);
			return emissionData;
		}

		private async Task SaveGasTestAsync()
		{
			Emission.TestGUID = TestGuid;
			// The test id depends only on whether LPG is selected.
			Emission.TESTID = (MyVar.LiquefiedPetroleumGas_Selected ? 3 : 1);

			await dataService.AddGasAsync(Emission);

			// After the write, Emission is marked unchanged so HasChanges reports false.
			Emission.AcceptChanges();

		}

		/// <summary>
		/// Stores the live readings as strings in the idle fields, then zeroes the live fields for
		/// the next stage.
		/// </summary>
		private void SaveIdleExecute()
		{
			Emission.IdleCO = CO.ToString();
			Emission.IdleCO2 = CO2.ToString();
			Emission.IdleHC = HC.ToString();
			Emission.IdleLambda = Lambd.ToString();
			Emission.IdleNOX = NOX.ToString();
			Emission.IdleO2 = O2.ToString();
			Emission.IdleSpeed = RPM.ToString();

			ClearValues();

			IdleSaved = true;

			// When no raised-speed stage is required, the raised fields are filled with zeros and
			// marked saved, so saving is possible after the idle stage alone.
			if (!MeasureWithRaisedRPM)
			{
				ClearIncrValues();
			}

		}

		private void SaveIncrExecute()
		{
			Emission.IncrCO = CO.ToString();
			Emission.IncrCO2 = CO2.ToString();
			Emission.IncrHC = HC.ToString();
			Emission.IncrLambda = Lambd.ToString();
			Emission.IncrNOX = NOX.ToString();
			Emission.IncrO2 = O2.ToString();
			Emission.IncrSpeed = RPM.ToString();

			ClearValues();

			IncrSaved = true;
		}

		/// <summary>
		/// Writes "0" rather than leaving the fields empty, so PrepareForSending can convert them
		/// and CopyRaisedValuesExecute will accept them.
		/// </summary>
		private void ClearIncrValues()
		{
			Emission.IncrCO = "0";
			Emission.IncrCO2 = "0";
			Emission.IncrHC = "0";
			Emission.IncrLambda = "0";
			Emission.IncrNOX = "0";
			Emission.IncrO2 = "0";
			Emission.IncrSpeed = "0";

			ClearValues();

			IncrSaved = true;
		}

		public override async Task CancelTest()
		{
			CloseTest();
		}

		/// <summary>
		/// Resets the screen and all stored values, then starts the test on the thread pool without
		/// waiting for it to finish starting.
		/// </summary>
		public override async Task StartTest()
		{
			IsButtonPanelVisible = false;
			ClearAllValues();

			Task.Run(() =>
			{
				return CoreControl.appControl.CurrentTestSlot.Test.Start();
			});
		}
		#region Methods

		/// <summary>
		/// Sends the saved gas test values
		/// </summary>
		public async Task SaveAndSendGasAsync()
		{
			// Does nothing until both stages are stored. The message type depends on LPG
			// selection, and the payload goes to MyVar.BrakeSystem.
			if (!IsReadyToSave)
				return;
			TestGuid = CoreControl.appControl.CurrentTest.GUID;
			var emissionData = await PrepareForSending();

			var emissionType = MyVar.LiquefiedPetroleumGas_Selected ? CommSend.Cfg_Gas_TB3002_LPG : CommSend.Cfg_Gas_TB3002;

			CoreControl.appControl.UDP.Send(MyVar.BrakeSystem, emissionType, emissionData, true); // sendet emissions
		}

		public override async void ExitWithWarning()
		{
			// Asks before leaving only when there are changes and RBTMode is off. "_No" does
			// nothing, so the page stays open; in all other cases the page closes at once.
			if (IsChanged && !CoreControl.appControl.RBTMode)
			{
				var answers = new Dictionary<string, Func<Task>>
				 {
					 {"_Yes", async () =>
					 {
						 await CloseAction();
					 } },
					 { "_No", async () =>
					 {
					 } }
				 };
				await LocatorService.DialogMessage.ShowAsync("_Exit " + PageTitle,
														"_ExitWithoutSaving", answers);
			}
			else
			{
				await CloseAction();
			}
		}

		public override async void SaveOrExitDialog()
		{
			// The dialog appears only in QueueMode with changes. "_Save" goes through
			// ExecuteSaveAndExitCommand, which does nothing unless both stages are stored;
			// "_Cancel" leaves the page open.
			if (IsChanged && CoreControl.appControl.QueueMode)
			{
				var answers = new Dictionary<string, Func<Task>>
				 {
					{ "_Save", async () =>
					 {
						  Save();
					 } },
					 {"_Ignore", async () =>
					 {
						 await CloseAction();
					 } },
					 { "_Cancel", async () =>
					 {
					 } }
				 };
				await LocatorService.DialogMessage.ShowAsync("_Exit " + PageTitle,
														"_DataNotSaved", answers);
			}
			else
			{
				await CloseAction();
			}
		}

		public override void Save()
		{
			ExecuteSaveAndExitCommand();
		}

		/// <summary>
		/// Returning true marks the back press as handled, so leaving the page depends on the
		/// dialog's choices.
		/// </summary>
		public override bool OnBackButtonPressed()
		{
			SaveOrExitDialog();
			return true;
		}

		#endregion
	}
}
