/*
 * Polls a device that reports gas or smoke readings, depending on whether the view model is an
 * ISmokeViewModel or an IGasViewModel. A 250 ms connection timer calls SendACK, which resets the
 * parser and sends one request. OnReceive rebuilds the length-prefixed, sum-checked reply and
 * passes valid frames to OnOPUSReceive. That method uses flag bits in the reply to move between
 * continuous polling and one-shot result requests, and hands payloads to the two abstract handlers
 * that the gas and smoke subclasses implement.
 */
using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Models;
using TelroZa.Core.ViewModels.Interfaces;

using System;
using System.Threading.Tasks;

namespace TelroZa.Core.Communication
{

    public abstract class CommOpus4050 : CommunicationBase
    {
        /// <summary>
        /// Value 0 asks for status (0x20), 1 for the low result (0x21 0x0A), and 2 for the high
        /// result (0x21 0x0B). It is set from status replies and read by SendACK only while
        /// continuous gas mode is off; any other value sends nothing.
        /// </summary>
        byte OpusGasStatus;

        /// <summary>
        /// Both flags start true. A flag bit in a reply turns one off, and the matching result
        /// reply turns it back on.
        /// </summary>
        private bool ContinuousGasMode = true;
        private bool ContinuousSmokeMode = true;

        /// <summary>
        /// Set when a request goes out and cleared when a frame completes or overflows. A tick that
        /// finds it still set only clears it, so an unanswered request waits one extra 250 ms tick
        /// before the next one is sent.
        /// </summary>
        private bool TimeedOut { get; set; }

        /// <summary>
        /// These are only ever set to true, so each of the low and high results is fetched at most
        /// once per object.
        /// </summary>
        private bool Opus_LoGas_Recieved = false;
        private bool Opus_HiGas_Recieved = false;

        /// <summary>
        /// Requests use the same layout as replies: two length bytes, the payload, then the byte
        /// sum of the payload. For example, 0x21 + 0x0A = 0x2B and 0x91 + 0x0F = 0xA0.
        /// </summary>
        private byte[] Get_Gas_Data_Continuous = { 0x00, 0x01, 0x24, 0x24 };
        private byte[] Get_Gas_Data_Status = { 0x00, 0x01, 0x20, 0x20 };
        private byte[] Get_Lo_Gas_Data = { 0x00, 0x02, 0x21, 0x0A, 0x2B };
        private byte[] Get_Hi_Gas_Data = { 0x00, 0x02, 0x21, 0x0B, 0x2C };
        private byte[] Get_Smoke_Data_Continuous = { 0x00, 0x01, 0x94, 0x94 };
        private byte[] Get_Smoke_Data_Average = { 0x00, 0x02, 0x91, 0x0F, 0xA0 };

        protected abstract void OPUS_Continuous_Receive(byte[] data);
        protected abstract void OPUS_First_Receive(byte[] data);

        public CommOpus4050(IConnectionBase connection, IViewModelBase model) : base(connection, model)
        {
            // SendACK is attached here, once per object, rather than in Start. The timer starts
            // now only if the connection is already up.
            connection.DataRequestTimer.Interval = new TimeSpan(0,0,0,0,250);
            connection.OnTimerTick += SendACK;
            if (connection.Connected)
                connection.DataRequestTimer.Start();
        }

        public async override Task<bool> Start(int option = 0)
        {
            if (!Connection.Connected)
            {
                await Connection.Connect();
            }
            if (Connection.Connected)
                Connection.DataRequestTimer.Start();

            return Connection.Connected;
        }

        public async override Task Stop()
        {
            Connection.DataRequestTimer.Stop();
            await base.Stop();
        }

        private async Task SendACK()
        {
            if (TimeedOut)
            {
                TimeedOut = false;
                return;
            }
            TimeedOut = true;
            // Replies have no start marker, so the parser is set back to the first length byte
            // just before each request goes out.
            State = CommState.LENGTH_MSB;

            // The view model type decides which requests are sent: smoke is tested first, and a
            // model that is neither type sends nothing.
            if (this.Model is ISmokeViewModel)
            {
                if (ContinuousSmokeMode)
                    Connection.Send(Get_Smoke_Data_Continuous, 0);
                else
                    Connection.Send(Get_Smoke_Data_Average, 0);
            }
            else if (this.Model is IGasViewModel)
            {
                if (ContinuousGasMode)
                    Connection.Send(Get_Gas_Data_Continuous, 0);
                else
                {
                    switch(OpusGasStatus)
                    {
                        case 0:
                            Connection.Send(Get_Gas_Data_Status, 0);
                            break;
                        case 1:
                            Connection.Send(Get_Lo_Gas_Data, 0);
                            break;
                        case 2:
                            Connection.Send(Get_Hi_Gas_Data, 0);
                            break;
                    }
                }
            }
        }

