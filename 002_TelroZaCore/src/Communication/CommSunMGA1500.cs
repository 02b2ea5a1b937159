/*
 * Reads framed gas analyser records byte by byte with a two-state machine. It keeps State,
 * WorkCount, DoneCount and CheckSum in fields, so a frame can span several receive calls. After an
 * STX byte (2) it buffers up to 47 bytes and XORs the first 44. When byte 46 is ETX (3), it
 * compares the two bytes before it with the checksum written as two characters. On a match,
 * OnMGA1Receive reads the gas values into the view model.
 */
using System;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.ViewModels.Interfaces;

namespace TelroZa.Core.Communication
{
    internal class CommSunMGA1500 : CommGas
    {
        public CommSunMGA1500(IConnectionBase connection, IViewModelBase model) : base(connection, model)
        {
        }

        protected override void OnReceive(object sender, CommEventArg e, byte[] data)
        {
            for (WorkCount = 0; WorkCount < data.Length; WorkCount++)
            {
                switch (State)
                {
                    case "IDLE":  // wait for SOM
                        if (data[WorkCount] == 2)  // beginning of MGA1 record
                        {
                            State = "WDATA";
                            CheckSum = 0;
                            DoneCount = 0;
                        }

                        break;
                    case "WDATA": {
                        if (DoneCount < 47) {
                            // put data bytes into buffer
                            Public_RXBuffer[DoneCount] = data[WorkCount];
                            // checksum bytes 0 to 43
                            if (DoneCount < 44)
                            {
                                CheckSum = Convert.ToByte(CheckSum ^ Public_RXBuffer[DoneCount]);
                            }

                            // check for EOM
                            if (Public_RXBuffer[DoneCount] == 3 && DoneCount == 46) {
                                // verify checksum
                                var checksumHigh = (byte) (CheckSum / 16 + 48);
                                byte checksumLow;
                                // The low nibble becomes a hex character. For a CheckSum of 0x3B,
                                // the high byte is '3' and the low byte is 11+55=66, 'B'.
                                if ((CheckSum & 0xF) > 9)
                                {
                                    checksumLow = (byte) ((CheckSum & 0xF) + 55);
                                }
                                else
                                {
                                    checksumLow = (byte) ((CheckSum & 0xF) + 48);
                                }

                                // The checksum characters sit at buffer positions 44 and 45.
                                if (Public_RXBuffer[DoneCount - 2] == checksumHigh && Public_RXBuffer[DoneCount - 1] == checksumLow)
                                {
                                    OnMGA1Receive(Public_RXBuffer);
                                    e.MessageUnderstood = true;
                                }

                                DoneCount = 0;
                                State = "IDLE";
                            }

                            DoneCount++;
                        } else {
                            // If byte 46 is not ETX, DoneCount reaches 47 and the next byte drops
                            // the partial frame.
                            DoneCount = 0;
                            State = "IDLE";
                        }

                        break;
                    }
                }
            }
            // The event is marked understood after every chunk, whether or not a frame completed.
            e.MessageUnderstood = true;
        }

        /// <summary>
        /// Reverses each numeric field in place before parsing it, so the shared buffer is changed.
        /// Fields: HC at 1 (5 bytes), CO at 6, CO2 at 11, RPM at 25 (4 bytes) and lambda at 34. The
        /// Gas flag stays false during the update and is set true in finally, even if parsing
        /// throws.
        /// </summary>
        void OnMGA1Receive(byte[] data)
        {
            MyVar.DoneManuelAuto.Gas = false;
            try
            {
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
