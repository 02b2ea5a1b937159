/*
 * Polls a headlight tester over a connection and turns each checked reply frame into an update of
 * a LightRecord. Start connects, attaches RequestData to the connection's timer tick and starts
 * that timer at 2000 ms; Stop stops and detaches it. Incoming bytes run through the OnReceive
 * state machine, whose State, CheckSum, DoneCount and Public_RXBuffer belong to the base class and
 * persist between reads, so one frame may span several calls. A frame that passes both check bytes
 * is decoded by ProcessData and answered with an ACK.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TelroZa.Core.AppControl;
using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Models;
using TelroZa.Core.ViewModels.Interfaces;

namespace TelroZa.Core.Communication
{
    public class CommMahaLite3 : CommHeadlight
    {
		/// <summary>
		/// This is the same timer object as Connection.DataRequestTimer, captured once in the
		/// constructor. Start sets its interval through this field, while Stop stops it through the
		/// connection property.
		/// </summary>
		protected IThreadPoolTimerWrapper FirstTimer;

		/// <summary>
		/// Set once the byte after the data equals the XOR checksum. It tells the WESC state that
		/// the next byte is the nibble-sum check rather than the checksum.
		/// </summary>
		private bool CheckSumMatched;

		public CommMahaLite3(IConnectionBase connection, IHeadlightViewModel model) : base(connection, model) {
			FirstTimer = Connection.DataRequestTimer;
		}

		public async override Task<bool> Start(int option = 0)
		{
			if (Connection != null)
            {

                await Connection.Connect();

                // RequestData is attached even when Connect did not succeed, but the timer is
                // started only when the connection reports Connected.
                Connection.OnTimerTick += RequestData;
                if(Connection != null && Connection.Connected)
                {
                    // new TimeSpan(0,0,0,0,2000) is 2000 milliseconds, so a request goes out every
                    // two seconds.
                    FirstTimer.Interval = new TimeSpan(0,0,0,0,2000);
                    FirstTimer.Start();
                }
            }

			return Connection != null && Connection.Connected;
		}

		public override async Task Stop()
		{
            // Undoes what Start set up: the timer is stopped and RequestData detached before the
            // base shutdown runs.
            Connection.DataRequestTimer.Stop();
            Connection.OnTimerTick -= RequestData;

            await base.Stop();
		}

        protected async override Task RequestData()
        {
            // Each tick sends the same fixed three-byte request, which begins with the 0x12 byte
            // that the receiver also treats as a frame start.
            await Connection.Send(new byte[] { 0x12, 0x0B, 0x00}, 0);
        }

        protected override void OnReceive(object sender, CommEventArg e, byte[] data)
        {
            // WorkCount restarts at each call but State and DoneCount do not, so parsing resumes
            // in the middle of a frame when that frame was split across reads.
            WorkCount = 0;
            for (; WorkCount < data.Length; WorkCount++)
            {
                switch (State)
                {
                    // IDLE drops every byte until it sees 0x12. The XOR checksum starts from that
                    // start byte, so the start byte is part of the check.
                    case CommState.IDLE:
                        if (data[WorkCount] == 0x12)
                        {
                            State = CommState.WDATA;
                            CheckSum = 0;
                            CheckSumMatched = false;
                            DoneCount = 1;
                            CheckSum = Convert.ToByte(CheckSum ^ data[WorkCount]);
                            Public_RXBuffer[0] = 0x12;
                            continue;
                        }
                        continue;
                    case CommState.WDATA:
                        // A frame may hold at most 256 bytes. If DoneCount reaches 256 while still
                        // in WDATA, the current byte is dropped and parsing restarts in IDLE.
                        if (DoneCount < 256)
                        {
                            Public_RXBuffer[DoneCount] = data[WorkCount];
                            CheckSum = Convert.ToByte(CheckSum ^ data[WorkCount]);
                            // Byte 3 of the frame is its length. Example: if byte 3 holds 96, the
                            // state changes after index 94 is stored, so the XOR covers indices 0
                            // to 94, index 95 must equal it, and the byte after that carries the
                            // nibble sum. The DoneCount > 3 test keeps byte 3 from being used
                            // before it has arrived.
                            if (DoneCount > 3)
                                if (DoneCount >= (Public_RXBuffer[3] - 2))
                                    State = CommState.WESC;

                            DoneCount++;
                            continue;
                        }
                        DoneCount = 0;
                        State = CommState.IDLE;
                        continue;
                    case CommState.WESC:
                        if (CheckSumMatched)
                        {
                            CheckSumMatched = false;
                            // The second check byte is the sum of the checksum's two nibbles. For
                            // 0xA7 that is 10 + 7 = 17. It is the byte after the checksum and may
                            // arrive in the next read.
                            if (((CheckSum >> 4) + (CheckSum & 0x0f)) == data[WorkCount])
                            {
                                // The fields are parsed from Public_RXBuffer, which holds the
                                // frame with the start byte at offset 0.
                                ProcessData(Public_RXBuffer);

                                // Send ACK
                                Connection.Send(new byte[] { 0x12, 0x00, 0x11 }, 3);
                            }
                            // Whether the nibble check passed or not, the frame ends here and the
                            // parser goes back to IDLE.
                            DoneCount = 0;
                            State = CommState.IDLE;
                            continue;
                        }
                        // First byte in WESC: it is stored but not XORed, and it must equal the
                        // running checksum. Any other value drops the frame and returns the parser
                        // to IDLE.
                        Public_RXBuffer[DoneCount] = data[WorkCount];
                        DoneCount++;
                        if (data[WorkCount] == CheckSum)
                        {
                            CheckSumMatched = true;
                            continue;
                        }
                        DoneCount = 0;
                        State = CommState.IDLE;
                        continue;
                }
            }
        }

        /// <summary>
        /// Processes the full data array and writes the light record imformation
        /// </summary>
        /// <param name="data">
        /// RX packet from the MAHA MHB 3
        /// </param>
        public void ProcessData(byte[] data)
        {
            // Bytes 7 and 9 must hold the same light code, from 1 to 6, or the frame is ignored.
            // That range also guarantees LightRecordFromDataBit never returns null here.
            if ((data[7] != data[9]) || (data[7] > 6) || (data[7] < 1))
                return;

            // LightRecordFromDataBit can return null, so LightRecord is a reference type. The
            // fields set below therefore change the entry stored in LightTypeDict directly, and
            // the method returns nothing.
            LightRecord record = LightRecordFromDataBit(data[7]);
            // Evaluation starts at 1. Each case drops it to 0 when that light's status byte is not
            // exactly 1.
            record.Evaluation = 1;

            // Each light has its own block in the frame: TFL at 55 to 64, LL at 65 to 74, ASY at
            // 23 to 38, ASL at 39 to 54, CB low at 75 to 84, CB high at 85 to 94. Values are Int16
            // in the platform byte order. A raw 32000 leaves AfterAimX, AfterAimY or Intensity
            // unchanged, while the other fields a case sets are written without that test. Most
            // values are tenths, so raw 125 gives 12.5.
            switch (data[7])
            {
                case 1:		//TFL
                            /* -----------------------------------------
                            Read the evaluated values for headlight TFL. 
                            ----------------------------------------- 
                            */
                    if (data[55] != 1) record.Evaluation = 0;
                    if (BitConverter.ToInt16(data, 57) != 32000) record.AfterAimX = (BitConverter.ToInt16(data, 57) / 10.0);
                    if (BitConverter.ToInt16(data, 59) != 32000) record.AfterAimY = (BitConverter.ToInt16(data, 59) / 10.0);
                    if (BitConverter.ToInt16(data, 61) != 32000) record.Intensity = (BitConverter.ToInt16(data, 61) / 10.0);
                    record.IntensityHot = (BitConverter.ToInt16(data, 63) / 10.0);
                    // TypeOfLight receives the same key that LightRecordFromDataBit used for the
                    // LightTypeDict lookup, here 0x03 for code 1.
                    record.TypeOfLight = 0x03;
                    break;
                case 2:		//LL
                            /* -----------------------------------------
                            Read the evaluated values for headlight LL.
                            ----------------------------------------- 
                            */
                    if (data[65] != 1) record.Evaluation = 0;
                    if (BitConverter.ToInt16(data, 67) != 32000) record.AfterAimX = (BitConverter.ToInt16(data, 67) / 10.0);
                    if (BitConverter.ToInt16(data, 69) != 32000) record.AfterAimY = (BitConverter.ToInt16(data, 69) / 10.0);
                    if (BitConverter.ToInt16(data, 71) != 32000) record.Intensity = (BitConverter.ToInt16(data, 71) / 10.0);
                    record.IntensityHot = (BitConverter.ToInt16(data, 73) / 10.0);
                    record.TypeOfLight = 0x04;
                    break;
                case 3:		//ASY
                            /* -----------------------------------------
                            Read the evaluated values for headlight LL-Low Beam. 
                            ----------------------------------------- 
                            */
                    if (data[23] != 1) record.Evaluation = 0;
                    // For the ASY, ASL and CB lights, the horizontal aim is raw/1000 passed
                    // through Math.Atan, which gives radians; the ASY and ASL roll angles are read
                    // the same way. Raw 1000 gives atan(1.0), about 0.785. The vertical aim is
                    // read from the offset two bytes before the horizontal one.
                    if (BitConverter.ToInt16(data, 27) != 32000) record.AfterAimX = Math.Atan(BitConverter.ToInt16(data, 27) / 1000.0);
                    if (BitConverter.ToInt16(data, 25) != 32000) record.AfterAimY = (BitConverter.ToInt16(data, 25) / 10.0);
                    if (BitConverter.ToInt16(data, 35) != 32000) record.Intensity = (BitConverter.ToInt16(data, 35) / 10.0);
                    record.BreakPointX = (BitConverter.ToInt16(data, 31) / 10.0);
                    record.BreakPointY = (BitConverter.ToInt16(data, 33) / 10.0);
                    record.Glare = (BitConverter.ToInt16(data, 37) / 10.0);
                    record.RollAngle = Math.Atan((BitConverter.ToInt16(data, 29) / 1000.0));
                    record.TypeOfLight = 0x01;
                    break;
                case 4:		//ASL
                            /* -----------------------------------------
                            Read the evaluated values for headlight LL-High Beam. 
                            ----------------------------------------- 
                            */
                    if (data[39] != 1) record.Evaluation = 0;
                    if (BitConverter.ToInt16(data, 43) != 32000) record.AfterAimX = Math.Atan(BitConverter.ToInt16(data, 43) / 1000.0);
                    if (BitConverter.ToInt16(data, 41) != 32000) record.AfterAimY = (BitConverter.ToInt16(data, 41) / 10.0);
                    if (BitConverter.ToInt16(data, 51) != 32000) record.Intensity = (BitConverter.ToInt16(data, 51) / 10.0);
                    record.BreakPointX = (BitConverter.ToInt16(data, 47) / 10.0);
                    record.BreakPointY = (BitConverter.ToInt16(data, 49) / 10.0);
                    record.Glare = (BitConverter.ToInt16(data, 53) / 10.0);
                    record.RollAngle = Math.Atan((BitConverter.ToInt16(data, 45) / 1000.0));
                    record.TypeOfLight = 0x02;
                    break;
                case 5:		//CB-Low Beam
                            /* -----------------------------------------
                            Read the evaluated values for headlight CB - Low Beam. 
                            ----------------------------------------- 
                            */
                    if (data[75] != 1) record.Evaluation = 0;
                    if (BitConverter.ToInt16(data, 79) != 32000) record.AfterAimX = Math.Atan(BitConverter.ToInt16(data, 79) / 1000.0);
                    if (BitConverter.ToInt16(data, 77) != 32000) record.AfterAimY = (BitConverter.ToInt16(data, 77) / 10.0);
                    if (BitConverter.ToInt16(data, 81) != 32000) record.Intensity = (BitConverter.ToInt16(data, 81) / 10.0);
                    record.Glare = (BitConverter.ToInt16(data, 83) / 10.0);
                    record.TypeOfLight = 0x05;
                    break;
                case 6:		//CB-High Beam
                            /* -----------------------------------------
                            Read the evaluated values for headlight CB - High Beam.
                            ----------------------------------------- 
                            */
                    if (data[85] != 1) record.Evaluation = 0;
                    if (BitConverter.ToInt16(data, 89) != 32000) record.AfterAimX = Math.Atan(BitConverter.ToInt16(data, 89) / 1000.0);
                    if (BitConverter.ToInt16(data, 87) != 32000) record.AfterAimY = (BitConverter.ToInt16(data, 87) / 10.0);
                    if (BitConverter.ToInt16(data, 91) != 32000) record.Intensity = (BitConverter.ToInt16(data, 91) / 10.0);
                    record.Glare = (BitConverter.ToInt16(data, 93) / 10.0);
                    record.TypeOfLight = 0x06;
                    break;
            }            

            double tmp_TFLPreAimX = record.PreAimX;
            double tmp_TFLPreAimY = record.PreAimY;
            double tmp_TFLBreakPoint_X = record.BreakPointX;
            double tmp_TFLBreakPoint_Y = record.BreakPointY;
            double tmp_TFLGlare = record.Glare;
            double tmp_TFLIntensityHot = record.IntensityHot;
            double tmp_TFLRollAngle = record.RollAngle;
            double tmp_TFLShadowzoneIntensity = record.ShadowZoneIntensity;
            double tmp_TFLHeight = record.Height;
        }

        /// <summary>
        /// Maps the frame's light code to a LightTypeDict key: 1 to 3, 2 to 4, 3 to 1, 4 to 2,
        /// while 5 and 6 map to themselves. Any other code gives null.
        /// </summary>
        protected LightRecord LightRecordFromDataBit(byte dataBit)
        {
            switch (dataBit)
            {                
                case 0x01: return LightTypeDict[0x03];   //TFL
                case 0x02: return LightTypeDict[0x04];   //LL
                case 0x03: return LightTypeDict[0x01];   //Asy Low Beam
                case 0x04: return LightTypeDict[0x02];   //Asy High Beam
                case 0x05: return LightTypeDict[0x05];   //CB Low Beam
                case 0x06: return LightTypeDict[0x06];   //CB High Beam
                default: return null;
            }
        }
    }
}