        protected override void OnReceive(object sender, CommEventArg e, byte[] data)
        {
            WorkCount = 0;
            for (; WorkCount < data.Length; WorkCount++)
            {
                string switchstr = State;
                switch (switchstr)
                {
                    case CommState.LENGTH_MSB:
                        State = CommState.LENGTH_LSB;
                        CheckSum = 0;
                        DoneCount = 1;
                        Public_RXBuffer[0] = data[WorkCount];
                        // The length is big-endian, so bytes 0x01 0x2C give 300.
                        RecordLength = data[WorkCount] * 256;
                        continue;
                    case CommState.LENGTH_LSB:
                        State = CommState.WDATA;
                        RecordLength += data[WorkCount];
                        Public_RXBuffer[1] = data[WorkCount];
                        DoneCount = 2;
                        continue;
                    case CommState.WDATA:
                        if (DoneCount < MAXLength)
                        {
                            Public_RXBuffer[DoneCount] = data[WorkCount];
                            CheckSum += data[WorkCount];

                            // The length counts payload bytes only, starting at index 2. With
                            // length 1, the byte at index 2 already makes DoneCount 2 exceed it,
                            // so the next byte is the checksum. The checksum is the sum of the
                            // payload alone; the length bytes are not included.
                            if (DoneCount > RecordLength)
                                State = CommState.WESC;

                            DoneCount++;
                            continue;
                        }
                        else
                        {
                            // Overlong frame: the byte is dropped, the parser resets, and
                            // TimeedOut is cleared so the next tick sends a new request.
                            RecordLength = DoneCount = 0;
                            State = CommState.LENGTH_MSB;
                            TimeedOut = false;
                            continue;
                        }
                    case CommState.WESC:
                        {
                            // A mismatched checksum drops the frame without notice. In either case
                            // the parser resets and TimeedOut clears, so the next tick sends
                            // again.
                            if (data[WorkCount] == CheckSum)
                            {
                                OnOPUSReceive();
                            }

                            DoneCount = 0;
                            State = CommState.LENGTH_MSB;
                            TimeedOut = false;
                        };
                        break;
                }//switch
            }//for
            // Every call reports the message as understood, whatever it contained.
            e.MessageUnderstood = true;
        }

        private void OnOPUSReceive()
        {
            // Frames whose length field is 8 or less are ignored before any flag is read.
            if (RecordLength <= 8)
            {
                return;
            }
            // Byte 7 carries mode flags. Bit 0x04 moves gas polling to status requests, and bit
            // 0x08 moves smoke polling to the average request; the change takes effect from the
            // next tick.
            if ((Public_RXBuffer[7] & 0x4) > 0)
            {
                ContinuousGasMode = false;
            }
            if ((Public_RXBuffer[7] & 0x8) > 0)
            {
                ContinuousSmokeMode = false;
            }

            // Byte 2 is the first payload byte and matches the command byte of the request being
            // answered.
            switch (Public_RXBuffer[2])
            {
                case 0x20:
                    // Status reply: bits 0x04 and 0x08 of byte 9 announce a low and a high result.
                    // A result not yet fetched is requested next, low before high. When nothing is
                    // left, polling returns to continuous mode.
                    if ((Public_RXBuffer[9] & 0x04) > 0 && !Opus_LoGas_Recieved)
                    {
                        OpusGasStatus = 1;
                    }
                    else if ((Public_RXBuffer[9] & 0x08) > 0 && !Opus_HiGas_Recieved)
                    {
                        OpusGasStatus = 2;
                    } else
                    {
                        OpusGasStatus = 0;
                        ContinuousGasMode = true;
                    }
                    break;
                case 0x24:
                    //Read the evaluated RPM, Voltage, HC, CO, CO2 And O2.
                    OPUS_Continuous_Receive(Public_RXBuffer);
                    break;
                case 0x21:
                    // Byte 9 echoes the sub-request, 0x0A for low and 0x0B for high, and that
                    // result is marked fetched before the subclass parses it.
                    if (Public_RXBuffer[9] == 0x0A)
                    {
                        Opus_LoGas_Recieved = true;
                    }
                    if (Public_RXBuffer[9] == 0x0B)
                    {
                        Opus_HiGas_Recieved = true;
                    }
                    OpusGasStatus = 0;
                    ContinuousGasMode = true;
                    OPUS_First_Receive(Public_RXBuffer); 
                    break;
                case 0x94:
                    OPUS_Continuous_Receive(Public_RXBuffer);
                    break;
                case 0x91:
                    {
                        ContinuousSmokeMode = true;
                        OPUS_First_Receive(Public_RXBuffer);
                    }
                    break;
                // Replies of type 0x22 and 0x23 are accepted and have no effect.
                case 0x22:
                    break;
                case 0x23:
                    break;
            }
        }

    }

