/*
 * Talks to a speed tester over Bluetooth using DLE-framed messages that carry a 16-bit CRC.
 * SendCommand builds a six-byte payload, appends the CRC from the connection's blkcrc, doubles any
 * DLE bytes, and wraps the result in DLE STX … DLE ETX. OnReceive reverses this framing with a
 * local state machine (IDLE, WSTX, WDATA, WESC), checks the trailing CRC, and passes valid frames
 * to DoOnData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Settings;

namespace TelroZa.Core.Communication
{
    public class CommSpeedometerX05 : CommunicationBase, ICommSpeedTester
    {
        /// <summary>
        /// This list is reused by every SendCommand call and cleared at the start of each one.
        /// PutByte only appends to it.
        /// </summary>
        private List<byte> sendDatalist = new List<byte>();

        /// <summary>
        /// No view model is passed to the base constructor, so Model stays null.
        /// </summary>
        public CommSpeedometerX05(IBluetooth connection)
            : base(connection, null)
        {
            connection.OnReceive += OnReceive;
        }

        /// <summary>
        /// Keeps the Bluetooth link open when no data arrives within DataReceiveTimeOut.
        /// </summary>
        protected override void SetConnectionSettings()
        {
            base.Connection.CloseConnectionOnDataTimeout = false;
            base.Connection.DataReceiveTimeOut = 10;
        }

        /// <summary>
        /// The command value goes at index 3. Indexes 4 and 5 are reserved for the CRC.
        /// </summary>
        public void SendCommand(X010_IR command)
        {
            byte[] array = new byte[6]
            {
                1,
                3,
                19,
                (byte)command,
                0,
                0
            };
            // The CRC covers the first four bytes and is stored high byte first. For example,
            // 0x1234 becomes 0x12 followed by 0x34.
            ushort value = (ushort)base.Connection.blkcrc(4, array);
            array[4] = Convert.ToByte(value >> 8);
            array[5] = Convert.ToByte(value & 0xFF);
            sendDatalist.Clear();
            PutByte(16);
            PutByte(2);
            // Byte stuffing: any 16 (DLE) in the payload or CRC is sent twice, so the receiver can
            // tell data apart from the closing DLE ETX. A command value of 16 therefore goes out
            // as 16, 16.
            for (int i = 0; i < 6; i++)
            {
                PutByte(array[i]);
                if (array[i] == 16)
                {
                    PutByte(array[i]);
                }
            }
            PutByte(16);
            PutByte(3);
            byte[] array2 = new byte[sendDatalist.Count()];
            sendDatalist.CopyTo(array2);
            base.Connection.Send(array2, 0, descrite: false);
        }

        private void PutByte(byte b)
        {
            sendDatalist.Add(b);
        }

        /// <summary>
        /// The state and write position are local variables. A frame must therefore arrive complete
        /// within one data array, because anything left partial is dropped when the call returns.
        /// </summary>
        protected override void OnReceive(object sender, CommEventArg e, byte[] data)
        {
            int num = 0;
            int num2 = 0;
            string state = "IDLE";
            int num3 = data.Length;
            if (base.Connection == null)
            {
                return;
            }
            while (num < num3)
            {
                string text = state;
                string text2 = text;
                if (!(text2 == "IDLE"))
                {
                    if (!(text2 == "WSTX"))
                    {
                        if (!(text2 == "WDATA"))
                        {
                            if (text2 == "WESC")
                            {
                                if (data[num] == 3)
                                {
                                    // On DLE ETX, the last two stored bytes are read as a
                                    // big-endian CRC and compared with blkcrc over all bytes
                                    // before them. Frames shorter than two bytes are ignored.
                                    if (num2 >= 2 && (base.Public_RXBuffer[num2 - 2] << 8 | base.Public_RXBuffer[num2 - 1]) == base.Connection.blkcrc(num2 - 2, base.Public_RXBuffer))
                                    {
                                        // The whole 4096-byte buffer is passed, not a trimmed
                                        // copy, so the array length does not mark where the
                                        // payload ends.
                                        DoOnData(base.Public_RXBuffer);
                                    }
                                    state = "IDLE";
                                }
                                else if (data[num] == 16)
                                {
                                    // DLE DLE stores a single literal 16 and returns to data mode.
                                    if (num2 < 4096)
                                    {
                                        base.Public_RXBuffer[num2] = data[num];
                                        num2++;
                                    }
                                    state = "WDATA";
                                }
                                else if (data[num] == 2)
                                {
                                    // DLE STX inside a frame discards what was collected and
                                    // starts a new frame.
                                    num2 = 0;
                                    state = "WDATA";
                                }
                                else
                                {
                                    state = "IDLE";
                                }
                            }
                        }
                        else if (data[num] == 16)
                        {
                            state = "WESC";
                        }
                        else
                        {
                            // Bytes beyond 4096 are dropped silently, but parsing continues until
                            // DLE ETX.
                            if (num2 < 4096)
                            {
                                base.Public_RXBuffer[num2] = data[num];
                                num2++;
                            }
                        }
                    }
                    else if (data[num] == 2)
                    {
                        state = "WDATA";
                        num2 = 0;
                    }
                    else
                    {
                        state = "IDLE";
                    }
                }
                else if (data[num] == 16)
                {
                    state = "WSTX";
                }
                num++;
            }
            e.MessageUnderstood = true;
        }
    }
}
