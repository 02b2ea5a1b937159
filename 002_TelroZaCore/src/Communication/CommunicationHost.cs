/*
 * Connects the handheld to the station PC. Requests and results go out over UDP, and images go
 * over a TCP client. Most requests go to HostAddress and are often registered with ConvLog first.
 * OnReceive dispatches every reply on its type byte, stores tables through dataService, updates
 * CoreControl.appControl and raises the matching event. A thread-pool timer polls the link every
 * second, or every five seconds once the station answers, and keeps re-requesting brake tester
 * control while a brake test wants it. ConnectionStatusChanged stops or starts the base's
 * reconnect timer. The set-up database arrives as several frames collected in setupData.
 */
using TelroZa.Core.AppControl;
using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Enums;
using TelroZa.Core.Events;
using TelroZa.Core.Helpers;
using TelroZa.Core.InspectionTest;
using TelroZa.Core.InspectionTest.Braketest;
using TelroZa.Core.Models;
using TelroZa.Core.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;


namespace TelroZa.Core.Communication
{
	public class CommunicationHost : CommunicationBase, ICommunicationHost
	{

		#region Protected

		/// <summary>
		/// Device addresses UploadData chooses between: 10 for the X010 identifier and 200 for any
		/// other, the same value as DefaultAddress.
		/// </summary>
		const byte X010BrakeSystem = 10;
		const byte X200BrakeSystem = 200;
		// System number of the station PC, as the results sent with the literal 1 use.
		protected const byte HostAddress = 1;
		// The default system of the station link (ConnectionUDPBase.BrakeSystem's start value).
		protected const byte DefaultAddress = 200;
		/// <summary>
		/// Its callback runs UpdateConnectionStatus and then CheckConnection.
		/// UpdateConnectionStatus switches the interval between one and five seconds.
		/// </summary>
		protected IThreadPoolTimerWrapper ConnectCheckTimer = null;
		protected IThreadPoolTimerWrapper ReconnectTimer = null;
		/// <summary>
		/// Incremented on every CheckConnection call, including calls where no frame is sent
		/// because UDP is down.
		/// </summary>
		int ConnectionCheckCount = 0;
		protected IConnectionUDP UDP = default(IConnectionUDP);
		protected INetworkTCP TCP = null;
		/// <summary>
		/// Counts timer ticks without a station connection while no brake tester is requested. On
		/// the fourth such tick, UpdateConnectionStatus drops the interval back to one second and
		/// resets this count to 0.
		/// </summary>
		int reconnect = 0;
		
		protected IDataService dataService = null;
		/// <summary>
		/// Whole frames, headers included, of the set-up database download. Start_Setup clears the
		/// list and each Setup_Data appends to it. The list is kept after Stop_Setup until the next
		/// start.
		/// </summary>
		private List<byte[]> setupData = new List<byte[]>();

		/// <summary>
		/// Raises the download-progress event; the defaults suit the start, receive and stop
		/// states, which need no table name or counts.
		/// </summary>
		protected void DoDatabaseDownloadStateChanged(DatabaseDownloadState newState, string tableName = "", int tableCount = 0, int recCount = 0)
		{
			OnDatabaseDownloadStateChanged?.Invoke(newState, tableName, tableCount, recCount);
		}

		protected void DoHeadlightDataSaved(string GUID)
		{
			OnHeadlightDataSaved?.Invoke(GUID);
		}

		#endregion

		#region BrakeTest connection and brakecontrol Handling

		/// <summary>
		/// Cleared whenever the station link is down (UpdateConnectionStatus), on entering or
		/// exiting a brake test.
		/// </summary>
		public bool BrakeTestConnected { get; set; }
		/// <summary>
		/// While true, every timer tick re-sends the brake tester request until control is both
		/// granted and connected.
		/// </summary>
		public bool BrakeTesterRequested { get; protected set; }
		/// <summary>
		/// Settable only from this class and derived classes; within this class it is only ever
		/// cleared.
		/// </summary>
		public bool BrakeTesterGranted { get; protected set; }
		
		/// <summary>
		/// The flags are reset before the request goes out. If the station is offline,
		/// RequestBrakeTester sends nothing, but BrakeTesterRequested stays true, so the timer
		/// retries once the link returns.
		/// </summary>
		public void EnterBraketest(string testGUID, string operatorGUID)
		{
			BrakeTestConnected = false;
			BrakeTesterRequested = true;
			BrakeTesterGranted = false;

			RequestBrakeTester(testGUID, operatorGUID);
		}

		/// <summary>
		/// Clearing BrakeTesterRequested first stops the timer from re-requesting control. The drop
		/// request is then sent even if the link is down.
		/// </summary>
		public void ExitBraketest()
		{
			BrakeTestConnected = false;
			BrakeTesterRequested = false;
			BrakeTesterGranted = false;

			DropBrakeTester();
		}

		#endregion BrakeTest connection and brakecontrol Handing

		/// <summary>
		/// TCP port used with Settings.LaneIP by the constructor, ConnectionStatusChanged and
		/// SendImage.
		/// </summary>
		private int serverPort = 65000;
		private TelroZa.Core.AppControl.CoreControl appControl;

		/// <summary>
		/// The base receives the UDP connection and null. The TCP client is pointed at the lane
		/// address straight away. It only connects here if UDP is already up and the station
		/// version supports TCP; otherwise ConnectionStatusChanged connects it later.
		/// </summary>
		public CommunicationHost(IConnectionUDP connection, INetworkTCP tcpClient, TelroZa.Core.AppControl.CoreControl appControl, IDataService dataService) : base(connection, null)
		{
			Protocol = CommunicationProtocol.Host;
			this.appControl = appControl;
			this.dataService = dataService;

			UDP = connection;
			TCP = tcpClient;
			// The check polls the station (fast until it answers, see UpdateConnectionStatus); the
			// reconnect timer is the base's, which stops itself while the link is up.
			ConnectCheckTimer = new ThreadPoolTimerWrapper(state => { UpdateConnectionStatus(true); CheckConnection(); }, TimeSpan.FromSeconds(1));
			// Shares the base's reconnect timer so ConnectionStatusChanged and Disconnect can
			// start and stop it.
			ReconnectTimer = reconnectTimer;
			tcpClient.Reset(CoreControl.appControl.Settings.LaneIP, serverPort);
			tcpClient.OnFaultPhotoReceived += OnFaultPhotoReceived;
			if (connection.Connected && CoreControl.appControl.Settings.FCVersion >= MyVersion.VersionRestrictionTcpLocalhost)
			{
				TCP.Connect(CoreControl.appControl.Settings.LaneIP, serverPort);
			}
		}

		/// <summary>
		/// Handler for the TCP client's fault-photo event; it hands the photo bytes to the visual
		/// inspection for the given test and fault.
		/// </summary>
		public void OnFaultPhotoReceived(string testGuid, string faultGuid, byte[] data)
		{
			CoreControl.appControl.VisualInspection.SaveFaultPhoto(testGuid, faultGuid, data);
		}

		#region OnConnection lost event

		public OnConnectionLostEventHandler OnConnectionLost;

