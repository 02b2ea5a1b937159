/*
 * Receives serial frames from a headlight tester, answers each with an ACK or NACK reply, and
 * hands each checksum-valid frame to a subclass through ProcessData. OnReceive runs a
 * byte-at-a-time state machine (IDLE, WDATA, WESC). Its position, running XOR checksum, expected
 * length and current state live in fields inherited from CommunicationBase, so a frame split
 * across several receive calls is resumed where it stopped. The four characters after STX set
 * PLA_TYPE. PLA_TYPE then selects the rule for the frame length and which reply array is sent.
 * LightRecordFromDataBit and SetSuccess give subclasses access to the inherited LightTypeDict
 * entries.
 */
using System;
using System.Collections.Generic;
using TelroZa.Core.Helpers;
using TelroZa.Core.Models;
using TelroZa.Core.Settings;
using TelroZa.Core.ViewModels.Interfaces;

namespace TelroZa.Core.Communication
{
    public abstract class CommPLA1 : CommHeadlight
    {
        /// <summary>
        /// These four values are the possible PLA_TYPE values: 0 when bytes 1–4 of a frame match
        /// none of the three texts, and 1, 2 and 3 for "RSPS", "RIPS" and "RHPS".
        /// </summary>
        protected const byte LM20 = 0;

        protected const byte RSPS = 1;

        protected const byte RIPS = 2;

        protected const byte RHPS = 3;

        /// <summary>
        /// PLA_TYPE is assigned when byte 5 of a frame arrives. Both the length rule and the reply
        /// choice read it, and it keeps its value until byte 5 of the next frame.
        /// </summary>
        protected byte PLA_TYPE;

        /// <summary>
        /// Each reply array starts with STX (2) and ends with ETX (3). The ACK and NACK variants
        /// for a type differ only at index 5, which holds 6 (ACK) or 21 (NACK).
        /// </summary>
        protected byte[] RSPA_Response_ACK = new byte[]
        {
            2,
            82,
            83,
            80,
            65,
            6,
            3
        };

        protected byte[] RSPA_Response_NACK = new byte[]
        {
            2,
            82,
            83,
            80,
            65,
            21,
            3
        };

        protected byte[] RIPA_Response_ACK = new byte[]
        {
            2,
            82,
            73,
            80,
            65,
            6,
            3
        };

        protected byte[] RIPA_Response_NACK = new byte[]
        {
            2,
            82,
            73,
            80,
            65,
            21,
            3
        };

        protected byte[] RHPA_Response_ACK = new byte[]
        {
            2,
            82,
            72,
            80,
            65,
            6,
            3
        };

        protected byte[] RHPA_Response_NACK = new byte[]
        {
            2,
            82,
            72,
            80,
            65,
            21,
            3
        };

