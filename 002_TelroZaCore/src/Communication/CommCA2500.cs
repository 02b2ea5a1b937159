/*
 * Parses framed headlight tester responses that can arrive split over several OnReceive calls.
 * State, DoneCount and Public_RXBuffer persist between calls, so a frame starting with 0x02 is
 * collected byte by byte until 0x03. The frame is then checked against its XOR checksum and handed
 * to ProcessData. ProcessData picks the LightRecord for the lamp code and fills in angles, glare
 * and a pass/fail evaluation from fixed byte positions.
 */
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Models;
using TelroZa.Core.ViewModels.Interfaces;
using System;

namespace TelroZa.Core.Communication
{
    public class CommCA2500 : CommHeadlight
    {
        /// <summary>
        /// Sentinel stored in record fields that the reported lamp type does not measure.
        /// </summary>
        protected const double NaN = -8000;

        public CommCA2500(IConnectionBase connection, IHeadlightViewModel model) : base(connection, model)
        {
        }

        protected override void OnReceive(object sender, CommEventArg e, byte[] data)
        {
            // WorkCount indexes only the current chunk, while DoneCount carries the frame position
            // across chunks.
            WorkCount = 0;
            while (WorkCount < data.Length)
            {
                switch (State)
                {
                    case "IDLE":
                        //Check for start of response
                        if (data[WorkCount] == 0x02)
                        {
                            // The start byte is kept at index 0 because the checksum loop below
                            // includes it.
                            Public_RXBuffer[0] = data[WorkCount];
                            DoneCount = 1;
                            State = "WDATA";
                        }
                        break;
                    case "WDATA":
                        //Find the end
                        if (DoneCount < MAXLength)
                        {
                            // When a frame reaches MAXLength without an end byte, it is dropped
                            // and the overflowing byte is not checked for a new start.
                            Public_RXBuffer[DoneCount] = data[WorkCount];
                            // Check end char
                            if (data[WorkCount] == 0x03)
                            {
                                //Find the checksum of the returned data
                                CheckSum = (byte)0;
                                // XORs every byte from the start byte up to the one before the two
                                // checksum characters that precede 0x03. For DoneCount 10, bytes 0
                                // to 7 are XORed and bytes 8 and 9 are compared.
                                for (int i = 0; i < DoneCount - 2; i++)
                                {
                                    CheckSum ^= Public_RXBuffer[i];
                                }
                                // The checksum travels as two hex text characters, so the computed
                                // byte is formatted as "X2" and compared without regard to case.
                                // On a mismatch the frame is silently discarded.
                                if (string.Compare(CheckSum.ToString("X2"), StringLib.ByteArrayToString(Public_RXBuffer, DoneCount - 2, 2), StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    //Processes the measurement data
                                    ProcessData(Public_RXBuffer);
                                }
                                DoneCount = 0;
                                State = "IDLE";
                            }
                            // After an end byte this leaves DoneCount at 1, which is harmless
                            // because IDLE resets it on the next start byte.
                            DoneCount++;
                        }
                        else
                        {
                            DoneCount = 0;
                            State = "IDLE";
                        }
                        break;
                }
                WorkCount++;
            }
            // Set for every chunk, whether or not a complete or valid frame was found.
            e.MessageUnderstood = true;
        }

        protected LightRecord LightRecordFromDataBit(byte dataBit)
        {
            // Lamp codes are the ASCII digits '1' to '6'. Any other code returns null, and
            // ProcessData then ignores the frame.
            switch (dataBit)
            {
                case 0x31: return LightTypeDict[(byte)LightType.Hb_low];
                case 0x32: return LightTypeDict[(byte)LightType.Hb_high];
                case 0x33: return LightTypeDict[(byte)LightType.Fog_front];
                case 0x34: return LightTypeDict[(byte)LightType.Fog_rear];
                case 0x35: return LightTypeDict[(byte)LightType.Direction_left];
                case 0x36: return LightTypeDict[(byte)LightType.Direction_right];
                default: return null;
            }
        }

        protected void ProcessData(byte[] data)
        {
            // Byte 2 equal to 'N' means the lamp was not selected.
            if (data[0x02] == 0x4E)
            {
                //n= non selected lamp
                return;
            }
            if (StringLib.ByteArrayToString(data, 2, 4) == "----")
            {
                //no Result
                return;
            }
            LightRecord record = LightRecordFromDataBit(data[0x01]);
            if (record == null)
            {
                return;
            }
            record.YawAngle = ArrayToDouble(data, 0x02, 0x04);
            record.PitchAngle = NaN;
            // Bulb type and height group come from the view model, not from the frame, and the
            // height group is one-based.
            record.BulbType = (byte)(HeadlightViewModel.IsHalogenLow ? 0 : 1);
            record.HeightGroup = (byte)(HeadlightViewModel.SelectedIndexHeightLow + 1);
            // Evaluation 0 means the lamp passed.
            record.Evaluation = (byte)((data[6] == 0x47 || data[6] == 0x44) ? 0 : 1);//G or D

            switch (data[0x01])
            {
                case 0x31:
                case 0x32:
                    record.Glare = ArrayToDouble(data, 0x07, 0x03);
                    break;
                case 0x33:
                case 0x34:
                    // Fog lamps carry no yaw angle, so glare starts at offset 4 and the evaluation
                    // letter sits at byte 2 or 3.
                    record.YawAngle = NaN;
                    record.Glare = ArrayToDouble(data, 0x04, 0x03);
                    record.Evaluation = (byte)((data[2] == 0x47 || data[2] == 0x44 || data[3] == 0x47 || data[3] == 0x44) ? 0 : 1);//G or D
                    break;
                case 0x35:
                case 0x36:
                    record.Glare = NaN;
                    break;
                default:
                    break;
            }
        }
    }
}
