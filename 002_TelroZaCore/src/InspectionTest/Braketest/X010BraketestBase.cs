/*
 * Turns packets from the X010 brake tester into live readings, a stored key-data record and
 * numbered remote commands. Realtime packets come in through ReceiveRealtimeData, or through
 * ReceiveRealtimeData0 for the mirrored layout. Each packet is throttled to at most one per 200
 * ms, recorded or checked against playback, decoded into the object from GetRTX010, converted to
 * the current units and digested. Key-data packets lose their transport header and are parsed into
 * the static KEYX010. They are then batched to the test host through UpdateHost and raise a
 * new-test event when the test counter changes. SendCommand builds IRNum from successive digit
 * commands before each command is sent.
 */
using TelroZa.Core.AppControl;
using TelroZa.Core.Communication;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Helpers;
using static TelroZa.Core.Models.TestRecorder;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace TelroZa.Core.InspectionTest.Braketest
{
    public abstract class X010BraketestBase : BrakeTest
    {
        /// <summary>
        /// Static, so every instance and every derived class reads and overwrites the same key-data
        /// record; ReceiveKeyData fills it field by field.
        /// </summary>
        public static KeydataX010 KEYX010;

        /// <summary>
        /// Decimal number built up one digit per command by SendCommand and sent with each command;
        /// a non-digit command sets it back to 0.
        /// </summary>
        public ushort IRNum { get; set; }

        /// <summary>
        /// Multipliers from raw brake force to the unit chosen by Units.BrakeForce; the daN factor
        /// is 1, so the default case passes raw values through unchanged.
        /// </summary>
        private const double X010BfTodaN = 1;
        private const double X010BfTokgf = 1.019367991845056;
        private const double X010BfToKN = 0.01;
        private const double X010BfTolbf = 2.24809;
        /// <summary>
        /// Multipliers from raw weight to the unit chosen by Units.Weight; the default case in
        /// GetX010TWght keeps the raw value.
        /// </summary>
        private const double X010TKgToTon = 0.001;
        private const double X010TKgTodaN = 0.981;
        private const double X010TKgTolb = 2.2046225;
        /// <summary>
        /// Value returned by the early-exit checks of GetX010TWght, GetX010TBf and GetX010TOval.
        /// </summary>
        private const double X010NaN = -1;

        #region Variables

        /// <summary>
        /// True while a realtime packet is being decoded; packets arriving meanwhile are dropped
        /// and counted in busyCount.
        /// </summary>
        private bool receivingData = false;
        /// <summary>
        /// Counts packets dropped since the last decoded one because decoding was still running;
        /// set back to 0 whenever a packet is accepted.
        /// </summary>
        private int busyCount = 0;
        /// <summary>
        /// Realtime object that every decoded value is written to; getRealtimeData returns it, and
        /// Start and Stop start and stop it with the tester.
        /// </summary>
        public abstract X010RealtimeBase GetRTX010();
        /// <summary>
        /// Gets one entry per incoming realtime packet: true when it is decoded, false when the
        /// throttle or the busy check drops it.
        /// </summary>
        private FIFUBoolStack SkipRate = new FIFUBoolStack(25);
        /// <summary>
        /// Measures the time since the last accepted realtime packet; the first packet starts it.
        /// </summary>
        Stopwatch sw = new Stopwatch();
        /// <summary>
        /// Test counter from the previous key-data packet, compared with KEYX010.testantal to
        /// detect a new test; it starts at 0.
        /// </summary>
        private uint currenttestno;
        /// <summary>
        /// Batch of key-data packets as strings, filled by UpdateHost and uploaded to the test
        /// host; an identical string is never stored twice.
        /// </summary>
        private List<string> X010_data = new List<string>();

        #endregion

        #region Constructors

        public X010BraketestBase(CommunicationBrakeTester communication, ICommunicationHost communicationHost,
            ICoreDispatcher coreDispatcher, TelroZa.Core.AppControl.Interfaces.ITAppControl appControl) 
            : base(communication, communicationHost, coreDispatcher)
        {
            BrakeSystemID = communication.BrakeSystem;
            TesterConfig = X010Config;
            TesterConfig.Loaded = false;
            // GetRTX010 is called from this base constructor before any derived constructor body
            // runs, so its result must not rely on state set there.
            GuideCommandHandler = new X010GuideCommandHandler(GetRTX010());
            GuideCommandHandler.ApplyQuickCommands();
        }

        #endregion

        #region Receiving Data

        protected override BraketestRealtime getRealtimeData()
        {
            return GetRTX010();
        }

        /// <summary>
        /// Receives byte array containing guidance information from UDP-stream, unpacks, and updates 
        /// </summary>
        /// <param name="data">Bytearray containing bytes from UDP-package</param>

        public override void ReceiveGuideData(byte[] data)
        {
            GuideCommandHandler.UpdateGuide(data);
        }

        public override void ReceiveRealtimeData(byte[] data, bool IsLittleEndian)
        {
            // The first packet only starts the stopwatch; its elapsed time is near zero, so the
            // check below drops it.
            if (!sw.IsRunning)
            {
                sw.Start();
            }
            // Say packets arrive 120, 250 and 300 ms after an accepted one: 120 is dropped, 250 is
            // decoded and restarts the clock, and 300 (only 50 ms later) is dropped.
            if (receivingData || sw.ElapsedMilliseconds < 200)
            {
                if (receivingData)
                    busyCount++;
                SkipRate.Add(false);
                return;
            }
            sw.Restart();
            SkipRate.Add(true);
            busyCount = 0;
            try
            {
                // Cleared again on every exit path, the catch included, so a packet that fails
                // never blocks later ones.
                receivingData = true;

                if (AppControl.Recorder.Activity == RecorderActivity.playing)
                {

                    // During playback, a live packet whose bytes 23 and 24, the Tick field, match
                    // the current recorded frame is ignored.
                    if (data[23] == AppControl.Recorder.CurrentData.Data[23] && data[24] == AppControl.Recorder.CurrentData.Data[24])
                    {
                        receivingData = false;
                        return;
                    }
                }
                else if (AppControl.Recorder.Activity == RecorderActivity.recording)
                {
                    // Raw bytes are recorded before decoding, so the recording keeps a packet even
                    // if decoding it fails later.
                    AppControl.Recorder.Add(data);
                }

                var rt = GetRTX010();
                rt.id = data[0];
                rt.Status4 = data[1];
                rt.Status3 = data[2];
                rt.Status2 = data[3];
                rt.Status1 = data[4];
                rt.IrCmd = data[5];
                rt.num_type = data[8];
                // The same raw bytes feed two fields: BfL/BfR go through the rounding converter,
                // and the _NoScale fields through the unrounded one.
                rt.BfL = GetX010TBf(MathLib.TwoByteToUShort(data, 9, IsLittleEndian));
                rt.BfR = GetX010TBf(MathLib.TwoByteToUShort(data, 11, IsLittleEndian));
                rt.Bf_left_NoScale = GetX010Bf(MathLib.TwoByteToUShort(data, 9, IsLittleEndian));
                rt.Bf_right_NoScale = GetX010Bf(MathLib.TwoByteToUShort(data, 11, IsLittleEndian));
                rt.Weight_left = GetX010TWght(MathLib.TwoByteToUShort(data, 13, IsLittleEndian));
                rt.Weight_right = GetX010TWght(MathLib.TwoByteToUShort(data, 15, IsLittleEndian));
                // Raw weights are kept unconverted because the deceleration below divides raw
                // force by raw weight.
                rt.ns_Weight_left = MathLib.TwoByteToUShort(data, 13, IsLittleEndian);
                rt.ns_Weight_right = MathLib.TwoByteToUShort(data, 15, IsLittleEndian);
                rt.Pedal_force = GetX010TBf(MathLib.TwoByteToUShort(data, 17, IsLittleEndian));
                rt.Pedal_force_NoScale = GetX010Bf(MathLib.TwoByteToUShort(data, 17, IsLittleEndian));
                rt.Oval_left = GetX010TOval(MathLib.TwoByteToUShort(data, 19, IsLittleEndian));
                rt.Oval_right = GetX010TOval(MathLib.TwoByteToUShort(data, 21, IsLittleEndian));
                rt.Tick = MathLib.TwoByteToUShort(data, 23, IsLittleEndian);
                rt.Weight_beregn = MathLib.TwoByteToUShort(data, 25, IsLittleEndian);
                rt.Corridor = data[27];
                rt.Control = data[28];
                rt.Sus_static_left = MathLib.TwoByteToUShort(data, 29, IsLittleEndian);
                rt.Sus_static_right = MathLib.TwoByteToUShort(data, 31, IsLittleEndian);
                rt.Sus_left = MathLib.TwoByteToUShort(data, 33, IsLittleEndian);
                rt.Sus_right = MathLib.TwoByteToUShort(data, 35, IsLittleEndian);
                rt.Sus_time_tick = MathLib.TwoByteToUShort(data, 37, IsLittleEndian);
                
				var sideslip = MathLib.TwoByteToShort(data, 39, IsLittleEndian);
                // Sideslip is taken only within -15..15 or when bit 0x40 of Status4 is set;
                // otherwise the old value stays. For example, 20 with that bit clear leaves
                // Sideslip unchanged.
                if((sideslip < 16 && sideslip > -16) || (rt.Status4 & 0x40)>0)
                    rt.Sideslip = sideslip;

                rt.SS_time_tick = MathLib.TwoByteToUShort(data, 41, IsLittleEndian);
                rt.SS_speed = MathLib.TwoByteToUShort(data, 43, IsLittleEndian);
                rt.Speed_left = MathLib.TwoByteToUShort(data, 45, IsLittleEndian);
                rt.Speed_right = MathLib.TwoByteToUShort(data, 47, IsLittleEndian);
                rt.BFDifference = MathLib.TwoByteToUShort(data, 49, IsLittleEndian);
                rt.Speed = MathLib.TwoByteToUShort(data, 51, IsLittleEndian);
                rt.Distance = MathLib.TwoByteToUShort(data, 53, IsLittleEndian);
                rt.Target = MathLib.TwoByteToUShort(data, 55, IsLittleEndian);
                // Both sums are cast to ushort, so the values wrap above 65535. The raw brake
                // force in daN is divided by the raw weight, so the result does not depend on the
                // force unit.
                rt.Deceleration = GetX010TDecel((ushort)(MathLib.TwoByteToUShort(data, 9, IsLittleEndian) + MathLib.TwoByteToUShort(data, 11, IsLittleEndian)), (ushort)(rt.ns_Weight_left + rt.ns_Weight_right));
                // DigestData runs only after every field is set; if any read throws, the catch
                // skips DigestData and the realtime object keeps the fields set so far.
                rt.DigestData();
                receivingData = false;
            }
            catch
            {
                // Exceptions are swallowed, such as an index out of range on a short packet;
                // SkipRate has already counted the packet as accepted.
                receivingData = false;
            }
        }

        /// <summary>
        /// Same pipeline as ReceiveRealtimeData for a packet whose fields come in reverse order:
        /// each field sits at the mirrored offset, and the byte-order flag is inverted.
        /// </summary>
        public void ReceiveRealtimeData0(byte[] data, bool IsLittleEndian)
        {
            var reverseArray = !IsLittleEndian;

            // Maps offset 32 to its place in the recorded frame: (32-61)*-1 = 29 when reversing,
            // otherwise 63-32+1+6 = 38.
            int arrayPos(int reversedPos)
            {
                if (reverseArray)
                    return (reversedPos - 61) * -1;
                else
                    return 63 - reversedPos + 1 + 6;
            }
            if (!sw.IsRunning)
            {
                sw.Start();
            }
            if (receivingData || sw.ElapsedMilliseconds < 200)
            {
                if (receivingData)
                    busyCount++;
                SkipRate.Add(false);
                return;
            }
            sw.Restart();
            SkipRate.Add(true);
            busyCount = 0;
            try
            {
                receivingData = true;

                if (AppControl.Recorder.Activity == RecorderActivity.playing)
                {

                    // Unlike ReceiveRealtimeData, this path ignores the packet when the byte
                    // differs from the recorded one.
                    if (data[32] != AppControl.Recorder.CurrentData.Data[arrayPos(32)])
                    {
                        receivingData = false;
                        return;
                    }
                }
                else if (AppControl.Recorder.Activity == RecorderActivity.recording)
                {
                    AppControl.Recorder.Add(data);
                }

                var rt = GetRTX010();
                rt.id = data[56];
                rt.Status4 = data[55];
                rt.Status3 = data[54];
                rt.Status2 = data[53];
                rt.Status1 = data[52];
                rt.IrCmd = data[51];
                rt.num_type = data[48];
                rt.BfL = GetX010TBf(MathLib.TwoByteToUShort(data, 46, !IsLittleEndian));
                rt.BfR = GetX010TBf(MathLib.TwoByteToUShort(data, 44, !IsLittleEndian));
                rt.Bf_left_NoScale = GetX010Bf(MathLib.TwoByteToUShort(data, 46, !IsLittleEndian));
                rt.Bf_right_NoScale = GetX010Bf(MathLib.TwoByteToUShort(data, 44, !IsLittleEndian));
                rt.Weight_left = GetX010TWght(MathLib.TwoByteToUShort(data, 42, !IsLittleEndian));
                rt.Weight_right = GetX010TWght(MathLib.TwoByteToUShort(data, 40, !IsLittleEndian));
                rt.ns_Weight_left = MathLib.TwoByteToUShort(data, 42, !IsLittleEndian);
                rt.ns_Weight_right = MathLib.TwoByteToUShort(data, 40, !IsLittleEndian);
                rt.Pedal_force = GetX010TBf(MathLib.TwoByteToUShort(data, 38, !IsLittleEndian));
                rt.Pedal_force_NoScale = GetX010Bf(MathLib.TwoByteToUShort(data, 38, !IsLittleEndian));
                rt.Oval_left = GetX010TOval(MathLib.TwoByteToUShort(data, 36, !IsLittleEndian));
                rt.Oval_right = GetX010TOval(MathLib.TwoByteToUShort(data, 34, !IsLittleEndian));
                rt.Tick = MathLib.TwoByteToUShort(data, 32, !IsLittleEndian);
                rt.Weight_beregn = MathLib.TwoByteToUShort(data, 30, !IsLittleEndian);
                rt.Corridor = data[29];
                rt.Control = data[28];
                rt.Sus_static_left = MathLib.TwoByteToUShort(data, 26, !IsLittleEndian);
                rt.Sus_static_right = MathLib.TwoByteToUShort(data, 24, !IsLittleEndian);
                rt.Sus_left = MathLib.TwoByteToUShort(data, 22, !IsLittleEndian);
                rt.Sus_right = MathLib.TwoByteToUShort(data, 20, !IsLittleEndian);
                rt.Sus_time_tick = MathLib.TwoByteToUShort(data, 18, !IsLittleEndian);
                var sideslip = MathLib.TwoByteToShort(data, 16, !IsLittleEndian);
                if ((sideslip < 16 && sideslip > -16) || (rt.Status4 & 0x40) > 0)
                    rt.Sideslip = sideslip;
                rt.SS_time_tick = MathLib.TwoByteToUShort(data, 14, !IsLittleEndian);
                rt.SS_speed = MathLib.TwoByteToUShort(data, 12, !IsLittleEndian);
                rt.Speed_left = MathLib.TwoByteToUShort(data, 10, !IsLittleEndian);
                rt.Speed_right = MathLib.TwoByteToUShort(data, 8, !IsLittleEndian);
                rt.BFDifference = MathLib.TwoByteToUShort(data, 6, !IsLittleEndian);
                rt.Speed = MathLib.TwoByteToUShort(data, 4, !IsLittleEndian);
                rt.Distance = MathLib.TwoByteToUShort(data, 2, !IsLittleEndian);
                rt.Target = MathLib.TwoByteToUShort(data, 0, !IsLittleEndian);
                rt.Deceleration = GetX010TDecel((ushort)(MathLib.TwoByteToUShort(data, 46, !IsLittleEndian) + MathLib.TwoByteToUShort(data, 44, !IsLittleEndian)), (ushort)(rt.ns_Weight_left + rt.ns_Weight_right));
                rt.DigestData();
                receivingData = false;
            }
            catch
            {
                receivingData = false;
            }
        }
        #endregion



        #region Data Conversion: Weight

        /// <summary>
        /// Converts a raw weight by Units.Weight: 2 gives rounded lb, 3 rounded daN, 1 tons without
        /// rounding, and any other setting the raw value. For example, 1500 gives 3307, 1472, 1.5
        /// or 1500.
        /// </summary>
        private double GetX010TWght(ushort val)
        {
            double NR = Convert.ToDouble(val);
            if (NR == X010NaN) return X010NaN;

            switch (Units.Weight)
            {
                case 2:
                    // Math.Round sends a half to the even neighbour by default, so a daN value of
                    // 1471.5 becomes 1472.
                    NR = Math.Round(NR * X010TKgTolb);
                    break;
                case 3:
                    NR = Math.Round(NR * X010TKgTodaN);
                    break;
                case 1:
                    NR = NR * X010TKgToTon;
                    break;
                default: break;
            }
            return NR;
        }
        #endregion
        #region Data Conversion: Brakeforce

        /// <summary>
        /// Unrounded brake-force conversion for the _NoScale fields: 2 gives lbf and 3 kgf, while
        /// any other setting, 1 included, keeps the raw daN value. For example, 500 gives 1124.045,
        /// about 509.68, or 500.
        /// </summary>
        private double GetX010Bf(ushort val)
        {
            double NR = 0.0;
            if (val < 0) return 0.0;

            switch (Units.BrakeForce)
            {
                case 2:
                    NR = val * X010BfTolbf;
                    break;
                case 3:
                    NR = val * X010BfTokgf;
                    break;
                default:
                    NR = val * X010BfTodaN;
                    break;
            }
            return NR;
        }

        /// <summary>
        /// Rounded brake-force conversion for displayed forces and ovality: 1 gives kN (500 → 5), 2
        /// rounded lbf (500 → 1124), 3 rounded kgf (500 → 510), and any other setting raw daN.
        /// </summary>
        private double GetX010TBf(ushort val)
        {
            double NR = 0.0;
            if (val < 0) return X010NaN;

            switch (Units.BrakeForce)
            {
                case 1:
                    NR = val * X010BfToKN;
                    break;
                case 2:
                    NR = Math.Round(val * X010BfTolbf);
                    break;
                case 3:
                    NR = Math.Round(val * X010BfTokgf);
                    break;
                default:
                    NR = val * X010BfTodaN; 
                    break;
            }
            return NR;
        }
        #endregion
        #region Data Conversion: Ovality
        /// <summary>
        /// A positive Units.Ovality returns the raw value; otherwise ovality is scaled like a brake
        /// force through GetX010TBf.
        /// </summary>
        private double GetX010TOval(ushort val)
        {
            if (val < 0) return X010NaN;
            if (Units.Ovality > 0)
                return val;
            else return GetX010TBf(val);
        }
        #endregion
        #region Data Conversion: Deceleration

        /// <summary>
        /// bf and w are the raw sums of both sides. Units.Deceleration 1 scales the ratio by 100
        /// and any other setting by 10, so bf 800 and w 2000 give 40 or 4. Zero weight returns 0
        /// instead of dividing.
        /// </summary>
        private double GetX010TDecel(ushort bf, ushort w)
        {
            if (w > 0)
            {
                if (Units.Deceleration == 1)
                {
                    return (double)(bf * 100) / (double)w;
                }
                else
                {
                    return (double)(bf * 10) / (double)w;
                }
            }
            else
            {
                return 0;
            }
        }
        #endregion

        #region Data for TestHost
        /// <summary>
        /// Collects key-data packets by DataAccretion status: First starts a new batch, each packet
        /// is stored once as a string, and Last triggers the upload unless it is blocked below.
        /// Undefined packets are ignored.
        /// </summary>
        private void UpdateHost(byte[] data, DataAccretion status)
        {
            if (status == DataAccretion.Undefined) { return; }
            if (status == DataAccretion.First)
            {
                X010_data.Clear();
            }

            bool lastdata = status == DataAccretion.Last;
            if (lastdata)
            {
                // For customers 1 and 6, a Last packet uploads only if character 21 of the first
                // stored string equals 1; with an empty batch the upload still happens.
                var customer = CoreControl.appControl.Settings.Customer;
                if (customer == 1 || customer == 6)
                {
                    if (X010_data.Count > 0)
                    {
                        lastdata = X010_data[0][21] == 1;
                    }
                }
            }

            // A packet that is not Last is always stored; a Last packet is stored only when it is
            // also uploaded.
            if (lastdata || status != DataAccretion.Last)
            {
                // Byte 3 gives the payload length, and the stored string covers that many bytes
                // plus 7, so 89 becomes 96 bytes.
                int nbytes = data[3];
                string inputdatastring = StringLib.ByteArrayToString(data, 0, (nbytes + 7));


                if (!X010_data.Contains(inputdatastring))
                {
                    X010_data.Add(inputdatastring);
                }
            }

            if (lastdata)
            {
                // The batch is not cleared here; the next First packet or the size limit below
                // clears it.
                UploadData(BrakeSystemIdentifier.X010, X010_data);
            }

            // For customers 1 and 6, the batch is emptied once it holds more than three strings,
            // whether or not they were uploaded.
            if (X010_data.Count > 3)
            {
                var customer = CoreControl.appControl.Settings.Customer;
                if (customer == 1 || customer == 6)
                {
                    X010_data.Clear();
                }
            }
        }

        #endregion

        #region KeyData
        /// <summary>
        /// Parses a key-data packet of at least 96 bytes into KEYX010, hands the raw packet to
        /// UpdateHost, and detects a new test from the counter.
        /// </summary>
        public override void ReceiveKeyData(byte[] rawdata, int startindex, DataAccretion status)
        {
            if (rawdata.Length < 96) return;

            // The copy is as long as the raw packet, so bytes past the copied part stay zero; with
            // a 96-byte UDP packet, offsets 84 to 95 are zero.
            var data = new byte[rawdata.Length];
            // A UDP packet with bytes 5, 6 and 7 equal to 90, 10 and 10 has a 12-byte header; any
            // other packet has 6 bytes skipped.
            if (Communication.Connection.Protocol == ConnectionProtocol.UDP && rawdata[5] == 90 && rawdata[6] == 10 && rawdata[7] == 10)
            {
                //UDP-connection
                Array.Copy(rawdata, 12, data, 0, data.Length - 12);
            }
            else
            {
                //TCP og USB
                Array.Copy(rawdata, 6, data, 0, (rawdata.Length - 6));
            }
            // The byte-order flag passed to MathLib is true only on a LAN connection.
            var bitconverter = Communication.Connection.Protocol == ConnectionProtocol.LAN;
            KEYX010.testantal = MathLib.FourByteToInt(data, 00, bitconverter);
            KEYX010.serial = MathLib.FourByteToInt(data, 04, bitconverter);
            KEYX010.version = MathLib.TwoByteToUShort(data, 08, bitconverter);
            KEYX010.vehi_clas = data[10];
            KEYX010.startantal = MathLib.FourByteToInt(data, 11, bitconverter);
            KEYX010.aksel = data[15];
            KEYX010.tside = data[16];
            KEYX010.brake_type = data[17];
            KEYX010.status1 = data[18];
            KEYX010.status2 = data[19];
            KEYX010.dd = data[20];
            KEYX010.mm = data[21];
            KEYX010.y100 = data[22];
            KEYX010.yy = data[23];
            KEYX010.hh = data[24];
            KEYX010.min = data[25];
            KEYX010.sek = data[26];
            KEYX010.vehi_id = MathLib.TwoByteToUShort(data, 27, bitconverter);
            KEYX010.calc_weight = MathLib.TwoByteToUShort(data, 29, bitconverter);

            KEYX010.weight_left = MathLib.TwoByteToUShort(data, 31, bitconverter);
            KEYX010.weight_right = MathLib.TwoByteToUShort(data, 33, bitconverter);
            KEYX010.roll_left = MathLib.TwoByteToUShort(data, 35, bitconverter);
            KEYX010.roll_right = MathLib.TwoByteToUShort(data, 37, bitconverter);
            KEYX010.oval_left = MathLib.TwoByteToUShort(data, 39, bitconverter);
            KEYX010.oval_brake_left = MathLib.TwoByteToUShort(data, 41, bitconverter);
            KEYX010.oval_right = MathLib.TwoByteToUShort(data, 43, bitconverter);
            KEYX010.oval_brake_right = MathLib.TwoByteToUShort(data, 45, bitconverter);
            KEYX010.diff_brake_left = MathLib.TwoByteToUShort(data, 47, bitconverter);
            KEYX010.diff_brake_right = MathLib.TwoByteToUShort(data, 49, bitconverter);
            KEYX010.bf_max_left = MathLib.TwoByteToUShort(data, 51, bitconverter);
            KEYX010.bf_max_right = MathLib.TwoByteToUShort(data, 53, bitconverter);
            KEYX010.pf_max_left = MathLib.TwoByteToUShort(data, 55, bitconverter);
            KEYX010.pf_max_right = MathLib.TwoByteToUShort(data, 57, bitconverter);
            KEYX010.bf_diff_left = MathLib.TwoByteToUShort(data, 59, bitconverter);
            KEYX010.bf_diff_right = MathLib.TwoByteToUShort(data, 61, bitconverter);
            KEYX010.first_lock = data[63];
            KEYX010.sideslip = MathLib.TwoByteToShort(data, 64, bitconverter);
            KEYX010.ss_speed = MathLib.TwoByteToUShort(data, 66, bitconverter);
            KEYX010.sus_left = MathLib.TwoByteToUShort(data, 68, bitconverter);
            KEYX010.sus_right = MathLib.TwoByteToUShort(data, 70, bitconverter);
            KEYX010.sus_min_left = MathLib.TwoByteToUShort(data, 72, bitconverter);
            KEYX010.sus_min_right = MathLib.TwoByteToUShort(data, 74, bitconverter);
            KEYX010.adhe_left = MathLib.TwoByteToUShort(data, 76, bitconverter);
            KEYX010.adhe_right = MathLib.TwoByteToUShort(data, 78, bitconverter);
            KEYX010.adhe_diff = MathLib.TwoByteToUShort(data, 80, bitconverter);
            KEYX010.empty1 = MathLib.TwoByteToUShort(data, 82, bitconverter);
            KEYX010.empty2 = MathLib.TwoByteToUShort(data, 84, bitconverter);
            KEYX010.empty3 = MathLib.TwoByteToUShort(data, 86, bitconverter);
            KEYX010.empty4 = MathLib.TwoByteToUShort(data, 88, bitconverter);

            // UpdateHost gets the unstripped raw packet, so its offsets, such as the length at
            // byte 3, count from the transport header.
            if (status != DataAccretion.None && CommunicationHost != null)
            {
                UpdateHost(rawdata, status);
            }

            // currenttestno starts at 0, so the first packet with a nonzero counter also raises
            // the new-test event.
            if (currenttestno != KEYX010.testantal)
            {
                DoOnKeydataReceivedForNewTest();
            }
            currenttestno = KEYX010.testantal;
        }

        #endregion

        /// <summary>
        /// The base start completes before the realtime object starts, and the base result is
        /// returned unchanged.
        /// </summary>
        public override async Task<bool> Start()
        {
            var ret = await base.Start();
            GetRTX010().Start();
            return ret;
        }

        /// <summary>
        /// The realtime object stops only after the base stop has completed.
        /// </summary>
        public override async Task Stop()
        {
            await base.Stop();
            GetRTX010().Stop();
        }

        /// <summary>
        /// A digit command appends its digit to IRNum in decimal, so 12 followed by CMD_3 gives
        /// 123; any other command sets IRNum to 0 and is sent with 0.
        /// </summary>
        public void SendCommand(X010_IR command)
        {
            int number = CommandToNumber(command);
            if (number >= 0)
            {
                // IRNum starts again from 0 when it exceeds 6000 or the next value would not fit a
                // ushort: 6000 and 9 give 60009, but 6553 and 6 give just 6.
                if (IRNum > 6000 || IRNum * 10 + number > 65535)
                    IRNum = 0;
                IRNum = Convert.ToUInt16((IRNum * 10) + number);
            }
            else
            {
                IRNum = 0;
            }
            // The realtime copy is updated before the command is sent, and both carry the same
            // number.
            RealTimeData.IrNum = IRNum;
            Communication.SendCommand(command, IRNum);
        }

        /// <summary>
        /// Maps CMD_0..CMD_9 to 0..9 and every other command to -1, which SendCommand treats as a
        /// reset.
        /// </summary>
        private int CommandToNumber(X010_IR command)
        {
            switch (command)
            {
                case X010_IR.CMD_0: return 0;
                case X010_IR.CMD_1: return 1;
                case X010_IR.CMD_2: return 2;
                case X010_IR.CMD_3: return 3;
                case X010_IR.CMD_4: return 4;
                case X010_IR.CMD_5: return 5;
                case X010_IR.CMD_6: return 6;
                case X010_IR.CMD_7: return 7;
                case X010_IR.CMD_8: return 8;
                case X010_IR.CMD_9: return 9;
                default:
                    return -1;
            }
        }
    }
}
