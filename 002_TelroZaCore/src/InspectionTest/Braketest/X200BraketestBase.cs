/*
 * Turns the binary packets from an X200-family brake tester into display values and key-data
 * records. Realtime packets are decoded field by field into the shared realtime object that
 * GetRTX200 returns, and each raw reading is scaled by a converter that follows the user's chosen
 * units. Key-data packets fill the static KEYX200 record, signal the realtime object, and are
 * gathered across First through Last packets for upload. The realtime object's Ctrl and Status
 * fields, written during decoding, are read back by the weight and ovality converters, so the
 * order of assignments matters.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.Communication;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Helpers;

namespace TelroZa.Core.InspectionTest.Braketest
{
    public abstract class X200BraketestBase : BrakeTest
    {
        /// <summary>
        /// Brake-force counts are scaled by 2.0 for the default unit; each of the other unit
        /// factors starts from that same raw count, not from the scaled value.
        /// </summary>
        private const double X200BfTodaN = 2.0;
        private const double X200BfTokgf = 2.038735983690112;
        private const double X200BfToKN = 0.0200000000000000;
        private const double X200BfTolbf = 4.49618;
        private const double X200TPfTodaN = 0.06105006105006105;
        private const double X200TPfTolbf = 0.13724603174603173;
        private const double X200TPfTokgf = 0.06223247813461881;
        /// <summary>
        /// Raw pressure counts become bar with one of two factors; the hydraulic factor is 20 times
        /// the air factor, so raw 1000 reads 6.105 bar as air or 122.1 bar as hydraulic.
        /// </summary>
        private const double X200TAirPressTobar = 0.006105006105006105;
        private const double X200THyPressTobar = 0.1221001221001221;
        private const double X200TbarToMPA = 0.100000000000000;
        private const double X200TbarTopsi = 14.5040000000000;

        private const double X200TLkwWghtTokg = 20.00000000000000;
        private const double X200TPkwWghtTokg = 2.000000000000000;
        private const double X200TKgToTon = 0.00100000000000000;
        private const double X200TKgTodaN = 0.9810000000000000;
        private const double X200TKgTolb = 2.20462250000000;
        private const double X200TWghtTo10kg = 10.00000000000000;

        /// <summary>
        /// Sentinel for a missing reading: converters pass it through unchanged instead of scaling
        /// it, so -8000 reaches the display for an absent value.
        /// </summary>
        private const double X200NaN = -8000;

        // Number of bytes read from a key data packet, starting at the given index
        private const int X200KeyDataLength = 132;

        public X200RealtimeDisplay RTX200Display;
        private int rtCount = 0;
        /// <summary>
        /// Set while one packet is being decoded so that a packet arriving meanwhile is counted in
        /// skipCount instead of overwriting the same realtime object halfway through.
        /// </summary>
        private bool rtBusy = false;
        private int skipCount = 0;
        private byte prevCmd = 0;
        /// <summary>
        /// Tick of the last decoded packet; a packet carrying the same tick is treated as a repeat
        /// and skipped.
        /// </summary>
        private ushort prevTick = 0;
        public abstract X200RealtimeBase GetRTX200();
        public byte[] UdpIrCommand = new byte[3];
        private DateTime dtFirst = DateTime.Now;
        private List<string> X200_data = new List<string>();

        public X200BraketestBase(CommunicationBrakeTester communication, ICommunicationHost communicationHost, ICoreDispatcher coreDispatcher, ITAppControl appControl)
            : base(communication, communicationHost, coreDispatcher)
        {
            // The brake system chooses the configuration: X210 uses the X010 configuration and
            // every other system uses X200Config; units are applied and Loaded is cleared so the
            // configuration is loaded again.
            this.BrakeSystemID = communication.BrakeSystem;
            if (this.BrakeSystemID == BrakeSystemIdentifier.X210)
            {
                this.TesterConfig = BrakeTest.X010Config;
            }
            else
            {
                this.TesterConfig = BrakeTest.X200Config;
            }
            this.TesterConfig.UpdateUnits(this.Units);
            this.TesterConfig.Loaded = false;

            //
            // Create the realtime display logic
            //
            X200RealtimeBase rt = this.GetRTX200();
            // The guide handler and the display are built on the same realtime instance, so
            // commands and decoded values share one object.
            this.GuideCommandHandler = new X200GuideCommandHandler(rt);
            this.GuideCommandHandler.ApplyQuickCommands();
            this.RTX200Display = new X200RealtimeDisplay(rt, this.Units, coreDispatcher);
        }

		/// <summary>
		/// Decodes one realtime packet into the realtime object. Packets under 83 bytes, repeated
		/// ticks, and packets arriving while another is being decoded are dropped. Fields are
		/// little-endian pairs read at fixed offsets, and longer packets carry an extension counter
		/// at byte 83 that unlocks slip, ovality range and 32-bit IR values.
		/// </summary>
		public override void ReceiveRealtimeData(byte[] data, bool IsLittleEndian)
		{
			// Get the realtime logic
			if (this.rtBusy == true)
			{
				// If busy, just count the skipped data and continue
				this.skipCount++;
			}
			else
			{
				// new lengthCheck: protocol option
				if (data.Length < 83)
				{
					return;  // invalid length
				}

				// determine whether or not to skip this data (duplicate checking)
				ushort currentTick = (ushort)(data[34] | (data[35] << 8));

				// The tick at bytes 34-35 is compared with the last decoded one; only a change
				// lets decoding proceed.
				if (this.prevTick == currentTick)
				{
					// skip this data
					this.skipCount++;
				}
				else
				{
					try
					{
						// The finally block clears this flag, so an exception during decoding
						// cannot leave later packets skipped for good.
						this.rtBusy = true;

						// Let's take a look at status2 from status 1--
						// we need to make appropriate data available in RT so the GUIde screens
						// can disable buttons that don't apply to them.
						X200RealtimeBase rt = this.GetRTX200();

						// Check for brake systems where these are aliased
						rt.LocalUseHYPm = ((data[41] & 0x04) > 0) ? true : false;
						// Bytes 54-55 form a 16-bit info word: bit 0x100 selects hydraulic scaling
						// for P2 and PressX, 0x200 selects truck weight scaling, and 0x80 marks
						// numeric mode; these flags must be set before the converters below use
						// them.
						rt.LocalUseHYPx = ((((int)data[55] << 8) | data[54]) & 0x100) > 0 ? true : false;
						rt.LocalIsLKW = ((((int)data[55] << 8) | data[54]) & 0x200) > 0 ? true : false;
						rt.LocalNumeric = ((((int)data[55] << 8) | data[54]) & 0x80) > 0 ? true : false;

						// simple realtime
						rt.Status = data[6];
						// Status2 copies only bits 0x04 and 0x08 of Status; for example, a Status
						// of 0x0D gives a Status2 of 0x0C.
						rt.Status2 = 0;
						if ((rt.Status & 0x04) > 0)
						{
							rt.Status2 = (byte)(rt.Status2 | 0x04);
						}
						if ((rt.Status & 0x08) > 0)
						{
							rt.Status2 = (byte)(rt.Status2 | 0x08);
						}

						rt.IrCmd = data[7];
						if (this.prevCmd != rt.IrCmd)
						{
							this.prevCmd = rt.IrCmd;
						}

						// These unscaled values always use the 2.0 default factor, whatever
						// brake-force unit is selected, while BfL and BfR follow the user's unit.
						rt.BfL_NoScale = (short)(data[10] | (data[11] << 8)) * 2.0;
						rt.BfR_NoScale = (short)(data[12] | (data[13] << 8)) * 2.0;

						rt.BfL = this.GetX200TBf((short)(data[10] | (data[11] << 8)));
						rt.BfR = this.GetX200TBf((short)(data[12] | (data[13] << 8)));
						// GetX200TWght reads Ctrl from the realtime object, and Ctrl is assigned
						// further down, so weights here use the Ctrl bits of the previous packet.
						rt.Weight_left = this.GetX200TWght((short)(data[14] | (data[15] << 8)), rt.LocalIsLKW);
						rt.Weight_right = this.GetX200TWght((short)(data[16] | (data[17] << 8)), rt.LocalIsLKW);
						rt.Pp = this.GetX200TPf((short)(data[18] | (data[19] << 8)));
						rt.Pedal_force = this.GetX200TPf((short)(data[18] | (data[19] << 8)));
						rt.P1 = this.GetX200TPress((short)(data[20] | (data[21] << 8)), rt.LocalUseHYPm);
						rt.P2 = this.GetX200TPress((short)(data[22] | (data[23] << 8)), rt.LocalUseHYPx);
						rt.P3 = this.GetX200TPress((short)(data[24] | (data[25] << 8)), false);

						// The bar values are computed without the unit conversion; P3 is always
						// scaled as air pressure.
						rt.P1_NoScale = (short)(data[20] | (data[21] << 8)) * (rt.LocalUseHYPm ? X200THyPressTobar : X200TAirPressTobar);
						rt.P2_NoScale = (short)(data[22] | (data[23] << 8)) * (rt.LocalUseHYPx ? X200THyPressTobar : X200TAirPressTobar);
						rt.P3_NoScale = (short)(data[24] | (data[25] << 8)) * X200TAirPressTobar;
						// Ovality is computed against the average brake force at bytes 30-33.
						// GetX200TOval also tests Ctrl, which still holds the previous packet's
						// value at this point.
						rt.OvL = this.GetX200TOval((short)(data[26] | (data[27] << 8)), (short)(data[30] | (data[31] << 8)));
						rt.OvR = this.GetX200TOval((short)(data[28] | (data[29] << 8)), (short)(data[32] | (data[33] << 8)));
						rt.BfAvgL = this.GetX200TBf((short)(data[30] | (data[31] << 8)));
						rt.BfAvgR = this.GetX200TBf((short)(data[32] | (data[33] << 8)));
						rt.PressX = this.GetX200TPress((short)(data[36] | (data[37] << 8)), rt.LocalUseHYPx);
						rt.WghtX = this.GetX200TWght((short)(data[38] | (data[39] << 8)), rt.LocalIsLKW);
						rt.Corridor = data[40];
						rt.Ctrl = data[41];

						// Introduce new data that's separate from AvgBF
						rt.Sus_static_left = (ushort)(data[42] | (data[43] << 8));
						rt.Sus_static_right = (ushort)(data[44] | (data[45] << 8));
						rt.SpeedL = (short)(data[50] | (data[51] << 8));
						rt.Sus_left = (ushort)rt.SpeedL;
						rt.SpeedR = (short)(data[52] | (data[53] << 8));
						rt.Sus_right = (ushort)rt.SpeedR;
						// Bytes 24-25 are the same bytes decoded as P3 above.
						rt.Sus_time_tick = (ushort)(data[24] | (data[25] << 8));

						rt.SS = ((ushort)(data[46] | (data[47] << 8)));
						rt.SS_Tick = (ushort)(data[48] | (data[49] << 8));

						short ss = (short)(rt.SS);
						// The sideslip value is updated only when it lies strictly between -16 and
						// 16 or Status bit 0 is set; otherwise the previous Sideslip stays. For
						// example, 20 is ignored unless bit 0 is set.
						if (((ss < 16) && (ss > -16)) || ((rt.Status & 1) > 0))
						{
							rt.Sideslip = ss;
						}
						rt.PcInfo = (short)(data[54] | (data[55] << 8));
						rt.ErrNo = data[56];
						rt.PxNo = data[57];
						rt.DotL_FRate = data[58];
						rt.DotL_FFast = data[59];
						rt.DotL_FSlow = data[60];
						rt.DotL_FDots = data[61];
						rt.DotR_FRate = data[62];
						rt.DotR_FFast = data[63];
						rt.DotR_FSlow = data[64];
						rt.DotR_FDots = data[65];
						rt.Dot1_FRate = data[66];
						rt.Dot1_FFast = data[67];
						rt.Dot1_FSlow = data[68];
						rt.Dot1_FDots = data[69];
						rt.Dot2_FRate = data[70];
						rt.Dot2_FFast = data[71];
						rt.Dot2_FSlow = data[72];
						rt.Dot2_FDots = data[73];
						rt.Dot_Special = data[74];
						rt.DCtrl_3_0 = data[75];
						rt.DCtrl_7_4 = data[76];
						rt.DCtrl_11_8 = data[77];
						rt.DCtrl_15_12 = data[78];
						rt.DCtrl_18_16 = data[79];
						rt.Decel = this.GetX200TDecel(data[80]);
						rt.Diff = data[81];
						rt.AxleNoRaw = data[82];
						rt.Tick = (ushort)(data[34] | (data[35] << 8));

						// prevent duplicate checking
						this.prevTick = rt.Tick;

						short dataLength;

						// The declared payload length sits at bytes 4-5 for UDP and at bytes 2-3
						// for other protocols.
						if (this.Communication.Connection.Protocol == ConnectionProtocol.UDP)
						{
							dataLength = MathLib.TwoByteToShort(data[4], data[5]);
						}
						else
						{
							dataLength = MathLib.TwoByteToShort(data[2], data[3]);
						}

						int ntick10;

						ntick10 = 0;
						// The extension counter at byte 83 is read only when the declared length
						// exceeds 77 and at least 88 bytes arrived; otherwise it stays 0 and none
						// of the extended fields below are touched.
						if (dataLength > 77 && data.Length >= 88)
						{
							ntick10 = data[83];
						}

						// slip (5)
						if (ntick10 == 1)
						{
							// Counter value 1 places slip at bytes 98-101 and needs more than 101
							// bytes. Values above 1 read bytes 84-87, which always exist because
							// the counter is only nonzero when the packet has at least 88 bytes.
							if (data.Length > 101)
							{
								// Each slip pair is divided by 100 and cast to short.
								rt.Slip100L = (short)((MathLib.TwoByteToShort(data[98 + 1], data[98])) / 100);
								rt.Slip100R = (short)((MathLib.TwoByteToShort(data[100 + 1], data[100])) / 100);
							}
						}
						else if (ntick10 > 1)
						{
							rt.Slip100L = (short)((MathLib.TwoByteToShort(data[84 + 1], data[84])) / 100);
							rt.Slip100R = (short)((MathLib.TwoByteToShort(data[86 + 1], data[86])) / 100);
						}

						// from StandardX200Main.cs UpdateRealTimeDisplay() (5)
						if (ntick10 >= 5 && data.Length > 100)
						{
							// Counter 5 or more with over 100 bytes supplies minimum and maximum
							// ovality forces at bytes 93-100, each converted with the brake-force
							// unit and truncated to short.
							rt.MinBFOvalityLeft = (short)this.GetX200TBf((MathLib.TwoByteToShort(data[93 + 1], data[93])));
							rt.MaxBFOvalityLeft = (short)this.GetX200TBf((MathLib.TwoByteToShort(data[95 + 1], data[95])));
							rt.MinBFOvalityRight = (short)this.GetX200TBf((MathLib.TwoByteToShort(data[97 + 1], data[97])));
							rt.MaxBFOvalityRight = (short)this.GetX200TBf((MathLib.TwoByteToShort(data[99 + 1], data[99])));
						}

						// from CMFC: 99 bytes returned by pc.  from CFF: 104 bytes returned by pc (6)
						if (ntick10 < 6 || data.Length <= 11 + 93)
						{
							// The IR number is 16 bits from bytes 8-9 unless the counter is 6 or
							// more and the packet exceeds 104 bytes; in that case it is 32 bits
							// from bytes 101-104.
							rt.IrNum = (ushort)(data[8] | (data[9] << 8));
						}
						else
						{
							rt.IrNum = (uint)MathLib.FourByteToInt(new byte[] { data[8 + 93], data[9 + 93], data[10 + 93], data[11 + 93] });
						}

						// call formulated function.  fa is not used in x200
						rt.DigestData();
					}
					finally
					{
						this.rtBusy = false;
					}
				}
			}
			// Every call counts here, including skipped and short-circuited ones, and the count
			// wraps to 0 on the eleventh call, restamping dtFirst.
			this.rtCount++;
			if (this.rtCount > 10)
			{
				this.rtCount = 0;
				dtFirst = DateTime.Now;
			}
		}

        /// <summary>
        /// Loads all the Key Data into the X200 specific KEYDATA structure. Unlike the X1000, not all of the values are loaded
        /// with the x200 structure. Comparable realtime values are used instead.
        /// </summary>
        public static KeydataX200 KEYX200 = new KeydataX200();

        /// <summary>
        /// Receives the Key Data from instrument and translates into a KEYDATA_X200 structure
        /// </summary>
        public override void ReceiveKeyData(byte[] data, int startindex, DataAccretion status)
        {
            // A null array, a negative start, or fewer than 132 bytes from the start leaves
            // KEYX200 unchanged and nothing is signalled or uploaded.
            if (data == null || startindex < 0 || data.Length - startindex < X200KeyDataLength)
            {
                return;
            }

            int di = startindex;

            // C# evaluates the operands left to right, so the first di++ reads the low byte and
            // the second the high byte.
            KEYX200.TestNo = (short)(data[di++] | data[di++] << 8);
            KEYX200.SRNo = data[di++] | data[di++] << 8 | data[di++] << 16 | data[di++] << 24;
            KEYX200.Vers = (short)(data[di++] | data[di++] << 8);
            KEYX200.Kl = data[di++];
            KEYX200.NoOfStarts = data[di++] | data[di++] << 8 | data[di++] << 16 | data[di++] << 24;
            KEYX200.AxleNo = data[di++];
            KEYX200.Side = data[di++];
            KEYX200.BrakeType = data[di++];
            KEYX200.Status = (short)(data[di++] | data[di++] << 8);
            // The 19 date bytes are copied into the existing Date array, which must hold at least
            // 19 bytes.
            Array.Copy(data, di, KEYX200.Date, 0, 19);
            di += 19;
            KEYX200.BilID = (short)(data[di++] | data[di++] << 8);
            KEYX200.PressX = (short)(data[di++] | data[di++] << 8);
            KEYX200.WghtX = (short)(data[di++] | data[di++] << 8);
            KEYX200.Wl = (short)(data[di++] | data[di++] << 8);
            KEYX200.Wr = (short)(data[di++] | data[di++] << 8);
            KEYX200.RrL = (short)(data[di++] | data[di++] << 8);
            KEYX200.RrR = (short)(data[di++] | data[di++] << 8);
            KEYX200.Crack = (short)(data[di++] | data[di++] << 8);
            KEYX200.P0L = (short)(data[di++] | data[di++] << 8);
            KEYX200.P0R = (short)(data[di++] | data[di++] << 8);
            KEYX200.OvL = (short)(data[di++] | data[di++] << 8);
            KEYX200.OvRefL = (short)(data[di++] | data[di++] << 8);
            KEYX200.OvR = (short)(data[di++] | data[di++] << 8);
            KEYX200.OvRefR = (short)(data[di++] | data[di++] << 8);
            KEYX200.BfDiffRefL = (short)(data[di++] | data[di++] << 8);
            KEYX200.BfDiffRefR = (short)(data[di++] | data[di++] << 8);
            KEYX200.ItDif = (short)(data[di++] | data[di++] << 8);
            KEYX200.BrakeSystem = data[di++];
            KEYX200.xxB = data[di++];
            KEYX200.HuLowL = (short)(data[di++] | data[di++] << 8);
            KEYX200.HuLowR = (short)(data[di++] | data[di++] << 8);
            KEYX200.HuHighL = (short)(data[di++] | data[di++] << 8);
            KEYX200.HuHighR = (short)(data[di++] | data[di++] << 8);
            KEYX200.AvgBfL = (short)(data[di++] | data[di++] << 8);
            KEYX200.AvgBfR = (short)(data[di++] | data[di++] << 8);
            KEYX200.AvgPx = (short)(data[di++] | data[di++] << 8);
            KEYX200.x1 = (short)(data[di++] | data[di++] << 8);
            KEYX200.x2 = (short)(data[di++] | data[di++] << 8);
            KEYX200.AsbFlags = (byte)(data[di++]);
            KEYX200.PxNo = (byte)(data[di++]);
            KEYX200.First = (byte)(data[di++]);
            KEYX200.Full_A = (byte)(data[di++]);
            KEYX200.Bl_A = (short)(data[di++] | data[di++] << 8);
            KEYX200.Br_A = (short)(data[di++] | data[di++] << 8);
            KEYX200.Wl_A = (short)(data[di++] | data[di++] << 8);
            KEYX200.Wr_A = (short)(data[di++] | data[di++] << 8);
            KEYX200.Pp_A = (short)(data[di++] | data[di++] << 8);
            KEYX200.P1_A = (short)(data[di++] | data[di++] << 8);
            KEYX200.P2_A = (short)(data[di++] | data[di++] << 8);
            KEYX200.P3_A = (short)(data[di++] | data[di++] << 8);
            KEYX200.Time_A = (short)(data[di++] | data[di++] << 8);
            KEYX200.Full_B = (byte)(data[di++]);
            KEYX200.Bl_B = (short)(data[di++] | data[di++] << 8);
            KEYX200.Br_B = (short)(data[di++] | data[di++] << 8);
            KEYX200.Wl_B = (short)(data[di++] | data[di++] << 8);
            KEYX200.Wr_B = (short)(data[di++] | data[di++] << 8);
            KEYX200.Pp_B = (short)(data[di++] | data[di++] << 8);
            KEYX200.P1_B = (short)(data[di++] | data[di++] << 8);
            KEYX200.P2_B = (short)(data[di++] | data[di++] << 8);
            KEYX200.P3_B = (short)(data[di++] | data[di++] << 8);
            // This is the last field; the reads have consumed exactly 132 bytes.
            KEYX200.Time_B = (short)(data[di++] | data[di++] << 8);

            // Check for possible Max-diff error -- once we have the data, we can determine if
            // a max diff ref is too high, and alert the user that they may want to
            // complete another reference.
            string maxDiffFailure = "";
            // The warning is raised only when a reference measurement exists on both sides and the
            // larger of the A and B forces on each side stays below 90% of its reference. Example:
            // a left reference of 1000 flags left maxima under 900.
            if (KEYX200.Full_A > 0 && KEYX200.BfDiffRefL > 0 && KEYX200.BfDiffRefR > 0)
            {
                if ((KEYX200.BfDiffRefL * 0.9 > Math.Max(KEYX200.Bl_A, KEYX200.Bl_B))
                    && (KEYX200.BfDiffRefR * 0.9 > Math.Max(KEYX200.Br_A, KEYX200.Br_B)))
                {
                    maxDiffFailure = "Possible Max-diff error";
                }
            }

            // Send the signal to the GUI through the RT object
            this.GetRTX200().SignalKeyDataReceived(KEYX200.Side, maxDiffFailure);

            // Now, pass this data on to the API consumer
            if (status != DataAccretion.None)
                this.UpdateHost(data, status);

        }

        /// <summary>
        /// Gathers raw key-data packets as strings between the First and Last packets and uploads
        /// the collected list on Last.
        /// </summary>
        private void UpdateHost(byte[] data, DataAccretion status)
        {
            if (status == DataAccretion.First)
            {
                this.X200_data.Clear();
            }

            // Packets 1 - n-1: Add the data to the list
            int datalength = (data[2] << 8) | data[1];
            if (datalength + 6 <= data.Length)
            {
                string key = StringLib.ByteArrayToString(data, 0, datalength + 6);
                // A packet whose string matches one already collected is skipped, so a repeated
                // packet is uploaded only once.
                if (!this.X200_data.Contains(key))
                    this.X200_data.Add(key);
            }

            // Last Packet: return the accreted data
            if (status == DataAccretion.Last)
            {
                // We're done with accreting the data
                // we can return it
                UploadData(BrakeSystemIdentifier.X200, this.X200_data);
            }
        }

        /// <summary>
        /// Receives the Guide Ir Commands from the instrument and decodes the commands
        /// </summary>
        public override void ReceiveGuideData(byte[] data)
        {
            this.GuideCommandHandler.UpdateGuide(data);
        }

        protected override BraketestRealtime getRealtimeData()
        {
            return GetRTX200();
        }

        /// <summary>
        /// Passes the guide text packet to the realtime object's ProcessKeyData.
        /// </summary>
        public override void ReceiveGuideTextData(byte[] data)
        {
            // directly set the 32 character string in the RT display.  The only difference here
            //   on the X200 instrument is that there is no warning attached to it.
            this.GetRTX200()
                .ProcessKeyData(data);
        }

        /// <summary>
        /// Scales a raw weight to kilograms and then to the selected unit. When MyVar.BrakeSystem
        /// is 210, Ctrl is not consulted; otherwise Ctrl bit 0 selects 10 kg steps. Example: raw
        /// 100 with truck scaling gives 2000 kg, or 2.0 with unit 1.
        /// </summary>
        private double GetX200TWght(short val, bool lkw)
        {
            double ret = 0.0;
            if (Convert.ToDouble(val) == X200NaN)
            {
                return X200NaN;
            }

            // this calc is x200 control dependent
            if (MyVar.BrakeSystem == 210)
            {
                // X210
                if (lkw)
                {
                    ret = Math.Round((double)(val * X200TLkwWghtTokg));
                }
                else
                {
                    ret = Math.Round((double)(val * X200TPkwWghtTokg));
                }
            }
            else if ((this.GetRTX200().Ctrl & 1) > 0)
            {
                // Unlike the other branches, this product is not rounded.
                ret = (double)((double)val * X200TWghtTo10kg);
            }
            else if (lkw)
            {
                ret = Math.Round((double)(val * X200TLkwWghtTokg));
            }
            else
            {
                ret = Math.Round((double)(val * X200TPkwWghtTokg));
            }

            // Convert
            switch (this.Units.Weight)
            {
                case 1:
                    ret *= X200TKgToTon;
                    break;
                case 2:
                    ret = Math.Round(ret * X200TKgTodaN);
                    break;
                case 3:
                    ret = Math.Round(ret * X200TKgTolb);
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Takes the absolute value, then applies the brake-force unit: raw 150 gives 300 by
        /// default or 3.0 with unit 1. Math.Abs throws OverflowException for -32768, and the
        /// sentinel is never recognized here because -8000 becomes 8000.
        /// </summary>
        private double GetX200TBf(short val)
        {
            double ret = X200NaN;
            val = Math.Abs(val);
            if (val >= 0)
            {
                switch (this.Units.BrakeForce)
                {
                    case 1:
                        ret = (double)val * X200BfToKN;
                        break;
                    case 2:
                        ret = (double)val * X200BfTolbf;
                        break;
                    case 3:
                        ret = (double)val * X200BfTokgf;
                        break;
                    default:
                        ret = (double)((int)val * 2);
                        break;
                }
            }

            return ret;
        }

        /// <summary>
        /// A raw -8000 returns the sentinel. Otherwise the value is scaled to bar and converted:
        /// raw 1000 as air gives 6.105 bar, 0.6105 with unit 1, or 89 psi after rounding with unit
        /// 2.
        /// </summary>
        private double GetX200TPress(short val, bool hy)
        {
            double ret = Convert.ToDouble(val);
            if (ret == X200NaN)
            {
                return X200NaN;
            }
            // this calc is x200 control dependent
            if (hy)
            {
                ret = (double)((int)val * X200THyPressTobar);
            }
            else
            {
                ret = (double)((int)val * X200TAirPressTobar);
            }
            // Convert
            switch (this.Units.Press)
            {
                case 1:
                    ret *= X200TbarToMPA;
                    break;
                case 2:
                    ret = Math.Round(ret * X200TbarTopsi);
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Negative pedal-force readings return the sentinel. The default unit uses the daN factor,
        /// so raw 1638 gives about 100.
        /// </summary>
        private double GetX200TPf(short val)
        {
            double ret = Convert.ToDouble(val);
            if (val < 0)
            {
                return X200NaN;
            }

            switch (this.Units.PedalForce)
            {
                case 1:
                    ret = (double)((int)val * X200TPfTokgf);
                    break;
                case 2:
                    ret = (double)((int)val * X200TPfTolbf);
                    break;
                default:
                    ret = (double)((int)val * X200TPfTodaN);
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Raw deceleration is divided by 10 only when the tester's deceleration unit ID is 0, so
        /// raw 45 becomes 4.5.
        /// </summary>
        private double GetX200TDecel(byte val)
        {
            double ret = (double)val;
            if (this.TesterConfig.DecelerationUnit.UnitID == 0)
            {
                ret = ret / X200TWghtTo10kg;
            }
            return ret;
        }

        /// <summary>
        /// Returns the raw value untouched when Ctrl bit 1 is set, an ovality unit is selected, or
        /// Status is 26. Otherwise the value is scaled like brake force and then coarsened: results
        /// above 100 are truncated to steps of 10 and those above 50 to steps of 5. For example,
        /// raw 67 gives 134 and then 130, and raw 33 gives 66 and then 65.
        /// </summary>
        private double GetX200TOval(short val, short avgbf)
        {
            double ret = 0.0;

            ushort oval_units = Units.Ovality;

            // if display in kn, or kgf, or lbf, or need manual range
            if (((this.GetRTX200().Ctrl & 2) > 0) || oval_units > 0 || GetRTX200().Status == 26)
            {
                return val;
            }

            // Error
            if (val < 0)
            {
                return X200NaN;
            }

            switch (this.Units.BrakeForce)
            {
                case 1:
                    ret = (double)val * X200BfToKN;
                    break;
                case 2:
                    ret = (double)val * X200BfTolbf;
                    break;
                case 3:
                    ret = (double)val * X200BfTokgf;
                    break;
                default:
                    ret = (double)((int)val * 2);
                    break;
            }

            // Scaling and Rounding
            if (ret > 100)
            {
                ret = ret / X200TWghtTo10kg;
                ret = (int)ret; // Truncate
                ret = ret * X200TWghtTo10kg;
            }
            else if (ret > 50)
            {
                ret = ret / 5;
                ret = (int)ret; // Truncate
                ret = ret * 5;
            }

            return ret;
        }

        public override async Task<bool> Start()
        {
            // The base test starts first, and the realtime object is started afterwards whatever
            // result the base returned.
            bool started = await base.Start();
            this.GetRTX200().Start();
            return started;
        }

        public override async Task Stop()
        {
            // Stopping follows the same order: the base first, then the realtime object.
            await base.Stop();
            this.GetRTX200().Stop();
        }
    }
}
