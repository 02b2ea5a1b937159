/*
 * Polls an MDO2 device over a connection and turns its framed replies into smoke-test values. Each
 * tick of the connection's DataRequestTimer calls RequestData, which sends the address byte and
 * then 0x05. OnReceive feeds incoming bytes through a three-state parser (IDLE, WDATA, WESC) kept
 * in the inherited State, DoneCount, CheckSum and Public_RXBuffer, and answers each complete frame
 * with 0x06 or 0x15 depending on its XOR checksum. A frame whose checksum matches goes to
 * OnMDO2Receive, which reads fixed-offset 4-character text fields and writes them to the
 * ISmokeViewModel. Stop detaches RequestData from the timer event that the constructor subscribed
 * to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Threading.Tasks;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Helpers;
using TelroZa.Core.ViewModels.Interfaces;

namespace TelroZa.Core.Communication
{
	public class MDO2Bluetooth : CommunicationBase
	{
		protected AsyncLock CriticalLock { get; } = new AsyncLock();

		/// <summary>
		/// Shared by all instances; each constructor increments it and stores the result in
		/// instance, so the first object gets 1.
		/// </summary>
		private static int instanceCount = 0;
		/// <summary>
		/// Cleared while OnReceive is parsing; a call that arrives while it is false skips its
		/// bytes entirely but still reports the message as understood.
		/// </summary>
		private bool ready = true;
		private int stackcount = 0;
		private int instance;

		private const byte MDO2_ADR = 0xc5; 

		public MDO2Bluetooth(IConnectionBase connection, IViewModelBase model)
			: base(connection, model)
		{
			// in some cases, the connection is established BEFORE this object is created,
			// hence we have to check if the connection has been established.
			connection.OnTimerTick += RequestData;// this will get the data we need from the MDO2

			// start the timer only, if the connection has established before...
			if (connection.Connected)
			{
				// Subscribing before this check covers a connection opened before construction;
				// otherwise Start begins the timer once Connect succeeds.
				connection.DataRequestTimer.Start();
			}

			instance = ++instanceCount;
		}

		/// <summary>
		/// Connects only when not yet connected, then starts polling; the result is the connection
		/// state after the attempt, so false means Connect did not succeed.
		/// </summary>
		public override async Task<bool> Start(int option)
		{
			if (!(Connection.Connected))
				await Connection.Connect();

			if (Connection.Connected)
				Connection.DataRequestTimer.Start();

			return Connection.Connected;
		}

		public override async Task Stop()
		{
			Connection.DataRequestTimer.Stop();
			// Unhooking RequestData undoes the constructor's subscription; without it a later
			// timer tick would still call this object.
			Connection.OnTimerTick -= RequestData;
			await base.Stop();
		}


		protected async override Task RequestData()
		{
			// Send failures are swallowed, so a failed poll is simply repeated on the next timer
			// tick.
			try
			{
				if (Connection != null)
				{
					// Each poll is two single-byte sends: the device address first, then 0x05.
					await Connection.Send(new byte[] { MDO2_ADR }, 0);
					await Connection.Send(new byte[] { 0x05 }, 0);
				}
			}
			catch
			{
			}
		}



		private void OnACK_Write()
		{
			try
			{
				var connection = Connection;
				if (connection != null)
				{
					// The returned task is not awaited, so the catch only sees exceptions thrown
					// before Send returns.
					connection.Send(new byte[] { 0x06 }, 0);
				}
			}
			catch { }
		}

		private void OnNACK_Write()
		{
			try
			{
				var connection = Connection;
				if (connection != null)
				{
					connection.Send(new byte[] { 0x15 }, 0);
				}
			}
			catch { }
		}

		protected async override void OnReceive(object sender, CommEventArg e, byte[] data)
		{
			int WorkCount = 0;
			// Bytes pass through StringLib.FilterArray with 0x00 before parsing; Len counts what
			// it returns.
			byte[] RXbuf = StringLib.FilterArray(data, 0x00);
			int Len = RXbuf.Length;
			e.MessageUnderstood = false;
			if (ready == true)
			{
				stackcount++;
				// The lock serializes parsing, because the state-machine fields persist across
				// calls and one frame can span several received chunks.
				using (var releaser = await CriticalLock.LockAsync())
				{
					try
					{
						ready = false;
						while (WorkCount < Len)
						{
							switch (State)
							{
								// Bytes before a 0x02 start byte are ignored; the start byte opens
								// a new buffer and seeds the XOR checksum with itself.
								case "IDLE":
									if (RXbuf[WorkCount] == 0x02)
									{
										State = "WDATA";
										DoneCount = 1;
										CheckSum = 0;
										CheckSum = Convert.ToByte(CheckSum ^ RXbuf[WorkCount]);
										Public_RXBuffer = new byte[MAXLength];
										Public_RXBuffer[0] = 0x02;
									}
									break;
								case "WDATA":
									// A frame gets at most 1204 positions; reaching that without
									// the end marker drops the frame, and the current byte, back
									// to IDLE with neither ACK nor NACK.
									if (DoneCount < 1204)
									{

										Public_RXBuffer[DoneCount] = RXbuf[WorkCount];
										// The checksum is the XOR of every byte from 0x02 through
										// the 0x17 marker inclusive, e.g. 0x02, 0x31, 0x17 gives
										// 0x02^0x31=0x33, then 0x33^0x17=0x24.
										CheckSum = Convert.ToByte(CheckSum ^ RXbuf[WorkCount]);
										if (Public_RXBuffer[DoneCount] == 0x17)
										{
											// Only a 0x17 at position 1201 ends the body; a 0x17
											// anywhere else is logged and kept as ordinary data.
											if (DoneCount == 1201)
											{
												string mytext = "";
												for (int i = 1195; i <= 1204; i++)
												{
													mytext = mytext + Public_RXBuffer[i].ToString() + ",";
												}
												State = "WESC";
											}
											else
												Model.AddLogEntry("DoneCount != 1201");
										}
										DoneCount++;
									}
									else
									{
										DoneCount = 0;
										State = "IDLE";
									}
									break;
								// The byte after the end marker is the checksum; it is stored but
								// not folded into CheckSum, and either way the parser returns to
								// IDLE.
								case "WESC":
									Public_RXBuffer[DoneCount] = RXbuf[WorkCount];
									DoneCount++;
									if (RXbuf[WorkCount] == CheckSum)
									{
										OnACK_Write();
										// The ACK goes out before parsing, so a frame whose fields
										// fail to convert is still acknowledged; the conversion
										// exception lands in the catch below.
										OnMDO2Receive(Public_RXBuffer);
									}
									else
										OnNACK_Write();
									DoneCount = 0;
									State = "IDLE";
									break;

							}
							WorkCount++;
						}
						;
					}
					catch (Exception ex)
					{
						// Any exception, including one from OnMDO2Receive, is logged and resets
						// the parser so the next 0x02 starts a fresh frame; the rest of this chunk
						// is not parsed.
						Model.AddLogEntry(ex.Message);
						State = "IDLE";
					}
					finally
					{
						stackcount--;
						ready = true;
					}
				}
			}
			e.MessageUnderstood = true;
		}

		/// <summary>
		/// Reads fixed-offset 4-byte text fields from a checksum-verified frame and writes them to
		/// the smoke model; the cast throws InvalidCastException if Model is not an
		/// ISmokeViewModel.
		/// </summary>
		public void OnMDO2Receive(byte[] data)
		{
			int Workindex;
			bool isGBM = false;
			double average;
			double maximum;
			// A field equal to either marker pattern means there is no reading, and it is skipped.
			byte[] NoAnalyzer = new byte[4] { 0x20, 0x20, 0x2D, 0x2D };
			byte[] NoPhotocell = new byte[4] { 0x20, 0x20, 0x20, 0x20 };

			var opacityValues = new List<double>();
			var kValues = new List<double>();
			var OilTemps = new List<double>();
			var RpmValues = new List<double>();

			ISmokeViewModel smokeModel = (ISmokeViewModel)Model;
			string blank;

			blank = StringLib.ByteArrayToString(data, 53, 4).Replace(" ", "0");
			// Fields parsed this way carry an implied decimal point after two digits: with '.' as
			// the separator, " 150" becomes "0150", then "01.50", giving 1.5.
			blank = blank.Insert(2, NumberFormatInfo.CurrentInfo.NumberDecimalSeparator).Replace(" ", "");
			smokeModel.TypeSpec = Convert.ToDouble(blank);

			blank = StringLib.ByteArrayToString(data, 73, 4);
			// The single oil temperature and RPM read here stay in their lists, so on the GB path
			// they also compete in the maxima computed below.
			if (blank != StringLib.ByteArrayToString(NoPhotocell, 0, 4) && blank != StringLib.ByteArrayToString(NoAnalyzer, 0, 4))
			{
				try
				{
					blank = blank.Replace(" ", "").Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
					OilTemps.Add(Convert.ToDouble(blank));
					smokeModel.CurrentTest.OilTemperature = OilTemps[0];
				}
				catch { }
			}

			blank = StringLib.ByteArrayToString(data, 81, 4);
			if (blank != StringLib.ByteArrayToString(NoPhotocell, 0, 4) && blank != StringLib.ByteArrayToString(NoAnalyzer, 0, 4))
			{
				try
				{
					RpmValues.Add(Convert.ToDouble(StringLib.ByteArrayToString(data, 81, 4).Replace(" ", "").Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)));
					smokeModel.CurrentTest.RpmMax = (int)RpmValues[0];
				}
				catch { }
			}

			// Bytes 21-22 reading "GB" in any case select the record-list layout; otherwise one
			// K/opacity pair is taken from fixed slots.
			if (StringLib.ByteArrayToString(data, 21, 2).ToUpper() == "GB")
			{
				blank = StringLib.ByteArrayToString(data, 625, 4);
				// A K value present at 625 marks the frame as GBM, and the 625/629 pair then
				// stands as final instead of the averages below.
				if (blank != StringLib.ByteArrayToString(NoAnalyzer, 0, 4))
				{
					isGBM = true;
					blank = blank.Replace(" ", "0");
					blank = blank.Insert(2, NumberFormatInfo.CurrentInfo.NumberDecimalSeparator).Replace(" ", "");
					smokeModel.CurrentTest.KValue = Convert.ToDouble(blank);

					blank = StringLib.ByteArrayToString(data, 629, 4);
					blank = blank.Replace(" ", "").Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
					smokeModel.CurrentTest.Opacity = Convert.ToDouble(blank);
				}
				// Records are 24 bytes apart, with oil temperature at -16, RPM at -8, K at -4 and
				// opacity at the index, so the first record sits at 97/105/109/113 and the next at
				// 121/129/133/137; the walk stops at an opacity field equal to NoAnalyzer or at
				// the end of the data.
				Workindex = 113;
				blank = StringLib.ByteArrayToString(data, Workindex, 4);
				while (Workindex + 4 <= data.Length && StringLib.ByteArrayToString(data, Workindex, 4) != StringLib.ByteArrayToString(NoAnalyzer, 0, 4))
				{
					if (StringLib.ByteArrayToString(data, Workindex - 16, 4) != StringLib.ByteArrayToString(NoAnalyzer, 0, 4) && StringLib.ByteArrayToString(data, Workindex - 16, 4) != StringLib.ByteArrayToString(NoPhotocell, 0, 4))
					{ OilTemps.Add(Convert.ToDouble(StringLib.ByteArrayToString(data, Workindex - 16, 4).Replace(" ", "").Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator))); }
					if (StringLib.ByteArrayToString(data, Workindex - 8, 4) != StringLib.ByteArrayToString(NoAnalyzer, 0, 4) && StringLib.ByteArrayToString(data, Workindex - 8, 4) != StringLib.ByteArrayToString(NoPhotocell, 0, 4))
					{ RpmValues.Add(Convert.ToDouble(StringLib.ByteArrayToString(data, Workindex - 8, 4).Replace(" ", "").Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator))); }

					if (StringLib.ByteArrayToString(data, Workindex - 4, 4) != StringLib.ByteArrayToString(NoAnalyzer, 0, 4) && StringLib.ByteArrayToString(data, Workindex - 4, 4) != StringLib.ByteArrayToString(NoPhotocell, 0, 4))
					{ kValues.Add(Convert.ToDouble(StringLib.ByteArrayToString(data, Workindex - 4, 4).Replace(" ", "").Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator))); }

					if (StringLib.ByteArrayToString(data, Workindex, 4) != StringLib.ByteArrayToString(NoAnalyzer, 0, 4) && StringLib.ByteArrayToString(data, Workindex, 4) != StringLib.ByteArrayToString(NoPhotocell, 0, 4))
					{ opacityValues.Add(Convert.ToDouble(StringLib.ByteArrayToString(data, Workindex, 4).Replace(" ", "").Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator))); }

					Workindex = Workindex + 24;
				}
				if (OilTemps.Count > 0)
				{
					// Maxima start at 0, so readings that are all negative yield 0.
					maximum = 0;
					while (OilTemps.Count > 0)
					{
						if (maximum < OilTemps[0])
							maximum = OilTemps[0];
						OilTemps.RemoveAt(0);
					}
					smokeModel.CurrentTest.OilTemperature = maximum;
				}
				if (RpmValues.Count > 0)
				{
					maximum = 0;
					while (RpmValues.Count > 0)
					{
						if (maximum < RpmValues[0])
							maximum = RpmValues[0];
						RpmValues.RemoveAt(0);
					}
					smokeModel.CurrentTest.RpmMax = (int)maximum;
				}
				if (isGBM == false)
				{
					if (opacityValues.Count > 0)
					{
						average = 0;
						// Only the last three opacity readings count: 10, 20, 30, 40 drops 10 and
						// averages to 30.
						while (opacityValues.Count > 3)
						{
							opacityValues.RemoveAt(0);
						}
						Workindex = opacityValues.Count;
						while (opacityValues.Count > 0)
						{
							average = average + opacityValues[0];
							opacityValues.RemoveAt(0);
						}
						average = average / Workindex;
						smokeModel.CurrentTest.Opacity = average;
					}
					if (kValues.Count > 0)
					{
						average = 0;
						while (kValues.Count > 3)
						{
							kValues.RemoveAt(0);
						}
						Workindex = kValues.Count;
						while (kValues.Count > 0)
						{
							average = average + kValues[0];
							kValues.RemoveAt(0);
						}
						average = average / Workindex;
						// Record K values have no implied decimal point, so the average is scaled
						// down: readings 150, 160, 170 average 160 and store 1.6.
						average = average / 100;
						smokeModel.CurrentTest.KValue = average;
					}
				}
			}
			else
			{ //handling for non GBM
				// Without a K value at 625, the last filled record of the first three is used:
				// 157/161 if present, else 133/137, else 109/113, matching the GB record layout.
				if (StringLib.ByteArrayToString(data, 625, 4) == StringLib.ByteArrayToString(NoAnalyzer, 0, 4))
				{
					if (StringLib.ByteArrayToString(data, 157, 4) == StringLib.ByteArrayToString(NoPhotocell, 0, 4))
					{
						if (StringLib.ByteArrayToString(data, 133, 4) == StringLib.ByteArrayToString(NoPhotocell, 0, 4))
						{
							blank = StringLib.ByteArrayToString(data, 109, 4).Replace(" ", "0");
							blank = blank.Insert(2, NumberFormatInfo.CurrentInfo.NumberDecimalSeparator).Replace(" ", "");
							smokeModel.CurrentTest.KValue = Convert.ToDouble(blank);

							blank = StringLib.ByteArrayToString(data, 113, 4).Replace(" ", "").Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
							smokeModel.CurrentTest.Opacity = Convert.ToDouble(blank);
						}
						else
						{
							blank = StringLib.ByteArrayToString(data, 133, 4).Replace(" ", "0");
							blank = blank.Insert(2, NumberFormatInfo.CurrentInfo.NumberDecimalSeparator).Replace(" ", "");
							smokeModel.CurrentTest.KValue = Convert.ToDouble(blank);

							blank = StringLib.ByteArrayToString(data, 137, 4).Replace(" ", "").Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
							smokeModel.CurrentTest.Opacity = Convert.ToDouble(blank);
						}
					}
					else
					{
						blank = StringLib.ByteArrayToString(data, 157, 4).Replace(" ", "0");
						blank = blank.Insert(2, NumberFormatInfo.CurrentInfo.NumberDecimalSeparator).Replace(" ", "");
						smokeModel.CurrentTest.KValue = Convert.ToDouble(blank);

						blank = StringLib.ByteArrayToString(data, 161, 4).Replace(" ", "").Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
						smokeModel.CurrentTest.Opacity = Convert.ToDouble(blank);
					}
				}
				else
				{
					blank = StringLib.ByteArrayToString(data, 625, 4).Replace(" ", "0");
					blank = blank.Insert(2, NumberFormatInfo.CurrentInfo.NumberDecimalSeparator).Replace(" ", "");
					smokeModel.CurrentTest.KValue = Convert.ToDouble(blank);

					blank = StringLib.ByteArrayToString(data, 629, 4).Replace(" ", "").Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
					smokeModel.CurrentTest.Opacity = Convert.ToDouble(blank);
				}
			}
			// These flags are set after every frame that parses without an exception, whichever
			// branch supplied the values.
			smokeModel.CurrentTest.FinalKValueReceived = true;
			smokeModel.AccelerationReceived = true;
			smokeModel.RegisterZeroK = true;
		}
	}
}
