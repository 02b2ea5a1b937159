/*
 * Interprets packets from an X010 brake tester on a direct connection. Each received buffer goes
 * to InterpretData, which reads the packet id at byte 4, acknowledges most packets and routes
 * known ids to the inherited handlers that raise events. The accretionStatus field carries state
 * across packets, so a run of key-data packets is reported as First, then Add, and closed as Last
 * before the test end is signalled. After every packet, known or not, DoneCount is reset and State
 * is set to "IDLE".
 */
using System;
using System.Threading.Tasks;

using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.InspectionTest.Braketest;
using TelroZa.Core.Helpers;

namespace TelroZa.Core.Communication
{
    public class CommX010Direct : CommunicationBrakeTester
    {
        /// <summary>
        /// Starts at First and is set back to First by a Stop packet. An axle key packet moves it
        /// to Add, and a total key packet moves it to Last.
        /// </summary>
        protected DataAccretion accretionStatus = DataAccretion.First;

        public CommX010Direct(BrakeSystemIdentifier brakesystem, IConnectionBase connection)
            : base(brakesystem, connection)
        {
            useLittleEndian = true;
            BrakeSystem = brakesystem;
        }

        /// <summary>
        /// XORs the first len bytes of buf; len 0 gives 0, and len larger than buf.Length throws.
        /// Example: {0x0A, 0x0A, 0x01} gives 0x01.
        /// </summary>
        protected byte irchecksum(int len, byte[] buf)
        {
            int index = 0;
            byte checksum = 0;
            for (; index < len; index++)
            {
                checksum = (byte)(buf[index] ^ checksum);
            }
            return checksum;
        }

        private void DoOnTimerTick(object state)
        {
        }

        private async Task SendX010_NACK(object o, EventArgs e)
        {
            // Differs from the ACK frame only in its fourth byte (6 instead of 5).
            await Send(new byte[] { 10, 10, 1, 6, 1 });
        }

        private async Task SendX010_ACK(object o, EventArgs e)
        {
            await Send(new byte[] { 10, 10, 1, 5, 1 });
        }

        protected override async void OnReceive(object sender, CommEventArg e, byte[] data)
        {
            InterpretData(data);
        }

        protected virtual void InterpretData(byte[] data)
        {
            // The buffer needs at least five bytes, or this index throws.
            int packetId = data[4];
            // Ids 40, 5 and 6 get no acknowledgement; 5 and 6 equal the fourth byte of the ACK and
            // NACK frames this class sends.
            if (packetId != 40 && packetId != 5 && packetId != 6)
            {
                // Not awaited, so interpretation goes on while the ACK is being sent.
                SendX010_ACK(null, null);
            }

            // Ids not defined in X010_Packet are acknowledged above but otherwise ignored.
            if (Enum.IsDefined(typeof(X010_Packet), packetId))
            {
                X010_Packet packet = (X010_Packet)packetId;
                switch (packet)
                {
                    case X010_Packet.Real_Time_data:
                        DoOnRealTimeData(data);
                        break;
                    case X010_Packet.Stop:
                        accretionStatus = DataAccretion.First;
                        break;
                    case X010_Packet.Axle_key_data:
                        DoOnKeyData(data, accretionStatus);
                        accretionStatus = DataAccretion.Add;
                        break;
                    case X010_Packet.Speed_key_data:
                        DoOnData(data);
                        break;
                    case X010_Packet.Total_key_data:
                        // When no axle key packet came first, the total packet is reported twice:
                        // once as First, then as Last. Example: Axle, Axle, Total gives First,
                        // Add, Last; Total alone gives First, Last.
                        if (accretionStatus == DataAccretion.First)
                        {
                            DoOnKeyData(data, accretionStatus);
                        }
                        // Stays Last until a Stop packet arrives; without one, the next axle key
                        // packet is reported as Last.
                        accretionStatus = DataAccretion.Last;
                        DoOnKeyData(data, accretionStatus);
                        DoOnTestEnd();
                        break;
                    case X010_Packet.Config:
                        DoOnConfigData(data);
                        break;
                    case X010_Packet.Print:
                        DoOnPrintData(data, BrakeSystemIdentifier.X010);
                        break;
                    case X010_Packet.Debug:
                        DoOnDebugData(data, BrakeSystemIdentifier.X010);
                        break;
                }
            }

            DoneCount = 0;
            State = "IDLE";
        }
    }
}