    /// <summary>
    /// Writes gas readings into the view model. GasViewModel comes from an as-cast, so it is null
    /// when the model is not an IGasViewModel.
    /// </summary>
    internal class CommOpus4050Gas : CommOpus4050
    {
        IGasViewModel GasViewModel;

        public CommOpus4050Gas(IConnectionBase connection, IViewModelBase model) : base (connection, model)
        {
            GasViewModel = model as IGasViewModel;
        }        

        protected override void OPUS_First_Receive(Byte[] data)
        {
            // Reverses bytes 11 to 26 in place in the shared receive buffer. On a little-endian
            // machine this puts the big-endian fields into BitConverter's order and mirrors their
            // positions, so the field read at 25 came from offset 11 and the field read at 11 came
            // from 25.
            Array.Reverse(data, 11, 16);

            // Byte 10 is a per-value validity mask: 0x01 CO, 0x02 CO2, 0x04 HC, 0x08 O2, 0x20
            // speed, 0x80 lambda. A cleared bit stores "0". CO and O2 are hundredths, CO2 is
            // tenths, lambda is thousandths (raw 1020 gives 1.02), and HC and speed are raw.
            // ToString uses the current culture.
            if (data[9] == 0x0A)
            {
                GasViewModel.Emission.IdleCO = ( ((data[10] & 0x01) > 0 ? (Int16)(BitConverter.ToInt16(data, 25)) / 100.0 : 0)).ToString();
                GasViewModel.Emission.IdleCO2 = ( ((data[10] & 0x02) > 0 ? (Int16)(BitConverter.ToInt16(data, 23)) / 10.0 : 0)).ToString();
                GasViewModel.Emission.IdleHC = ( ((data[10] & 0x04) > 0 ? BitConverter.ToInt16(data, 21) : 0)).ToString();
                GasViewModel.Emission.IdleO2 = ( ((data[10] & 0x08) > 0 ? (Int16)(BitConverter.ToInt16(data, 19)) / 100.0 : 0)).ToString();
                GasViewModel.Emission.IdleSpeed = ( ((data[10] & 0x20) > 0 ? BitConverter.ToInt16(data, 15) : 0)).ToString();
                GasViewModel.Emission.IdleLambda = ( ((data[10] & 0x80) > 0 ? (Int16)(BitConverter.ToInt16(data, 11)) / 1000.0 : 0)).ToString();
            }
            else if (data[9] == 0x0B)
            {
                GasViewModel.Emission.IncrCO = ( ((data[10] & 0x01) > 0 ? (Int16)(BitConverter.ToInt16(data, 25)) / 100.0 : 0)).ToString();
                GasViewModel.Emission.IncrCO2 = ( ((data[10] & 0x02) > 0 ? (Int16)(BitConverter.ToInt16(data, 23)) / 10.0 : 0)).ToString();
                GasViewModel.Emission.IncrHC = ( ((data[10] & 0x04) > 0 ? BitConverter.ToInt16(data, 21) : 0)).ToString();
                GasViewModel.Emission.IncrO2 = ( ((data[10] & 0x08) > 0 ? (Int16)(BitConverter.ToInt16(data, 19)) / 100.0 : 0)).ToString();
                GasViewModel.Emission.IncrSpeed = ( ((data[10] & 0x20) > 0 ? BitConverter.ToInt16(data, 15) : 0)).ToString();
                GasViewModel.Emission.IncrLambda = ( ((data[10] & 0x80) > 0 ? (Int16)(BitConverter.ToInt16(data, 11)) / 1000.0 : 0)).ToString();
            }
        }