		/// <summary>
		/// Always reports false to subscribers; Disconnect calls it before clearing FCConnected.
		/// </summary>
		protected virtual void DoOnConnectionLost()
		{
			if (OnConnectionLost != null)
			{
				OnConnectionLost(false);
			}
		}
		#endregion

		#region OnSubProductsReceived event & subproduct events

		public event OnSubProductsReceivedEventHandler OnSubProductsReceivedEvent;

		public event OnSubProductsAcceptedEventHandler OnSubProductsAcceptedEvent;
		#endregion


		#region Data from the Server

		/// <summary>
		/// Sends the full set of start-up requests, or nothing and false when UDP is down. Users,
		/// classes, set-up and DB version are registered with ConvLog so their replies are tracked;
		/// the other requests are sent untracked. ConvLog's waiting-conversation check is switched
		/// off while the requests are queued and switched back on afterwards.
		/// </summary>
		public bool RequestData()
		{
			if (UDP.Connected)
			{
				// Sends the version message ahead of the requests.
				CheckConnection();

				CoreControl.appControl.ConvLog.CheckForwaitingConversations = false;


				RequestLicenseValidation();
				RequestUserList();
				RequestVehicleClasses();
				RequestSetup();
				RequestZone();
				RequestLanes();
				RequestTargets();
				RequestEquipmentTypes();
				RequestEquipment();
				RequestDBVersion();
				RequestTyreSettings();
				CoreControl.appControl.ConvLog.CheckForwaitingConversations = true;
				return true;
				}
				return false;
        }

		/// <summary>
		/// Replies from the station; byte 1 is the message type and the data starts at byte 6.
		/// </summary>
		protected override void OnReceive(object sender, CommEventArg e, byte[] data)
		{
			// Any exception, such as a frame too short for its indexes or a failed database call,
			// is swallowed. The handler then skips the lines that fill e and tell ConvLog the
			// reply arrived.
			try
			{
				bool messageUnderstood = true;
				// The type byte is cast straight to the enum; types without a case fall to
				// default.
				switch ((CommReceive)data[1])
				{
					case CommReceive.LicenseValidation:
						// A first data byte of 1 grants the licence; anything else, or no data, refuses it.
						Settings.ValidLicense = data.Length > 6 && data[6] == 1;
						CoreControl.appControl.PerformLicenseValidation();
						break;
					// The tables go to the database before the reply counts as received (ConvLog
					// below), so the lists reloaded then hold them.
					case CommReceive.Users:
						dataService.UpdateUsers(data).Wait();
						// The user list is reloaded from the database, so it holds what
						// UpdateUsers just stored before subscribers are told.
						CoreControl.appControl.UserList = dataService.GetUserListAsync().Result;
						DoOnUserListReceived();
						break;
					case CommReceive.Classes:
						dataService.UpdateClasses(data).Wait();
						break;
					case CommReceive.Setup:
						// The basic set-up: the station's version (packed as MyVersion), name,
						// address, city and VAT number.
						if (Settings.SetupFromPC)
						{
							FieldValueExtractor setup = new FieldValueExtractor(data, 0);
							// FCVersion is set here. It gates many later choices: the
							// CheckConnection message length, licence and brake-drop frame flags,
							// TCP use, and the test-status stride.
							Settings.FCVersion = (uint)setup.ExtractInt(4);
							Settings.StationName = setup.ExtractString(false);
							Settings.StationAddress = setup.ExtractString(false);
							Settings.StationCity = setup.ExtractString(false);
							Settings.StationVAT = setup.ExtractString(false);
						}
						break;
					case CommReceive.Zones:
						dataService.ReceiveZones(data).Wait();
						break;
					case CommReceive.Lanes:
						dataService.ReceiveLanes(data).Wait();
						break;
					case CommReceive.Target_Speed_Distance:
						dataService.ReceiveTargetSpeed(data).Wait();
						break;
					case CommReceive.Equipment_Types:
						dataService.ReceiveEquipmentTypes(data).Wait();
						break;
					case CommReceive.Equipment:
						dataService.ReceiveEquipment(data).Wait();
						break;
					case CommReceive.DB_Version:
						// The GUID of the station database's last change; a change not yet stored
						// here (BM_System) asks for the set-up database.
						if (dataService.GUIDChanged(StringLib.ByteArrayToString(data, 6, MyVar.EmptyGuid.Length)).Result)
						{
							RequestVisualDatabase();
						}
						break;
					// The set-up database: one record a Setup_Data frame between Start_Setup and
					// Stop_Setup, stored together at the end.
					case CommReceive.Start_Setup:
						// Clearing here keeps a repeated download from adding to frames left over
						// from an earlier one.
						setupData.Clear();
						DoDatabaseDownloadStateChanged(DatabaseDownloadState.Start);
						break;
					case CommReceive.Setup_Data:
						setupData.Add(data);
						// Reports the running frame count as the record count.
						DoDatabaseDownloadStateChanged(DatabaseDownloadState.Receiving, "", 0, setupData.Count);
						break;
					case CommReceive.Stop_Setup:
						DoDatabaseDownloadStateChanged(DatabaseDownloadState.Loading);
						// The progress callback reports each table with the total frame count and
						// its progress. UpdateDataLists runs only after every frame is stored, so
						// the lists reload from complete tables before Stop is raised.
						dataService.GetData(setupData, (table, progress, target) => DoDatabaseDownloadStateChanged(DatabaseDownloadState.Loading, table, setupData.Count, progress)).Wait();
						CoreControl.appControl.UpdateDataLists().Wait();
						DoDatabaseDownloadStateChanged(DatabaseDownloadState.Stop);
						break;
					case CommReceive.Current_Queue:
						// The queue is stored before the event so subscribers read the new queue.
						CoreControl.appControl.Queue.ReceiveQueue(data).Wait();
						DoOnQueueDataReceived();
						break;
					case CommReceive.TestStatus:
						ReceiveTestStatus(data);
						break;
					case CommReceive.TachografResult:
						ReceiveTachograph(data);
						break;
					case CommReceive.TyreScan:
						ReceiveTyreData(data);
						break;
					case CommReceive.SubProductStatus:
						ReceiveStatus(data);
						break;
					case CommReceive.SelectedSubProduct:
						ReceiveSelectedSubProduct(data);
						break;
					case CommReceive.CreateNewVehicleStatus:
						// ReceiveCreateNewVehicleStatus has no await, so Wait returns as soon as
						// the event has run.
						ReceiveCreateNewVehicleStatus(data).Wait();
						break;
					case CommReceive.InspectionWarning:
						// The station version is passed on so the data service can choose the
						// frame layout.
						dataService.ReceiveInspectionWarning(data, Settings.FCVersion, out string warning, out string result, out int severity, out bool allowFinalize);
						DoOnResultWarningReceived(warning, result, severity, allowFinalize);
						break;
					// Unknown types are still passed to ConvLog.ResponseReceived below, only
					// flagged as not understood.
					default:
						messageUnderstood = false;
						break;
				}
				// Reports the type byte and whether a case handled it back through the event
				// arguments.
				e.MessageCode = data[1];
				e.MessageUnderstood = messageUnderstood;
				// Lets ConvLog match the reply to any request registered with ConvLog.Add for this
				// reply type.
				CoreControl.appControl.ConvLog.ResponseReceived(data[1]);
			}
			catch
			{
			}
		}
		#endregion

