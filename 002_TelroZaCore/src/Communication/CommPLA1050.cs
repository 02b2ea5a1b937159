/*
 * Turns a headlight tester reply into light records. The tag at offset 1 picks the record layout:
 * "RSPS" gives 36-byte records, "RIPS" gives 42-byte records with intensity, and any other tag
 * gives 47-byte records with intensity and height. The record count is the ASCII digit at byte 28.
 * For each record, the base LightRecordFromDataBit picks the target record from its data byte,
 * fixed-width numeric fields are parsed, and bulb type and height group are taken from the
 * headlight view model.
 */
using System;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Models;
using TelroZa.Core.ViewModels.Interfaces;

namespace TelroZa.Core.Communication
{
    public sealed class CommPLA1050 : CommPLA1
    {
        public CommPLA1050(IConnectionBase connection, IHeadlightViewModel model) : base(connection, model)
        {
        }

        protected override void ProcessData(byte[] data)
        {
            byte dataLen = 0;
            byte colorPos;
            bool isIR = false;
            bool isRI = false;
            // Packets of 32 bytes or fewer are dropped without touching any record.
            if (data == null || data.Length <= 32)
            {
                return;
            }

            if (StringLib.ByteArrayToString(data, 1, 4) == "RSPS")
            {
                dataLen = 36;
                colorPos = 62;
            }
            else if (StringLib.ByteArrayToString(data, 1, 4) == "RIPS")
            {
                isIR = true;
                dataLen = 42;
                colorPos = 68;
            }
            else
            {
                isIR = true;
                isRI = true;
                dataLen = 47;
                colorPos = 73;
            }

            if (dataLen == 0)
            {
                return;
            }

            // The old bit-packed layout needs a count of '2', a first data byte of '2' and a '5'
            // right after the first record. For "RSPS" that is data[68], and the length test keeps
            // that index in range.
            var isBitpackedOld = (data[28] == '2' && data[32] == '2' && 32 + dataLen < data.Length && data[32 + dataLen] == '5');
            
            // The ASCII count digit minus '0' gives the number of records, so '2' means two.
            for (int i = 0; i < Convert.ToUInt32(data[28]) - '0'; i++) {
                var curPos = dataLen * i;
                // Processing stops at the first record whose evaluation byte falls past the end.
                // The second "RSPS" record needs index 62+36=98 to exist.
                if (colorPos + curPos >= data.Length)
                {
                    return;
                }

                // A null result ends processing for the rest of the packet.
                var lightRecord = LightRecordFromDataBit(data[32 + curPos], isBitpackedOld);
                
                if (lightRecord == null)
                {
                    return;
                }
                
                if (isIR)
                {
                    lightRecord.Intensity = ArrayToDouble(data, 62 + curPos, 5);
                }
                if (isRI)
                {
                    lightRecord.Height = ArrayToDouble(data, 68 + curPos, 5);
                }
                
                lightRecord.PreAimX = ArrayToDouble(data, 34 + curPos, 6);
                lightRecord.PreAimY = ArrayToDouble(data, 41 + curPos, 6);
                // Yaw and pitch are stored at ten times the parsed value.
                lightRecord.YawAngle = ArrayToDouble(data, 48 + curPos, 6) * 10;
                lightRecord.PitchAngle = ArrayToDouble(data, 55 + curPos, 6) * 10;
                
                lightRecord.BulbType = Convert.ToByte(HeadlightViewModel.IsHalogenLow ? 0 : 1);
                lightRecord.HeightGroup = Convert.ToByte(HeadlightViewModel.SelectedIndexHeightLow + 1);
                // An 'F' at the evaluation position gives 0; any other byte gives 1.
                lightRecord.Evaluation = Convert.ToByte(data[colorPos + curPos] == 'F' ? 0 : 1);
                MyVar.DoneManuelAuto.Light = true;
            }
        }
    }
}