        /// <summary>
        /// Maps an ASCII digit from '1' to '6' (49–54) to a LightTypeDict key. For example, '4'
        /// (52) selects key 4 and '3' (51) selects key 5.
        /// </summary>
        protected LightRecord LightRecordFromDataBit(int dataBit, bool SecondaryHigh)
        {
            switch (dataBit)
            {
                case 49:
                    return LightTypeDict[3];
                case 50:
                    // Only digits '2' and '5' depend on SecondaryHigh: '2' gives key 7 instead of
                    // 1, and '5' gives key 8 instead of 2.
                    return LightTypeDict[SecondaryHigh ? (byte)7 : (byte)1];
                case 51:
                    return LightTypeDict[5];
                case 52:
                    return LightTypeDict[4];
                case 53:
                    return LightTypeDict[SecondaryHigh ? (byte)8 : (byte)2];
                case 54:
                    return LightTypeDict[6];
                // Any byte outside '1'–'6' returns null, so callers must check the result before
                // using it.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Sets Evaluation on every dictionary entry at once: 0 for success and 1 for failure.
        /// </summary>
        protected void SetSuccess(bool success)
        {
            foreach (KeyValuePair<byte, LightRecord> item in LightTypeDict)
            {
                item.Value.Evaluation = (byte)((!success) ? 1 : 0);
            }
        }

        /// <summary>
        /// Receives a fresh array that holds the whole frame from STX at index 0 through ETX. It is
        /// called only when the checksum byte matched.
        /// </summary>
        protected abstract void ProcessData(byte[] data);

        /// <summary>
        /// The loop uses base.WorkCount as its index, but only DoneCount, CheckSum, RecordLength
        /// and State carry over between calls. Bytes that arrive in IDLE and are not STX are
        /// discarded.
        /// </summary>
        protected override void OnReceive(object sender, CommEventArg e, byte[] data)
        {
            for (base.WorkCount = 0; base.WorkCount < data.Length; base.WorkCount++)
            {
                string state = base.State;
                string text = state;
                if (!(text == "IDLE"))
                {
                    if (!(text == "WDATA"))
                    {
                        if (text == "WESC")
                        {
                            // This guards Public_RXBuffer (4096 bytes). A frame that reaches the
                            // limit without ETX is dropped and parsing waits for the next STX.
                            if (base.DoneCount >= 4096)
                            {
                                base.DoneCount = 0;
                                base.State = "IDLE";
                                continue;
                            }
                            base.Public_RXBuffer[base.DoneCount] = data[base.WorkCount];
                            // In WESC, bytes are stored but not added to CheckSum. The first ETX
                            // ends the frame, and the byte just before it is compared with the XOR
                            // accumulated during WDATA.
                            if (base.Public_RXBuffer[base.DoneCount] == 3)
                            {
                                if (base.Public_RXBuffer[base.DoneCount - 1] == base.CheckSum)
                                {
                                    OnACKCHR_Write();
                                    // The assembled frame from STX to ETX is copied out of
                                    // Public_RXBuffer and handed on, so a frame split over
                                    // several calls reaches ProcessData whole.
                                    byte[] frame = new byte[base.DoneCount + 1];
                                    Array.Copy(base.Public_RXBuffer, frame, frame.Length);
                                    ProcessData(frame);
                                }
                                else
                                {
                                    OnNACKCHR_Write();
                                }
                                // The frame is closed whether it passed or failed. The DoneCount++
                                // that follows leaves DoneCount at 1, which does no harm because
                                // the next STX sets it to 1 again.
                                base.DoneCount = 0;
                                base.State = "IDLE";
                            }
                            base.DoneCount++;
                        }
                    }
                    else if (base.DoneCount >= 4096)
                    {
                        base.DoneCount = 0;
                        base.State = "IDLE";
                        continue;
                    }
                    else
                    {
                        base.Public_RXBuffer[base.DoneCount] = data[base.WorkCount];
                        // Every WDATA byte is XORed into CheckSum, including the byte at index
                        // RecordLength that triggers the switch to WESC.
                        base.CheckSum = Convert.ToByte(base.CheckSum ^ data[base.WorkCount]);
                        // At index 5, bytes 1–4 are complete, so they are read as text
                        // (upper-cased) to set PLA_TYPE before the length byte is reached.
                        if (base.DoneCount == 5)
                        {
                            string text2 = StringLib.ByteArrayToString(base.Public_RXBuffer, 1, 4).ToUpper();
                            string text3 = text2;
                            if (!(text3 == "RSPS"))
                            {
                                if (!(text3 == "RIPS"))
                                {
                                    if (!(text3 == "RHPS"))
                                    {
                                        PLA_TYPE = 0;
                                    }
                                    else
                                    {
                                        PLA_TYPE = 3;
                                    }
                                }
                                else
                                {
                                    PLA_TYPE = 2;
                                }
                            }
                            else
                            {
                                PLA_TYPE = 1;
                            }
                        }
                        if (base.DoneCount == 6 && PLA_TYPE == 0)
                        {
                            // For type 0, byte 6 is an ASCII digit that counts 15-byte records.
                            // For example, '2' (50) gives 9 + 2·15 = 39.
                            base.RecordLength = 9 + (base.Public_RXBuffer[6] - 48) * 15;
                        }
                        if (base.DoneCount == 28 && PLA_TYPE == 1)
                        {
                            // For types 1–3, the count digit sits at byte 28. For example, '3' in
                            // an RSPS frame gives 31 + 3·36 = 139, and the same digit gives 157
                            // for RIPS (×42) and 172 for RHPS (×47).
                            base.RecordLength = 31 + (base.Public_RXBuffer[28] - 48) * 36;
                        }
                        if (base.DoneCount == 28 && PLA_TYPE == 2)
                        {
                            base.RecordLength = 31 + (base.Public_RXBuffer[28] - 48) * 42;
                        }
                        if (base.DoneCount == 28 && PLA_TYPE == 3)
                        {
                            base.RecordLength = 31 + (base.Public_RXBuffer[28] - 48) * 47;
                        }
                        // Once the byte at the computed length is stored, the parser stops
                        // accumulating the checksum and waits for ETX.
                        if (base.DoneCount == base.RecordLength)
                        {
                            base.State = "WESC";
                        }
                        // If no length has been set by byte 29, the frame is abandoned.
                        // RecordLength stays 0 when a type 1–3 count digit is '0', because 31 + 0
                        // is then reached at index 31 instead.
                        if (base.RecordLength == 0 && base.DoneCount > 28)
                        {
                            base.State = "IDLE";
                        }
                        base.DoneCount++;
                    }
                }
                else if (data[base.WorkCount] == 2)
                {
                    // STX restarts the frame even if the previous one was incomplete.
                    base.State = "WDATA";
                    // RecordLength and CheckSum are reset per frame, and CheckSum then absorbs the
                    // STX byte itself.
                    RecordLength = (CheckSum = 0);
                    base.DoneCount = 1;
                    base.CheckSum = Convert.ToByte(base.CheckSum ^ data[base.WorkCount]);
                    base.Public_RXBuffer[0] = 2;
                }
            }
            // Every call reports the message as understood, whatever state parsing ends in.
            e.MessageUnderstood = true;
        }

        /// <summary>
        /// Sends the positive reply that matches PLA_TYPE. Type 0 gets the single ACK byte 6
        /// instead of a framed reply. Any send exception is swallowed, so a failed reply does not
        /// stop ProcessData from running afterward.
        /// </summary>
        private void OnACKCHR_Write()
        {
            try
            {
                switch (PLA_TYPE)
                {
                    case 0:
                        base.Connection.Send(new byte[]
                        {
                            6
                        }, 0, descrite: false);
                        break;
                    case 1:
                        base.Connection.Send(RSPA_Response_ACK, 0, descrite: false);
                        break;
                    case 2:
                        base.Connection.Send(RIPA_Response_ACK, 0, descrite: false);
                        break;
                    case 3:
                        base.Connection.Send(RHPA_Response_ACK, 0, descrite: false);
                        break;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sends the negative reply for a checksum mismatch, chosen by PLA_TYPE in the same way.
        /// Send exceptions are swallowed here as well.
        /// </summary>
        private void OnNACKCHR_Write()
        {
            try
            {
                switch (PLA_TYPE)
                {
                    case 0:
                        base.Connection.Send(new byte[]
                        {
                            6
                        }, 0, descrite: false);
                        break;
                    case 1:
                        base.Connection.Send(RSPA_Response_NACK, 0, descrite: false);
                        break;
                    case 2:
                        base.Connection.Send(RIPA_Response_NACK, 0, descrite: false);
                        break;
                    case 3:
                        base.Connection.Send(RHPA_Response_NACK, 0, descrite: false);
                        break;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// All setup, including receive-handler wiring, is done by the base constructors.
        /// </summary>
        public CommPLA1(Interfaces.IConnectionBase connection, IHeadlightViewModel model)
            : base(connection, model)
        {
        }      
    }
}
