/*
 * Decodes framed serial data from a gas analyser into gas view-model values. OnReceive runs a
 * byte-by-byte state machine, and its state lasts between calls, so a frame may arrive split
 * across several reads. Bytes between STX (0x02) and ETX (0x03) are stored in Public_RXBuffer and
 * XOR-summed. At ETX, the two characters before it are compared with the checksum written as text.
 * On a match, OnCommEurogas8020Receive turns fixed buffer fields into HC, CO, CO2, RPM and lambda.
 */
using System;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.ViewModels.Interfaces;

namespace TelroZa.Core.Communication
{
    public class CommEurogas8020 : CommGas
    {
        public CommEurogas8020(IConnectionBase connection, IViewModelBase model) : base(connection, model) { }

        private void TestEG82()
        {
            // Sample frame from STX through ETX, passed to OnReceive with null event arguments.
            byte[] data = new byte[] { 0x02, 0x4D, 0x30, 0x20, 0x20, 0x20, 0x20, 0x30, 0x30, 0x2E, 0x30, 0x20,
                                        0x30, 0x30, 0x2E, 0x30, 0x20, 0x39, 0x2E, 0x30, 0x32, 0x20, 0x30, 0x20,
                                        0x20, 0x20, 0x30, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x30,
                                        0x30, 0x30, 0x2E, 0x30, 0x30, 0x30, 0x2E, 0x20, 0x20, 0x30, 0x20, 0x20,
                                        0x20, 0x20, 0x35, 0x38, 0x03
                                        };
            OnReceive(this, null, data);
        }
        protected override void OnReceive(object sender, CommEventArg e, byte[] data)
        {
            WorkCount = 0;

            while (WorkCount < data.Length)
            {
                switch (State)
                {
                    case "IDLE":
                        // Bytes other than STX are ignored while idle. STX itself is not stored,
                        // so buffer index 0 holds the first byte after it.
                        if (data[WorkCount] == 0x02)
                        {
                            State = "WDATA";
                            CheckSum = 0;
                            DoneCount = 0;
                        }
                        break;
                    case "WDATA":
                        {
                            // A frame that reaches 100 stored bytes without ETX is dropped, and
                            // the byte read at that moment is discarded too.
                            if (DoneCount >= 100)
                            {
                                DoneCount = 0;
                                State = "IDLE";
                            }
                            else
                            {
                                Public_RXBuffer[DoneCount] = data[WorkCount];
                                if (Public_RXBuffer[DoneCount] == 0x03)
                                {
                                    // The running checksum already includes the two checksum
                                    // characters, so XOR-ing them again removes them and leaves
                                    // the XOR of the payload alone.
                                    CheckSum = Convert.ToByte(CheckSum ^ Public_RXBuffer[DoneCount - 1]);
                                    CheckSum = Convert.ToByte(CheckSum ^ Public_RXBuffer[DoneCount - 2]);
                                    byte d1;
                                    byte d2;
                                    // The checksum is compared as two ASCII digits, high nibble
                                    // first; e.g. 0x3A gives d1 = 3 + 0x30 = '3' and d2 = 0x0A +
                                    // 0x37 = 'A'.
                                    d2 = (byte)((CheckSum & 0x0f) + 0x30);
                                    if ((CheckSum & 0x0f) > 9)
                                        d2 = (byte)((CheckSum & 0x0f) + 0x37);
                                    d1 = (byte)(CheckSum / 0x10 + 0x30);
                                    if (Public_RXBuffer[DoneCount - 2] == d1 && Public_RXBuffer[DoneCount - 1] == d2)
                                    {
                                        // data ok should be parse
                                        OnCommEurogas8020Receive(Public_RXBuffer);
                                    }
                                    // The frame ends here whether or not the checksum matched, and
                                    // the next STX starts a new one.
                                    DoneCount = 0;
                                    State = "IDLE";
                                }
                                else
                                {
                                    CheckSum = Convert.ToByte(CheckSum ^ Public_RXBuffer[DoneCount]);
                                    DoneCount++;
                                }
                            }

                        }
                        break;
                    default:
                        break;
                }
                WorkCount++;
            }
            e.MessageUnderstood = true;
        }
        private void OnCommEurogas8020Receive(byte[] data)
        {
            // The Gas flag stays false while values are written and is set back to true in
            // finally, even if a conversion throws.
            MyVar.DoneManuelAuto.Gas = false;
            try
            {
                // Each field is reversed in place in the shared buffer before conversion; offsets
                // count from the first byte after STX.
                Array.Reverse(data, 1, 5);
                GasViewModel.HC = StringLib.ByteArrayToInt(data, 1, 5);
                Array.Reverse(data, 6, 5);
                GasViewModel.CO = StringLib.ByteArrayToDouble(data, 6, 5);
                Array.Reverse(data, 11, 5);
                GasViewModel.CO2 = StringLib.ByteArrayToDouble(data, 11, 5);
                Array.Reverse(data, 25, 4);
                GasViewModel.RPM = StringLib.ByteArrayToInt(data, 25, 4);
                Array.Reverse(data, 34, 5);
                GasViewModel.Lambd = StringLib.ByteArrayToDouble(data, 34, 5);
            }
            finally
            {
                MyVar.DoneManuelAuto.Gas = true;
            }
        }
    }
}