        protected override void OPUS_Continuous_Receive(Byte[] data)
        {
            // Same scheme as the result reply, shifted two bytes earlier: the block 9 to 24 is
            // reversed and the mask is in byte 8. The values are stored as numbers, not strings.
            Array.Reverse(data, 9, 16);
            GasViewModel.CO = ((data[8] & 0x01) > 0 ? (Int16)(BitConverter.ToInt16(data, 23)) / 100.0 : 0);
            GasViewModel.CO2 = ((data[8] & 0x02) > 0 ? (Int16)(BitConverter.ToInt16(data, 21)) / 10.0 : 0);
            GasViewModel.HC = ((data[8] & 0x04) > 0 ? BitConverter.ToInt16(data, 19) : 0);
            GasViewModel.O2 = ((data[8] & 0x08) > 0 ? (Int16)(BitConverter.ToInt16(data, 17)) / 100.0 : 0);
            GasViewModel.RPM = ((data[8] & 0x20) > 0 ? BitConverter.ToInt16(data, 13) : 0);
            GasViewModel.Lambd = ((data[8] & 0x80) > 0 ? (Int16)(BitConverter.ToInt16(data, 9)) / 1000.0 : 0);
        }
    }
    

    /// <summary>
    /// Writes smoke readings into the view model. SmokeViewModel comes from an as-cast, so it is
    /// null when the model is not an ISmokeViewModel.
    /// </summary>
    internal class CommOpus4050Smoke : CommOpus4050
    {
        ISmokeViewModel SmokeViewModel;

        public CommOpus4050Smoke(IConnectionBase connection, IViewModelBase model) : base(connection, model)
        {
            SmokeViewModel = model as ISmokeViewModel;
        }

        protected override void OPUS_Continuous_Receive(Byte[] data)
        {
            // The mask is in byte 8 and the reversed block covers bytes 9 to 18. The values read
            // at 17, 15 and 13 therefore came from offsets 9, 11 and 13. Opacity is in tenths, K
            // in hundredths and maximum RPM is raw.
            int pos = 8;

            Array.Reverse(data, pos + 1, 10);
            /* -----------------------------------------
                Read the evaluated value Opacity
               ----------------------------------------- */
            if ((data[pos] & 0x01) > 0)
            {
                SmokeViewModel.CurrentTest.Opacity = BitConverter.ToInt16(data, pos + 9) / 10.0;
            }
            /* -----------------------------------------
                Read the evaluated value K
               ----------------------------------------- */
            if ((data[pos] & 0x02) > 0)
            {
                SmokeViewModel.CurrentTest.KValue = BitConverter.ToInt16(data, pos + 7) / 100.0;
            }
            /* -----------------------------------------
                Read the evaluated value Max RPM
               ----------------------------------------- */
            if ((data[pos] & 0x04) > 0)
            {
                SmokeViewModel.CurrentTest.RpmMax = BitConverter.ToInt16(data, pos + 5);
            }

            // Set after every continuous reply, even when no mask bit was set.
            MyVar.DoneManuelAuto.Smoke = true;
        }

        protected override void OPUS_First_Receive(Byte[] data)
        {
            // A new smoke test is added before any value is read, so the averaged values go to
            // whatever CurrentTest is after this call.
            SmokeViewModel.AddNewSmokeTest();

            // Same layout as the continuous reply, shifted by two bytes: the mask is in byte 10,
            // the reversed block covers 11 to 20, and the values are read at 19, 17 and 15.
            int pos = 10;

            Array.Reverse(data, pos + 1, 10);
            //Read the evaluated value Opacity
            if ((data[pos] & 0x01) > 0)
            {
                SmokeViewModel.CurrentTest.Opacity = BitConverter.ToInt16(data, pos + 9) / 10.0;
            }
            //Read the evaluated value K
            if ((data[pos] & 0x02) > 0)
            {
                SmokeViewModel.CurrentTest.KValue = BitConverter.ToInt16(data, pos + 7) / 100.0;
            }
            //Read the evaluated value Max RPM
            if ((data[pos] & 0x04) > 0)
            {
                SmokeViewModel.CurrentTest.RpmMax = BitConverter.ToInt16(data, pos + 5);
            }

            MyVar.DoneManuelAuto.Smoke = true;
        }
    }
}