		/// <summary>
		/// Frame: test GUID, table type, predefined ID and field type as single chars, then the
		/// value encoded by field type. Type 1 is four bytes in BitConverter order, type 2 is a
		/// two-byte length of 1 followed by one char, and type 5 is one char. Any other field type
		/// leaves msg empty, and an empty frame is still sent.
		/// </summary>
		public void ChangePredefined(string GuidTest, byte TableType, byte PredefinedID, byte fieldtype, int data1)
        {
			string msg = String.Empty;
			switch (fieldtype)
			{
				case 1:
					{
						//Integer
						msg = GuidTest + Convert.ToChar(TableType) + Convert.ToChar(PredefinedID) + Convert.ToChar(fieldtype) + StringLib.ByteArrayToString(BitConverter.GetBytes(data1), 0, 4);
						break;
					}
				case 2:
					{
						//Char(1bit)
						msg = GuidTest + Convert.ToChar(TableType) + Convert.ToChar(PredefinedID) + Convert.ToChar(fieldtype) + StringLib.ReturnTwoByte(1) + Convert.ToChar(data1);
						break;
					}
				case 5:
					{
						//Byte
						msg = GuidTest + Convert.ToChar(TableType) + Convert.ToChar(PredefinedID) + Convert.ToChar(fieldtype) + Convert.ToChar(data1);
						break;
					}
			}

			UDP.Send(HostAddress, CommSend.Change_Predefined, msg, true);
        }

		/// <summary>
		/// Frame: test GUID, four bytes of item ID, field type char and the value in two bytes. The
		/// loop turns each char into a byte by cast, which keeps only the low eight bits of chars
		/// above 255.
		/// </summary>
		public void ChangeExtra(string GuidTest, int ItemID, byte FieldType, int data1)
        {
			string msg = String.Empty;
			msg = GuidTest + StringLib.ByteArrayToString(BitConverter.GetBytes(ItemID), 0, 4) + Convert.ToChar(FieldType) + StringLib.ReturnTwoByte(data1);

			int key = 0;
			byte[] data = new byte[msg.Length];

			foreach (char c in msg)
			{
				byte b = (byte)c;
				data[key] = b;
				key++;
			}
			UDP.Send(HostAddress, CommSend.Change_Extra, data, true);
        }

		/// <summary>
		/// Same header as the int overload, but the caller's bytes are appended after it unchanged
		/// instead of a two-byte value.
		/// </summary>
		public void ChangeExtra(string GuidTest, int ItemID, byte FieldType, byte[] data1)
        {
			string msg = String.Empty;
			msg = GuidTest + StringLib.ByteArrayToString(BitConverter.GetBytes(ItemID), 0, 4) + Convert.ToChar(FieldType);
			int key = 0;
			byte[] data = new byte[msg.Length + data1.Length];

			foreach (char c in msg)
			{
				byte b = (byte)c;
				data[key] = b;
				key++;
			}

			foreach (byte b in data1)
			{
				data[key] = b;
				key++;
			}
			UDP.Send(HostAddress, CommSend.Change_Extra, data, true);
        }

		/// <summary>
		/// Pads with spaces on the right or cuts to exactly len characters. "1.2.3" at length 8
		/// becomes "1.2.3" plus three spaces; a value already at len goes through Substring
		/// unchanged.
		/// </summary>
		string FixedLengthString(string value, int len)
		{
			if (len - value.Length > 0)
			{
				return value.PadRight(len);
			}
			else
			{
				return value.Substring(0, len);
			}
		}


		#region Requests from the Client
		/// <summary>
		/// The message is always the 8-character PDA version. Stations at or after VIFaultImages
		/// also get the 12-character app version and 10-character platform, giving 30 characters
		/// instead of 8. Nothing is sent while UDP is down.
		/// </summary>
		public void CheckConnection()
		{
			string PDA_VersionMessage = FixedLengthString(CoreControl.appControl.PDAVersion, 8);
			string AppVersionMessage = FixedLengthString(CoreControl.appControl.AppVersion, 12);
			string PlatformMessage = FixedLengthString(CoreControl.appControl.Platform.ToString(), 10);

			string msg = PDA_VersionMessage;
			if (CoreControl.appControl.Settings.FCVersion >= MyVersion.VIFaultImages)
			{
				msg += AppVersionMessage;
				msg += PlatformMessage;
			}

			if (UDP.Connected) UDP.Send(HostAddress, CommSend.Check_Connected, msg, false);
			ConnectionCheckCount++;
		}

		/// <summary>
		/// The base's handling is queued on the UI thread through BeginInvokeOnMainThread. Only a
		/// change from disconnected to connected asks for licence validation again. While offline,
		/// the reconnect timer runs unless the link was left with StayOffLine.
		/// </summary>
		public override void ConnectionStatusChanged(bool connected)
		{
			bool wasConnected = FCConnected;
			Device.BeginInvokeOnMainThread(() =>
			{
				base.ConnectionStatusChanged(connected);
			});

			if (FCConnected)
			{
				ReconnectTimer.Stop();

				if (!wasConnected)
				{
					RequestLicenseValidation();
					MyDebug.Write("RECONNECTED");
				}
			}
			else
			{
				if (StayOffLine == false)
				{
					ReconnectTimer.Start();
				}
			}

			// Uses the connected argument rather than FCConnected to decide whether to bring up
			// TCP.
			if (connected && !TCP.Connected && CoreControl.appControl.Settings.FCVersion >= MyVersion.VersionRestrictionTcpLocalhost)
			{
				TCP.Connect();
			}
		}

