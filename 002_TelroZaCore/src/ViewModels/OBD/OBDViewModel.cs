/*
 * Base for OBD pages: it builds a fixed table of adapter commands with the layout of each reply,
 * opens the shared OBD link over Bluetooth and turns incoming frames into OBDResponse entries. The
 * constructor splits the table into the user-visible Commands list and the NACK reply layout. It
 * then wires Communication so frames reach ReceiveData, which subclasses may override, and from
 * there LoadData. LoadData finds the matching element by the frame's family and command bytes,
 * records the newest response first and sets CommandAcknowledged, which SendCommand clears before
 * each send. OnAppearing and OnDisappearing start and stop the link shared with other OBD pages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using TelroZa.Core.AppControl;
using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Communication.OBD;
using TelroZa.Core.InspectionTest;
using TelroZa.Core.Helpers;
using TelroZa.Core.Interfaces;
using TelroZa.Core.Settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SkiaSharp;

namespace TelroZa.Core.ViewModels.OBD
{
	public abstract class OBDViewModel : ViewModelBaseCommunication
	{
		protected bool OffLineTesting;
		/// <summary>
		/// Reply layout of the NACK entry, taken from the table in the constructor;
		/// ActiveProtocolName reads its B2 value list.
		/// </summary>
		protected IList<ResponsePropertyDef> rspNack;
		private OBDCommand ActiveCommand;
		protected OBDCommand cmdNack;
		protected OBDCommand cmdStop;
		protected OBDCommand cmdScan;
		protected OBDCommand cmdScanStatus;
		protected OBDProtocolElement LatestElement;
		protected OBDResponse LatestResponse;
		private OBDTest test;

		public ObservableCollection<OBDCommand> Commands { get; set; }

		protected ObservableCollection<OBDProtocolElement> ProtocolElements { get; set; }

		public ObservableCollection<OBDResponse> Responses { get; set; }
		public bool UseFamilyZCommands { get; set; }

		/// <summary>
		/// Cleared by SendCommand and set again by LoadData when a reply other than a NACK arrives.
		/// </summary>
		protected bool CommandAcknowledged = true;
		/// <summary>
		/// -1 matches no key of the B2 value list, so ActiveProtocolName reads "n/a" until a
		/// protocol number is set.
		/// </summary>
		private int activeProtocolIdentifier = -1;

		protected int ActiveProtocolIdentifier
		{
			get { return activeProtocolIdentifier; }
			// The notification is raised under the name ActiveProtocolName, because that label is
			// derived from this number.
			set { SetProperty(ref activeProtocolIdentifier, value, nameof(ActiveProtocolName)); }
		}

		public string ActiveProtocolName
		{
			get
			{
				if (rspNack != null)
				{
					// Maps the number to a label through the B2 sub-byte definition of the NACK
					// layout, e.g. 5 gives "CAN ISO 15765"; numbers outside 0 to 7 give "n/a".
					var def = rspNack.FirstOrDefault(e => e.BitNum == BitNumber.B2);
					if (def != null && def.ValueList.ContainsKey(ActiveProtocolIdentifier))
					{
						return def.ValueList[ActiveProtocolIdentifier];
					}
				}

				return "n/a";
			}
		}

		public OBDViewModel(IComponentContext componentContext, ISettingsMenuHandler settingsMenuHandler) : base(settingsMenuHandler)
		{
			this.UseFamilyZCommands = true;
			this.Commands = new ObservableCollection<OBDCommand>();

			this.Responses = new ObservableCollection<OBDResponse>();

			// Defint the possible commands with their detailed response data description
			var els = new ObservableCollection<OBDProtocolElement>
			{
				new OBDProtocolElement(
					new OBDCommand("Get device info", OBDCommandFamily.F, 'D'),
					new[]
					{
						new ResponsePropertyDef(0, BaseDataType.Alphanumeric, "Device Model", 15), // 15 chars, ( Termination is a binary Zero) ex: “CAP8510D2”, padding with spaces)
						new ResponsePropertyDef(15, BaseDataType.Alphanumeric,
							"Software Version", 5), // 5 chars, major & minor version of the firmware
						new ResponsePropertyDef(20, BaseDataType.Alphanumeric, "Serial Number", 10)
						// 10 chars. Device unique serial number
					}),
				new OBDProtocolElement(
					new OBDCommand("Set type of vehicle", OBDCommandFamily.F, 'W',
						TypeOfVehicle.Light), Array.Empty<ResponsePropertyDef>()),
				new OBDProtocolElement(new OBDCommand("Stop communication mode", OBDCommandFamily.F, 'S'),
					Array.Empty<ResponsePropertyDef>()),
				new OBDProtocolElement(new OBDCommand("Restart automatic detection", OBDCommandFamily.F, 'R'),
					Array.Empty<ResponsePropertyDef>()),
				new OBDProtocolElement(
					new OBDCommand("Initialize protocol", OBDCommandFamily.F, 'I', OBDProtocol.CAN_ISO15765),
					Array.Empty<ResponsePropertyDef>()),
				new OBDProtocolElement(
					new OBDCommand("Scan supported protocols", OBDCommandFamily.F, 'H',
						SupportedProtocolsRequest.Scan),
					Array.Empty<ResponsePropertyDef>()),
				new OBDProtocolElement(
					new OBDCommand("Request status of protocol scan", OBDCommandFamily.F, 'H',
						SupportedProtocolsRequest.Status), new[]
					{
						new ResponsePropertyDef(BitNumber.A7, BaseDataType.Bit, "ISO27145"),
						new ResponsePropertyDef(BitNumber.A6, BaseDataType.Bit, "J1939"),
						new ResponsePropertyDef(BitNumber.A5, BaseDataType.Bit, "ISO15765"),
						new ResponsePropertyDef(BitNumber.A4, BaseDataType.Bit, "ISO14230"),
						new ResponsePropertyDef(BitNumber.A3, BaseDataType.Bit, "ISO9141"),
						new ResponsePropertyDef(BitNumber.A2, BaseDataType.Bit, "VPW"),
						new ResponsePropertyDef(BitNumber.A1, BaseDataType.Bit, "PWM"),
						new ResponsePropertyDef(BitNumber.A0, BaseDataType.Bit, "In progress"),
					}),
				new OBDProtocolElement(new OBDCommand("NACK", OBDCommandFamily.A, 0), new[]
				{
					new ResponsePropertyDef(BitNumber.A7, BaseDataType.Bit, "Bad checksum", 1, -1, "", "", -1),
					new ResponsePropertyDef(BitNumber.A6, BaseDataType.Bit, "Bad command", 1, -1, "", "", -1),
					new ResponsePropertyDef(BitNumber.A4, BaseDataType.Bit, "No OBD answer from last request", 1, -1,
						"", "", -1),
					new ResponsePropertyDef(BitNumber.A3, BaseDataType.Bit,
						"Initialization in progress, wait...", 1, -1, "", "",
						-1),
					new ResponsePropertyDef(BitNumber.A2, BaseDataType.Bit,
						"Initialization failed. ECU not OBD.", 1, -1, "", "", -1),
					new ResponsePropertyDef(BitNumber.B7, BaseDataType.SubByte,
						"Entered CAP851x emulation", 5, 31, "", "", 1),
					new ResponsePropertyDef(BitNumber.B2, BaseDataType.SubByte,
						"OBD communication activated", 3, new Dictionary<int, string>
						{
							{ 0, "None" },
							{ 1, "SAE J1850 PWM (ISO 11519)" },
							{ 2, "SAE J1850 VPW (ISO 11519)" },
							{ 3, "ISO 9141" },
							{ 4, "KEYWORD 2000 - ISO 14230" },
							{ 5, "CAN ISO 15765" },
							{ 6, "SAE J1939" },
							{ 7, "ISO 27145" }
						}, 1)
				}),
				new OBDProtocolElement(
					new OBDCommand("Enter CAP851x emulation", OBDCommandFamily.M, 'A'),
					Array.Empty<ResponsePropertyDef>()),
				new OBDProtocolElement(
					new OBDCommand("Exit CAP851x emulation", OBDCommandFamily.M, 'Q'),
					Array.Empty<ResponsePropertyDef>()),
				new OBDServiceProtocolElement(new OBDServiceCommand("Request current data", OBDCommandFamily.R, 0x01, 0x01)),
				new OBDServiceProtocolElement(new OBDServiceCommand("Request frozen frame data", OBDCommandFamily.R, 0x02, 0x01)),
				new OBDServiceProtocolElement(new OBDServiceCommand("Request stored Diagnostic Trouble Codes (DTC)", OBDCommandFamily.R, 0x03, 0x01)),
				new OBDServiceProtocolElement(new OBDServiceCommand("Clear Diagnostic Trouble Codes and stored values", OBDCommandFamily.R, 0x04, 0x01)),
				new OBDServiceProtocolElement(new OBDServiceCommand("Test results, oxygen sensor monitoring (non CAN only)", OBDCommandFamily.R, 0x05, 0x01)),
				new OBDServiceProtocolElement(new OBDServiceCommand("Test results, other component/system monitoring", OBDCommandFamily.R, 0x06, 0x01)),
				new OBDServiceProtocolElement(new OBDServiceCommand("Show pending DTC (detected during current or last driving cycle))", OBDCommandFamily.R, 0x07,  0x01)),
				new OBDServiceProtocolElement(new OBDServiceCommand("Control operation of on-board component/system", OBDCommandFamily.R, 0x08, 0x01)),
				new OBDServiceProtocolElement(new OBDServiceCommand("Request vehicle information", OBDCommandFamily.R, 0x09, 0x02)),
				new OBDServiceProtocolElement(new OBDServiceCommand("Permanent Diagnostic Trouble Codes (DTCs) (Cleared DTCs)", OBDCommandFamily.R, 0x0A,  0x01)),
			};
			this.ProtocolElements = els;

			// Create the Commands list
			foreach (var el in this.ProtocolElements)
			{
				// Only the family A (NACK) entry is held back from Commands; its layout goes to
				// rspNack instead, so it cannot be picked as a command.
				if (el.Command.FamilyCode == OBDCommandFamily.A)
				{
					this.rspNack = el.ResponseProperties;
				}
				else
				{
					this.Commands.Add(el.Command);
				}
			}

			// Provoke NACK goes into Commands only, not ProtocolElements, so
			// getProtocolElement(OBDCommand) returns null for it.
			this.cmdNack = new OBDCommand("Provoke NACK", OBDCommandFamily.F, 'A');
			this.Commands.Add(this.cmdNack);

			// Activate the communication with hooking to data receiving method
			this.Communication = new CommCAP4350OBD(componentContext.Resolve<IBluetooth>(), this);

			if (!CoreControl.appControl.CompleteAppControl)
			{
				AppStatus = componentContext.Resolve<IAppStatus>();
			}

			Communication.OnCommunicationStatusChangedEvent += OnConnectionStatusChanged;
			// Subscribing the virtual ReceiveData lets a subclass override see every frame before
			// it is decoded.
			Communication.OnData += this.ReceiveData;
			// A link another OBD page holds is taken over when this page appears.
			if (!Communication.Connection.Connected) Communication.Connect();
		}

		protected virtual bool ReceiveData(byte[] data)
		{
			return LoadData(data);
		}

		protected bool LoadData(byte[] data)
		{
			// Byte 0 is the family letter and byte 1 the command code; a frame shorter than two
			// bytes throws here.
			LatestElement = getProtocolElement((char) data[0], data[1]);
			if (LatestElement != null)
			{
				LatestResponse = new OBDResponse(LatestElement, data);
				// Inserting at index 0 keeps Responses ordered newest first.
				Responses.Insert(0, LatestResponse);
				// A family A frame is the adapter's NACK, so it counts as unacknowledged unless
				// OffLineTesting is set.
				CommandAcknowledged = OffLineTesting || (char) data[0] != 'A';

				// A six-byte frame with 0x7F at index 3 and 0x78 at index 5 is also counted as
				// unacknowledged, even though an element matched.
				if (CommandAcknowledged && data.Length == 6 && data[3] == 0x7f && data[5] == 0x78)
				{
					CommandAcknowledged = false;
				}
				return true;
			}

			// Frames with no matching table entry are dropped without touching Responses or
			// CommandAcknowledged.
			return false;
		}


		/// <summary>
		/// Linear search of Commands comparing the family enum's numeric value with the character;
		/// returns the first match or null.
		/// </summary>
		protected OBDCommand getCommand(char fam, char cmd)
		{
			foreach (var pe in this.Commands)
			{
				if ((ushort) pe.FamilyCode == fam && pe.CommandCode == cmd)
				{
					return pe;
				}
			}

			return null;
		}

		protected OBDProtocolElement getProtocolElement(OBDCommand command)
		{
			foreach (var pe in this.ProtocolElements)
			{
				if (pe.Command == command)
				{
					return pe;
				}
			}

			return null;
		}

		protected OBDProtocolElement getProtocolElement(char fam, int cmd)
		{
			OBDProtocolElement fallback = null;

			// Every family A frame maps to the single NACK entry, whatever its second byte.
			if (fam == 'A')
			{
				cmd = 0;
			}

			// Family R and Z frames have 0x40 taken off the command byte and are matched as family
			// R; e.g. 'Z' with 0x41 becomes 'R' with 0x01, the "Request current data" entry.
			if (fam == 'R' || fam == 'Z')
			{
				cmd = cmd - 0x40;
				fam = 'R';
			}

			// When several entries share family and code, the first with response properties wins,
			// otherwise the last match; e.g. 'F','H' matches both the scan and the scan status
			// entries and returns the status one, which has the bit layout.
			foreach (var pe in this.ProtocolElements)
			{
				if ((ushort) pe.Command.FamilyCode == fam && pe.Command.CommandCode == cmd)
				{
					fallback = pe;
					if (fallback.HasResponseProperties)
					{
						break;
					}
				}
			}

			return fallback;
		}

		public string ActiveCommandName
		{
			// ActiveCommand is null until SendCommand has run.
			get { return this.ActiveCommand.Name; }
		}

		protected async Task SendCommand(OBDCommand command, int arg = -1)
		{
			try
			{
				// Cleared before sending so that only a reply arriving after this request sets it
				// again through LoadData.
				this.CommandAcknowledged = false;

				// The first argument byte of the shared command instance is overwritten and stays
				// changed for later sends; an arg below zero keeps the stored argument.
				if (arg >= 0 && command.Arguments.Count > 0)
				{
					command.Arguments[0] = (byte) arg;
				}

				// Recorded before the send so ResendCommand can repeat this command.
				this.ActiveCommand = command;
				await Task.Delay(250);
				await Communication.Connection.Send(command.Message_Package(this.UseFamilyZCommands), (int) command.CommandCode,
					false);
			}
			catch (Exception e)
			{
				// Failures are only logged: the caller's await completes normally and
				// CommandAcknowledged stays false.
				MyDebug.Write(
					"SendCommand Error: " + command.CommandCode + "/" + command.Pid + " - " + e.Message);
			}
		}

		protected async Task ResendCommand()
		{
			// Repeats the last command from SendCommand with a command code of 0; does nothing
			// before the first send.
			if (this.ActiveCommand != null)
			{
				await Communication.Connection.Send(this.ActiveCommand.Message_Package(this.UseFamilyZCommands), 0,
					false);
			}
		}

		public override void OnAppearing()
		{
			base.OnAppearing();
			// The OBD pages share one Bluetooth link; the page left last has stopped it.
			if (Communication.Connection.Intention == TelroZa.Core.Communication.ConnectionBase.ConnectIntention.Disconnect) Communication.Start();
		}

		public override void OnDisappearing()
		{
			Communication.Stop();

			Communication.OnCommunicationStatusChangedEvent -= OnConnectionStatusChanged;

			base.OnDisappearing();
		}

		/// <summary>
		/// Parses dash-separated hex as BitConverter.ToString writes it, reading a pair at every
		/// third index, so "41-0C-1A" gives 0x41, 0x0C, 0x1A; separators are skipped, not checked,
		/// and a trailing single digit throws.
		/// </summary>
		public static byte[] StringToByteArray(string hex)
		{
			return Enumerable.Range(0, hex.Length)
				.Where(x => x % 3 == 0)
				.Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
				.ToArray();
		}
	}
}
