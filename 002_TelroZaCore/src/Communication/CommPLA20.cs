/*
 * Parses the shorter headlight reply. Byte 30 must be 'P', otherwise failure is reported. Records
 * are 15 bytes apart, and their count is the ASCII digit at byte 6; each record gets intensity,
 * bulb type, height group and evaluation.
 */
using System;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Models;
using TelroZa.Core.ViewModels.Interfaces;

namespace TelroZa.Core.Communication
{
    public sealed class CommPLA20 : CommPLA1
    {
        public CommPLA20(IConnectionBase connection, IHeadlightViewModel model) : base(connection, model)
        {
        }

        protected override void ProcessData(byte[] data)
        {
            if (data == null || data.Length <= 30 || data[30] != 'P')
            {
                SetSuccess(false);
                return;
            }

            SetSuccess(true);

            // Same old-layout test as the longer reply, here checking bytes 6, 10 and 25.
            var isBitpackedOld = (data[6] == '2' && data[10] == '2' && data[25] == '5');
            
            for (int i = 0; i < Convert.ToUInt32(data[6]) - '0'; i++) {
                var curPos = 15 * i;
                // For the second record (curPos 15), index 36 must exist.
                if (21 + curPos >= data.Length)
                {
                    return;
                }

                var lightRecord = LightRecordFromDataBit(data[10 + curPos], isBitpackedOld);
                
                if (lightRecord == null)
                {
                    return;
                }

                lightRecord.Intensity = ArrayToDouble(data,17 + curPos,5);
                lightRecord.BulbType = Convert.ToByte(HeadlightViewModel.IsHalogenLow ? 0 : 1);
                lightRecord.HeightGroup = Convert.ToByte(HeadlightViewModel.SelectedIndexHeightLow + 1);
                // Evaluation is 0 only when both two-character fields at 12 and 14 read "--".
                lightRecord.Evaluation = Convert.ToByte(StringLib.ByteArrayToString(data,12 + curPos,2) == "--" && StringLib.ByteArrayToString(data,14 + curPos,2) == "--" ? 0 : 1);
            }
        }
    }
}