		/// <summary>
		/// Acts only while the station is connected and initialisation data has not yet been
		/// received. The UDP sequence number is stepped before the requests. It returns true once
		/// RequestData has been called, without passing on RequestData's own result.
		/// </summary>
		public bool RequestInitialisationData()
		{
			if (FCConnected && !CoreControl.appControl.InitializationDataReceived)
			{
				{
					UDP.IncrSequenceNumber();

					RequestData();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Type 255 asks for the whole queue; the check uses the base's Connection rather than UDP.
		/// </summary>
		public void RefreshQueue()
		{
			if (Connection.Connected)
			{
				RequestQueue(255, string.Empty);
			}
		}

		/// <summary>
		/// ConvLog.Add pairs the request with the reply type OnReceive will report for it.
		/// </summary>
		public void RequestUserList()
		{
			CoreControl.appControl.ConvLog.Add(CommRequest.Request_Users, CommReceive.Users);
			UDP.SendRequest(HostAddress, CommRequest.Request_Users);
		}

		public void RequestVehicleClasses()
        {
			CoreControl.appControl.ConvLog.Add(CommRequest.Request_Classes, CommReceive.Classes);
			UDP.SendRequest(HostAddress, CommRequest.Request_Classes);
        }

		public void RequestSetup()
        {
			CoreControl.appControl.ConvLog.Add(CommRequest.Request_Basic_Setup, CommReceive.Setup);
			UDP.SendRequest(HostAddress, CommRequest.Request_Basic_Setup);
        }

		/// <summary>
		/// This request and the lanes, targets, equipment-type and equipment requests below are
		/// sent without a ConvLog entry.
		/// </summary>
		public void RequestZone()
        {
			UDP.SendRequest(HostAddress, CommRequest.Request_Zones);
        }

		/// <summary>
		/// A null value sends nothing. Frame: four bytes of lastIdx, the table char, a two-byte
		/// field ID, a two-byte length of the raw value, and then the value itself.
		/// </summary>
		public void RequestVehicle(int lastIdx, byte currentTable, int fieldID, string data)
		{
			if (data == null) return;

			data = StringLib.ByteArrayToString(BitConverter.GetBytes(lastIdx), 0, 4) + Convert.ToChar(currentTable) + StringLib.ReturnTwoByte(fieldID) + StringLib.ReturnTwoByte(data.Length) + data;
			UDP.SendRequest(HostAddress, CommRequest.Request_Vehicle, data, false);
		}

		public void RequestLanes()
        {
			UDP.SendRequest(HostAddress, CommRequest.Request_Lanes);
        }

		public void RequestTargets()
        {
			UDP.SendRequest(HostAddress, CommRequest.Request_Targets);
        }

		public void RequestEquipmentTypes()
        {
			UDP.SendRequest(HostAddress, CommRequest.Request_Equipment_Types);
        }

		public void RequestEquipment()
        {
			UDP.SendRequest(HostAddress, CommRequest.Request_Equipment);
        }

		/// <summary>
		/// Type 1 sends char 1 and 'A', type 2 adds the GUID, and type 255 sends char 255 and 'A'.
		/// Any other type throws NotImplementedException before anything is sent.
		/// </summary>
		public void RequestQueue(byte type, string GUID)
		{
			string msg;
			switch (type)
			{
				case 1:
					msg = string.Empty + '\u0001' + 'A';
					break;
				case 2:
					msg = string.Empty + '\u0001' + 'A' + GUID;
					break;
				case 255:
					msg = string.Empty + 'ÿ' + 'A';
					break;
				default:
					msg = string.Empty;
					throw new NotImplementedException();
			}

			UDP.SendRequest(HostAddress, CommRequest.Request_Queue, msg, false);
		}

		/// <summary>
		/// A null GUID sends nothing.
		/// </summary>
		public void RequestTestStatus(string GuidTest)
		{
			if (GuidTest == null) return;

			UDP.SendRequest(HostAddress, CommRequest.Request_Status, GuidTest, false);
		}

		public void RequestDBVersion()
		{
			CoreControl.appControl.ConvLog.Add(CommRequest.Request_DB_Version, CommReceive.DB_Version);
			UDP.SendRequest(HostAddress, CommRequest.Request_DB_Version);
		}

		/// <summary>
		/// The int 0 becomes four zero bytes, which SendVehicleTyreData sends as the whole request
		/// body.
		/// </summary>
		public void RequestTyreSettings()
		{
			byte[] data = BitConverter.GetBytes((int)0);//All zeroes even if there is no real input
			SendVehicleTyreData(data);
		}
		/// <summary>
		/// Called from RequestData and on each reconnection. The reply sets Settings.ValidLicense
		/// in OnReceive. The last flag is true only for stations at or after VILicenseValidationVI.
		/// </summary>
		public void RequestLicenseValidation()
		{
			string msg = "Android 1.0;" + CoreControl.appControl.PDAVersion;
			UDP.SendRequest(HostAddress, CommRequest.Request_AndroidLicenseValidation, msg, CoreControl.appControl.Settings.FCVersion >= MyVersion.VILicenseValidationVI);
		}

		/// <summary>
		/// ConvLog expects Stop_Setup rather than the first frame, so the conversation completes
		/// only after the whole download has been stored.
		/// </summary>
		public void RequestVisualDatabase()
		{
			CoreControl.appControl.ConvLog.Add(CommRequest.Request_VisualDB_Setup, CommReceive.Stop_Setup);
			UDP.SendRequest(HostAddress, CommRequest.Request_VisualDB_Setup);
		}
        
		/// <summary>
		/// Body: current test GUID, user GUID and the current time in Delphi format; the reply
		/// arrives as InspectionWarning.
		/// </summary>
		public void RequestInspectionWarning()
        {
			string data = CoreControl.appControl.CurrentTest.GUID;
			data += MyVar.UserGuid;
			data += StringLib.ConvertToDelphiTime(DateTime.Now);
			UDP.SendRequest(HostAddress, CommRequest.Request_InspectionWarningResult, data, false);
		}

		public void SendVehicleTyreData(byte[] data)
		{
			UDP.SendRequest(HostAddress, CommRequest.Request_HandheldSigmaVision, data, false);
		}


		#endregion

		#region Requests sent to the server


		/// <summary>
		/// Fixed layout of 148 chars: the class char, then registration 20, VIN 25, make 20, model
		/// 20, product GUID 38 and DTP number 20, each set to its length, then the create option, a
		/// literal 2, the test type and the subtype.
		/// </summary>
		public void CreateNewVehicle(byte CurrentClass, string RegNo, string VinNo, string VehicleMake, string VehicleModel, string ProductGUID, string DTPNo, byte CreateOption, byte TestTypeID, byte TestSubTypeID)
		{
			string send = Convert.ToChar(CurrentClass).ToString() +
				RegNo.SetToLength(20) +
				VinNo.SetToLength(25) +
				VehicleMake.SetToLength(20) +
				VehicleModel.SetToLength(20) +
				ProductGUID.SetToLength(38) +
				DTPNo.SetToLength(20) +
				Convert.ToChar(CreateOption) +
				Convert.ToChar(2) +
				Convert.ToChar(TestTypeID) +
				Convert.ToChar(TestSubTypeID);
				
            UDP.Send(HostAddress, CommSend.TryCreateNewVehicle, send, false);
		}

		/// <summary>
		/// The two-byte length is taken from the caller's value before the table and field prefix
		/// is added. The class char is put in front and the GUID is appended at the end.
		/// </summary>
		public void CreateNewVehicle(byte CurrentClass, byte CurrentTable, int FieldID, string data, string GUID)
		{
			data = Convert.ToChar(CurrentTable).ToString() + StringLib.ReturnTwoByte(FieldID) + StringLib.ReturnTwoByte(data.Length) + data;
			data = Convert.ToChar(CurrentClass).ToString() + data + GUID;

			UDP.Send(HostAddress, CommSend.Create_Vehicle, data, false);
		}
		#endregion

		#region OnCreateNewVehicleStatusReceived event

		public event OnCreateNewVehicleStatusReceivedEventHandler OnCreateNewVehicleStatusReceivedEvent;

		/// <summary>
		/// Decodes the status frame and raises the event; it has no await, so it completes
		/// synchronously.
		/// </summary>
		public async Task ReceiveCreateNewVehicleStatus(byte[] data)
		{
			CreateNewVehicleStatus status = new CreateNewVehicleStatus();
			status.LoadFromDataPacket(data);


			OnCreateNewVehicleStatusReceivedEvent?.Invoke(status);
		}

		#endregion

		#region Brake test

		#region Braketest / Braketester communications

		/// <summary>
		/// Sends nothing while the station is offline. A null test GUID is replaced by the empty
		/// GUID, and the operator GUID is appended only when given.
		/// </summary>
		private void RequestBrakeTester(string GuidTest, string GuidOperator = null)
		{
			if (!FCConnected) return;

			string msg = GuidTest ?? MyVar.EmptyGuid;
			if (GuidOperator != null)
			{
				msg += GuidOperator;
			}
			UDP.SendRequest(HostAddress, CommRequest.Request_Braketester_control, msg, false);
		}

		/// <summary>
		/// The single char carries RBTMode as 1 or 0. The last flag is true only for stations at or
		/// after BrakeTestNewUDPFormat. Unlike RequestBrakeTester, this is sent even when offline.
		/// </summary>
		public void DropBrakeTester()
		{
			bool shortMessage = false;
			if (CoreControl.appControl.Settings.FCVersion >= MyVersion.BrakeTestNewUDPFormat)
			{
				shortMessage = true;
			}
			string msg = new string((char)Convert.ToByte(CoreControl.appControl.Settings.RBTMode), 1);
			UDP.SendRequest(HostAddress, CommRequest.Request_Drop_Braketester_control, msg, shortMessage);
		}

		public void EndBraketest()
		{
			DoOnBraketestEnd();
		}

		public event OnSignalEventHandler OnBraketestEnd;
		protected virtual void DoOnBraketestEnd()
		{
			if (OnBraketestEnd != null)
				OnBraketestEnd();
		}

		public event OnSignalEventHandler OnVehicleNotInQueue;
		protected virtual void DoOnVehicleNotInQueue()
		{
			if (OnVehicleNotInQueue != null)
				OnVehicleNotInQueue();
		}

		/// <summary>
		/// Results start at byte 6, one byte per test, so frames need at least 20 bytes (index 6 +
		/// 13). Shorter frames, and any frame in RBT mode, leave the current results untouched. The
		/// brake test parse falls back to none.
		/// </summary>
		public void ReceivePassFail(byte[] data)
		{
			const int main = 6;
			if (data.Length >= 20 && !CoreControl.appControl.Settings.RBTMode)
            {
				var currTest = CoreControl.appControl.CurrentTest;
				currTest.PassFail.Clear();
				var status = data[main];

				currTest.PassFail.Braketest.TryParse(data[main + 1], PassFailResultValue.none);
				currTest.PassFail.Headlight.TryParse(data[main + 2]);
				currTest.PassFail.Emission.TryParse(data[main + 3]);
				currTest.PassFail.Noise.TryParse(data[main + 4]);
				currTest.PassFail.Visual.TryParse(data[main + 5]);

				currTest.PassFail.TyreLoadIndex.TryParse(data[main + 6]);
				currTest.PassFail.Speed.TryParse(data[main + 7]);
				currTest.PassFail.TyrePressure.TryParse(data[main + 8]);
				currTest.PassFail.ThreadWear.TryParse(data[main + 9]);
				currTest.PassFail.WT.TryParse(data[main + 10]);
				currTest.PassFail.Suspension.TryParse(data[main + 11]);
				currTest.PassFail.OBD.TryParse(data[main + 12]);
				currTest.PassFail.Sideslip.TryParse(data[main + 13]);
            }

		}

		/// <summary>
		/// Status bytes come in four blocks per group. A non-zero byte is multiplied by its block
		/// number (n + 1), and a later non-zero block overwrites an earlier one. For example, a
		/// brake byte of 1 in block 0 and 1 in block 2 gives 3. The first group needs 76 bytes. A
		/// shorter frame throws, and the catch keeps whatever was set before.
		/// </summary>
		public void ReceiveTestStatus(byte[] data)
		{
			var currTest = CoreControl.appControl.CurrentTest;
			currTest.Clear();

			try
			{
				for (int n = 0; n < 4; n++)
				{
					currTest.BTStatus = data[44 + n * 8] > 0 ? (byte)(data[44 + n * 8] * (n + 1)) : currTest.BTStatus;
					currTest.HeadLightStatus = data[45 + n * 8] > 0 ? (byte)(data[45 + n * 8] * (n + 1)) : currTest.HeadLightStatus;
					currTest.SmokeStatus = data[46 + n * 8] > 0 ? (byte)(data[46 + n * 8] * (n + 1)) : currTest.SmokeStatus;
					currTest.GasStatus = data[47 + n * 8] > 0 ? (byte)(data[47 + n * 8] * (n + 1)) : currTest.GasStatus;
					currTest.NoiseStatus = data[48 + n * 8] > 0 ? (byte)(data[48 + n * 8] * (n + 1)) : currTest.NoiseStatus;
					currTest.VI1Status = data[49 + n * 8] > 0 ? (byte)(data[49 + n * 8] * (n + 1)) : currTest.VI1Status;
					currTest.VI2Status = data[50 + n * 8] > 0 ? (byte)(data[50 + n * 8] * (n + 1)) : currTest.VI2Status;
					currTest.VI3Status = data[51 + n * 8] > 0 ? (byte)(data[51 + n * 8] * (n + 1)) : currTest.VI3Status;
				}
				// The second group reads indexes 76 to 103, so frames between 77 and 103 bytes
				// throw partway and keep the fields set so far.
				if (data.Length > 76)
				{
					for (int n = 0; n < 4; n++)
					{
						currTest.VI4Status = data[76 + n * 7] > 0 ? (byte)(data[76 + n * 7] * (n + 1)) : currTest.VI4Status;
						currTest.VI5Status = data[77 + n * 7] > 0 ? (byte)(data[77 + n * 7] * (n + 1)) : currTest.VI5Status;
						currTest.VI6Status = data[78 + n * 7] > 0 ? (byte)(data[78 + n * 7] * (n + 1)) : currTest.VI6Status;
						currTest.VI7Status = data[79 + n * 7] > 0 ? (byte)(data[79 + n * 7] * (n + 1)) : currTest.VI7Status;
						currTest.VI8Status = data[80 + n * 7] > 0 ? (byte)(data[80 + n * 7] * (n + 1)) : currTest.VI8Status;
						currTest.VI9Status = data[81 + n * 7] > 0 ? (byte)(data[81 + n * 7] * (n + 1)) : currTest.VI9Status;
						currTest.VI10Status = data[82 + n * 7] > 0 ? (byte)(data[82 + n * 7] * (n + 1)) : currTest.VI10Status;
					}
				}

				int stride;
				// TintAndTacho stations send nine bytes per block in the third group; the ninth
				// carries side slip and tint/tacho bits, so those are read only when stride is 9.
				if (CoreControl.appControl.Settings.FCVersion >= Core.AppControl.MyVersion.TintAndTacho)
                {
					stride = 9;
				}
                else
                {
					stride = 8;
                }
				if (data.Length > 104)
				{
					for (int n = 0; n < 4; n++)
					{
						currTest.TyreLoadIndexStatus = data[104 + n * stride] > 0 ? (byte)(data[104 + n * stride] * (n + 1)) : currTest.TyreLoadIndexStatus;
						currTest.SpeedStatus = data[105 + n * stride] > 0 ? (byte)(data[105 + n * stride] * (n + 1)) : currTest.SpeedStatus;
						currTest.TyrePressuresStatus = data[106 + n * stride] > 0 ? (byte)(data[106 + n * stride] * (n + 1)) : currTest.TyrePressuresStatus;
						currTest.TreadWearStatus = data[107 + n * stride] > 0 ? (byte)(data[107 + n * stride] * (n + 1)) : currTest.TreadWearStatus;
						currTest.WeightStatus = data[108 + n * stride] > 0 ? (byte)(data[108 + n * stride] * (n + 1)) : currTest.WeightStatus;
						currTest.SuspensionStatus = data[109 + n * stride] > 0 ? (byte)(data[109 + n * stride] * (n + 1)) : currTest.SuspensionStatus;
						currTest.OBDStatus = data[110 + n * stride] > 0 ? (byte)(data[110 + n * stride] * (n + 1)) : currTest.OBDStatus;
						if (stride == 9 && data[111 + n * stride] > 0)
						{
							currTest.SideSlipStatus = (byte)(data[111 + n * stride] * (n + 1));
						}
						if (stride == 9 && data[112 + n * stride] > 0)
						{
							// Bit 0 gives tint and bit 1 gives tacho. A byte of 2 in block 1 sets
							// tint to 0 and tacho to 2.
							int bits = data[112 + n * stride];
							currTest.TintStatus = (byte)((bits & 1) * (n + 1));
							currTest.TachoStatus = (byte)((bits & 2) > 0 ? (n + 1) : 0);
						}
					}
				}
			}
			catch
			{
			}
			// Set even when parsing failed. In RBT mode, the available tests are loaded from a
			// fresh test with only the brake test pending instead of the parsed status.
			MyVar.StatusReceived = true;
			if (CoreControl.appControl.Settings.RBTMode)
            {
				var testStatus = new TCurrentTest();
				testStatus.BTStatus = (byte)TestStatus.Pending;
				CoreControl.appControl.AvailableTests.Load(testStatus);
			}
			else
            {
				CoreControl.appControl.AvailableTests.Load(currTest);
			}
			OnTestStatusReceived?.Invoke();
		}
		public event Action OnTestStatusReceived;
		#endregion

		#region Communication with test devices
		/// <summary>
		/// async void, so the timer's following CheckConnection runs as soon as this reaches its
		/// first await. While a brake tester is wanted, it re-sends the request instead of
		/// adjusting the timer. Otherwise a connected station slows polling from one to five
		/// seconds, and four offline ticks return it to one second.
		/// </summary>
		public async void UpdateConnectionStatus(bool update)
		{
			if (!UDP.Connected)
			{
				await UDP.Connect();
			}
			if (!FCConnected)
			{
				BrakeTestConnected = false;
			}

			if (BrakeTesterRequested)
			{
				if (!BrakeTesterGranted || !BrakeTestConnected)
					RequestBrakeTester(CoreControl.appControl.CurrentTest.GUID, CoreControl.appControl.CurrentOperator?.Guid);
			}
			else
			{
				if (FCConnected)
				{
					// Only an interval of exactly one second is slowed, so other intervals are
					// left as they are.
					if (ConnectCheckTimer.Interval.TotalMilliseconds == 1000)
					{
						ConnectCheckTimer.Interval = new TimeSpan(0, 0, 5);
					}
					reconnect = 0;
				}
				else
				{
					reconnect++;
					if (reconnect > 3)
					{
						ConnectCheckTimer.Interval = new TimeSpan(0, 0, 1);
						reconnect = 0;
					}
				}
			}
		}
		#endregion

		#region Notifying the server

		/// <summary>
		/// Skipped when UDP is null; a missing current test passes a null GUID.
		/// </summary>
		public void SetStatus(TestID testtype, TestStatusChange teststatus)
		{
			UDP?.SetStatus(CoreControl.appControl.Settings.FCVersion, CoreControl.appControl.CurrentTest?.GUID, (byte)testtype, (byte)teststatus);
		}

		/// <summary>
		/// X010 data goes to address 10 and any other identifier to 200, each with its own send
		/// type.
		/// </summary>
		public void UploadData(BrakeSystemIdentifier brakeSystem, string data)
		{
			if (brakeSystem == BrakeSystemIdentifier.X010)
			{
                UDP.Send(X010BrakeSystem, CommSend.X010_BrakeData, data, true);
			}
			else
			{
                UDP.Send(X200BrakeSystem, CommSend.X200_BrakeData, data, true);
			}
		}

		public void UploadData(BrakeSystemIdentifier brakeSystem, byte[] data)
		{
			byte deviceAddress;
			CommSend commSend;
			if (brakeSystem == BrakeSystemIdentifier.X010)
			{
				deviceAddress = X010BrakeSystem;
				commSend = CommSend.X010_BrakeData;
			}
			else
			{
				deviceAddress = X200BrakeSystem;
				commSend = CommSend.X200_BrakeData;
			}
			UDP.Send(deviceAddress, commSend, data, true);
		}

		#endregion

		#endregion

		#region Connect/Disconnect
		/// <summary>
		/// Clears StayOffLine and starts the check timer before connecting, so polling runs even if
		/// this connect fails.
		/// </summary>
		public override async Task<bool> Connect()
		{
			StayOffLine = false;
			ConnectCheckTimer.Start();
			return await UDP.Connect();
		}


		/// <summary>
		/// Does nothing and returns false after a Disconnect(true). Otherwise Disconnect(false)
		/// stops the check timer and Connect restarts it.
		/// </summary>
		public override async Task<bool> Reconnect()
		{
			if (!StayOffLine)
			{
				Disconnect(false);
				return await Connect();
			}
			return false;
		}


		/// <summary>
		/// With stayoffline true, StayOffLine is set and the check timer keeps running. With false,
		/// the timer stops, but StayOffLine keeps its value. The reconnect timer is always stopped,
		/// and subscribers are told before FCConnected is cleared.
		/// </summary>
		public override void Disconnect(bool stayoffline = false)
		{
			if (stayoffline)
			{
				StayOffLine = stayoffline;
			}
			else
			{
				ConnectCheckTimer.Stop();
			}
			ReconnectTimer.Stop();
			UDP.Disconnect();
			DoOnConnectionLost();
			FCConnected = false;
		}
		#endregion

		#region Additional Communication

		/// <summary>
		/// After the header, each record is 57 bytes: 4 target distance, 8 target speed, 4
		/// distance, five 8-byte speeds and times (the deceleration time is always 0), and a zero
		/// byte. The loop stops at the first record with distance 0. Any exception, such as no
		/// current test, returns false; otherwise it returns true once the send call returns.
		/// </summary>
		public async Task<bool> SendSpeedLog(IList<SpeedData> speeddata, DateTime startTime)
		{
			try
			{
				string msg;

				msg = CoreControl.appControl.CurrentTest.GUID;	//0
				msg += MyVar.UserGuid;							//38
				msg += StringLib.ConvertToDelphiTime(startTime);//76
				msg+= StringLib.ConvertToDelphiTime(DateTime.Now);//84
				msg += StringLib.ConvertToDelphiTime(DateTime.Now.Subtract(startTime));//92
				msg += StringLib.ByteArrayToString(BitConverter.GetBytes((int)speeddata.Count), 0, 4);//100
				if (MyVar.DoneManuelAuto.Speed == true)
					msg += '\u0001';//104
				else
					msg += '\0';

				for (int i = 0; i < speeddata.Count; i++)
				{
					if (speeddata[i].Distance == 0)
						break;

					msg += StringLib.ByteArrayToString(BitConverter.GetBytes(Convert.ToInt32(speeddata[i].TargetDistance)), 0, 4);//0 Target Distance
					msg += StringLib.ByteArrayToString(BitConverter.GetBytes(Convert.ToDouble(speeddata[i].TargetSpeed)), 0, 8);//0 Target Speed
					msg += StringLib.ByteArrayToString(BitConverter.GetBytes(Convert.ToInt32(speeddata[i].Distance)), 0, 4);//0 Distance
					msg += StringLib.ByteArrayToString(BitConverter.GetBytes(Convert.ToDouble(speeddata[i].Speed)), 0, 8);//0 Speed
					msg += StringLib.ByteArrayToString(BitConverter.GetBytes(Convert.ToDouble(speeddata[i].AverageSpeed)), 0, 8);//0 Average Speed
					msg += StringLib.ByteArrayToString(BitConverter.GetBytes(Convert.ToDouble(speeddata[i].MinSpeed)), 0, 8);//0 Min Speed
					msg += StringLib.ByteArrayToString(BitConverter.GetBytes(Convert.ToDouble(speeddata[i].MaxSpeed)), 0, 8);//0 Max Speed
					msg += StringLib.ByteArrayToString(BitConverter.GetBytes(Convert.ToDouble(0)), 0, 8);//0 Deceleration time
					msg += '\0';
				}

				// Each char is narrowed to a byte by cast, keeping its low eight bits.
				int key = 0;
				byte[] data = new byte[msg.Length];

				foreach (char c in msg)
				{
					byte b = (byte)c;
					data[key] = b;
					key++;
				}
				UDP.Send(HostAddress, CommSend.SpeedLog, data, true);

				return true;
			}
			catch
			{
				return false;
			}
		}

		#endregion

		#region OnHeadlightDataSaved event
		public event OnHeadlightDataSavedEventHandler OnHeadlightDataSaved;
		#endregion

		#region OnQueueDataReceived event

		public event OnQueueDataReceivedEvent OnQueueDataReceived;

		protected virtual void DoOnQueueDataReceived()
		{
			if (OnQueueDataReceived != null)
				OnQueueDataReceived();
		}

		#endregion

		#region OnDatabaseDownloadStateChanged event

		public event OnDatabaseDownloadStateChangedEvent OnDatabaseDownloadStateChanged;

		#endregion

		#region OnUserListReceived event

		public event OnSignalEventHandlerNonAsync OnUserListReceived;

		protected virtual void DoOnUserListReceived()
		{
			OnUserListReceived?.Invoke();
		}
		#endregion

		#region Notify the Host when a user vehicle is selected
		/// <summary>
		/// Body: the vehicle GUID followed by the user GUID, with each char narrowed to a byte.
		/// </summary>
		public void SendVehicleSelected(string guid)
		{
			string msg = guid + MyVar.UserGuid;
			byte[] data = new byte[msg.Length];

			int key = 0;
			foreach (char c in msg)
			{
				byte b = (byte)c;
				data[key] = b;
				key++;
			}
			UDP.Send(HostAddress, CommSend.VehicleSelected, data, true);
		}
		#endregion


		#region Communication result warning
		public event OnTextDataReceivedEvent OnResultWarningReceived;

		protected virtual void DoOnResultWarningReceived(string warning, string result, int severity, bool allowFinalize)
		{
			OnResultWarningReceived?.Invoke(warning, result, severity, allowFinalize);
		}
		#endregion


		/// <summary>
		/// A disconnected TCP client is reset to the lane address and port before the image is
		/// handed to it.
		/// </summary>
		public void SendImage(ImageData image)
		{
			if(!TCP.Connected)
            {
				TCP.Reset(CoreControl.appControl.Settings.LaneIP, serverPort);
			}
			TCP.Send(image);
        }

        #region Tyre Scanner communications
        /// <summary>
        /// The command is an int at byte 6. For settings, the scanner type, units, class count,
        /// scan direction and display time are ints at 10, 14, 18, 22 and 26. The polling and scan
        /// commands are forwarded only when the configured scanner type matches them; all other
        /// commands are dropped.
        /// </summary>
        public void ReceiveTyreData(byte[] data)
        {
            TyreTreadCommands commandReceived = (TyreTreadCommands)BitConverter.ToInt32(data.Skip(6).Take(4).ToArray(), 0);
            switch (commandReceived)
            {
                case TyreTreadCommands.SettingsRequestHandheld:
                    {
                        TyreScannerType ScannerType = (TyreScannerType)BitConverter.ToInt32(data.Skip(10).Take(4).ToArray(), 0);
                        TyreScannerUnits ScannerUnits = (TyreScannerUnits)BitConverter.ToInt32(data.Skip(14).Take(4).ToArray(), 0);
                        int treadWearClasses = BitConverter.ToInt32(data.Skip(18).Take(4).ToArray(), 0);
                        AutomaticScanDirection automaticScanDirectionHandheld = (AutomaticScanDirection)BitConverter.ToInt32(data.Skip(22).Take(4).ToArray(), 0);
                        int showScanDataTime = BitConverter.ToInt32(data.Skip(26).Take(4).ToArray(), 0);

                        var TyreTreadWearClasses = new Dictionary<int, TyreTreadWearClass>();
                        {
                            // Each tread-wear class is 40 bytes: an int key, an int winter flag,
                            // and four doubles. Class i starts at 30 + 40 × i, so class 2 starts
                            // at 110. A repeated key makes Dictionary.Add throw, and OnReceive's
                            // catch drops the frame.
                            int correction = 0;
                            int structSize = 40;
                            for (int i = 0; i < treadWearClasses; i++)
                            {
                                var treadWear = new TyreTreadWearClass();
                                int key;
                                if (i == 0)
                                {
                                    key = BitConverter.ToInt32(data.Skip(30).Take(4).ToArray(), 0);
                                    treadWear.WinterTirePossible = BitConverter.ToInt32(data.Skip(34).Take(4).ToArray(), 0) > 0 ? true : false;
                                    treadWear.SummerLegalLimit = BitConverter.ToDouble(data.Skip(38).Take(8).ToArray(), 0);
                                    treadWear.SummerWarningLimit = BitConverter.ToDouble(data.Skip(46).Take(8).ToArray(), 0);
                                    treadWear.WinterLegalLimit = BitConverter.ToDouble(data.Skip(54).Take(8).ToArray(), 0);
                                    treadWear.WinterWarningLimit = BitConverter.ToDouble(data.Skip(62).Take(8).ToArray(), 0);
                                    correction = 30 + 40;
                                }
                                else
                                {
                                    key = BitConverter.ToInt32(data.Skip(0 + correction).Take(4).ToArray(), 0);
                                    treadWear.WinterTirePossible = BitConverter.ToInt32(data.Skip(4 + correction).Take(4).ToArray(), 0) > 0 ? true : false;
                                    treadWear.SummerLegalLimit = BitConverter.ToDouble(data.Skip(8 + correction).Take(8).ToArray(), 0);
                                    treadWear.SummerWarningLimit = BitConverter.ToDouble(data.Skip(16 + correction).Take(8).ToArray(), 0);
                                    treadWear.WinterLegalLimit = BitConverter.ToDouble(data.Skip(24 + correction).Take(8).ToArray(), 0);
                                    treadWear.WinterWarningLimit = BitConverter.ToDouble(data.Skip(32 + correction).Take(8).ToArray(), 0);
                                    correction += structSize;
                                }
                                TyreTreadWearClasses.Add(key, treadWear);
                            }
                        }
                        var tyreScanSettings = new TyreScanSettings
                        {
                            ScannerType = ScannerType,
                            ScannerUnits = ScannerUnits,
                            TyreTreadWearTypes = TyreTreadWearClasses,
                            AutomaticScanDirectionHandheld = automaticScanDirectionHandheld,
                            ShowScanDataTime = showScanDataTime
                        };

                        TyreTreadEvent.TyreScanSettings?.Invoke(tyreScanSettings);

                        break;
                    }
                case TyreTreadCommands.AcquireRequestPollHandheld:
                case TyreTreadCommands.ConnectRequestPollHandheld:
                case TyreTreadCommands.ScanRequestPollHandheld:
                    if (CoreControl.appControl.Settings.ScannerType == TyreScannerType.Handheld)
                    {
                        TyreTreadEvent.DataFromHandheldSigmaVision?.Invoke(data);
                    }
                    break;
                case TyreTreadCommands.ReplyPollForTyreMaskInGround:
                    if (CoreControl.appControl.Settings.ScannerType == TyreScannerType.InGround)
                    {
                        TyreTreadEvent.NotifyPollForTyreMaskInGround?.Invoke(data);
                    }
                    break;
                case TyreTreadCommands.TyreScanDataInGround:
                    if (CoreControl.appControl.Settings.ScannerType == TyreScannerType.InGround)
                        TyreTreadEvent.DataFromIngroundScanner?.Invoke(data);
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region Tyre Tachograph communications
        /// <summary>
        /// The double counts days from the epoch in the code, as Delphi's TDateTime does; 1.5 adds
        /// a day and a half.
        /// </summary>
        private DateTime ByteArrayToDateTime(byte[] data, int startindex)
        {
            var offsetDays = BitConverter.ToDouble(data, startindex);
            var result = new DateTime(1899, 12, 30).AddDays(offsetDays);
            return result;
        }

        /// <summary>
        /// The test GUID is read at 6. The position then moves past 114 + 24 bytes to 144, and the
        /// completed flag is read at 145 and the next approval date at 146. The values are applied
        /// only when the GUID matches the current test.
        /// </summary>
        public void ReceiveTachograph(byte[] data)
        {
            int pos = 6;
            string strGuidTest = StringLib.ByteArrayToString(data, pos, 38);
            pos += 114;

            pos += 24;//Location 1
            pos++;
            bool TachographInspectionCompleted = data[pos] > 0;
            pos++;
            DateTime TachographNextApprovalDate = StringLib.ConvertToCSharpTime(data, pos);

            var appControl = CoreControl.appControl;
            {
                var currentTest = appControl.CurrentTest;
                if (currentTest.GUID == strGuidTest)
                {
                    currentTest.TachographNextApprovalDate = TachographNextApprovalDate;
                    currentTest.TachographInspectionCompleted = TachographInspectionCompleted;
                }
            }
        }
        #endregion

        #region SubProducts Communication
        /// <summary>
        /// Each GUID char is narrowed to a byte. The request goes to DefaultAddress instead of
        /// HostAddress.
        /// </summary>
        public void RequestSubProductStatus(string guidTest, string guidOperator)
        {
            var data = new byte[guidTest.Length + guidOperator.Length];
            int pos = 0;
            foreach (byte b in guidTest)
            {
                data[pos++] = b;
            }
            foreach (byte b in guidOperator)
            {
                data[pos++] = b;
            }

            UDP.SendRequest(DefaultAddress, CommRequest.Request_SubProductStatus, data, false);
        }

        /// <summary>
        /// Body: test GUID, operator GUID, a four-byte count of selected items, then each selected
        /// item's sub-product GUID and lane GUID in list order. The list is walked twice so the
        /// count can go before the items.
        /// </summary>
        public void SendSelectedSubProduct(string guidTest, string guidOperator, IList<SubProductItem> lstSubProducts)
        {
            string PrepareForSending()
            {
                var builder = new StringBuilder();
                builder.Append(guidTest);
                builder.Append(guidOperator);
                int count = 0;
                foreach (SubProductItem item in lstSubProducts)
                {
                    if (item.Selected)
                    {
                        count++;
                    }
                }
                builder.Append(StringLib.ByteArrayToString(BitConverter.GetBytes(count), 0, 4));

                foreach (var item in lstSubProducts)
                {
                    if (item.Selected)
                    {
                        builder.Append(item.SubProductGuid);
                        builder.Append(item.LaneItem.GUID);
                    }
                }
                return builder.ToString();
            }

            string msg = PrepareForSending();
            UDP.Send(DefaultAddress, CommSend.SelectedSubProduct, msg, false);
        }

        private void DoOnSubProductsReceived(IList<SubProductItem> list)
        {
            OnSubProductsReceivedEvent?.Invoke(list);
        }

        /// <summary>
        /// async void, so OnReceive logs the reply to ConvLog once the first name lookup awaits.
        /// The count is read at byte 6. Each record is 43 bytes: a 38-char GUID, a status byte and
        /// a four-byte int that is skipped. Items with no name are dropped, and a numeric status
        /// parses even without a matching member. Any exception ends parsing without raising the
        /// event.
        /// </summary>
        public async void ReceiveStatus(byte[] data)
        {
            var SubProductList = new List<SubProductItem>();
            int pos = 6;
            int count = 0;
            try
            {
                count = BitConverter.ToInt32(data, pos);
                pos += 4;
                string strGuid = String.Empty;
                string name = string.Empty;
                int status = 0;

                for (int i = 0; i < count; i++)
                {
                    strGuid = StringLib.ByteArrayToString(data, pos, 38);
                    name = string.Empty;
                    pos += 38;

                    status = data[pos++];
                    BitConverter.ToInt32(data, pos);
                    pos += 4;

                    name = await dataService.GetSubProductName(strGuid);
                    if (!string.IsNullOrEmpty(name))
                    {
                        var item = new SubProductItem();
                        item.SubProductGuid = strGuid;
                        item.Name = name;
                        Enum.TryParse(status.ToString(), out SubProductStatus st);
                        item.Status = st;
                        SubProductList.Add(item);
                    }
                }

                OnSubProductsReceivedEvent?.Invoke(SubProductList);
            }
            catch
            {
            }
        }

        /// <summary>
        /// A first data byte of 1 means accepted. The status is requested again, using the
        /// appControl field, before subscribers are told.
        /// </summary>
        public void ReceiveSelectedSubProduct(byte[] data)
        {
            bool accepted = data[6] == 1;
            //Load the current status
            if (accepted)
            {
                RequestSubProductStatus(appControl.CurrentTest.GUID, MyVar.UserGuid);
            }
            OnSubProductsAcceptedEvent?.Invoke(accepted);
        }


        #endregion

	}
}
