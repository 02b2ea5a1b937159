using System;
using System.Text;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.InspectionTest.Braketest;
using TelroZa.Core.Settings;

namespace TelroZa.Core.Communication
{
    /// <summary>
    /// The LAN link used while choosing a tester: it takes the answers to ScanForTesters and
    /// reports each through OnTesterIdentification. An answer is a frame of type
    /// X010_Packet.Identification whose data is the serial number (4 bytes, little-endian) and
    /// the tester's IP address as text; without the text the sender's address is used.
    /// </summary>
    public class CommBrakeTesterLAN2 : CommBrakeTesterLAN
    {
        private const int DataStart = 6;

        public event OnTesterIdentificationEventHandler OnTesterIdentification;

        public CommBrakeTesterLAN2(IConnectionUDPLAN connection, INetworkTCP networkDevice, TSettings settings)
            : base(connection, networkDevice, settings)
        {
        }

        protected override void OnReceive(object sender, CommEventArg e, byte[] data)
        {
            if (data.Length >= DataStart + 4 && data[1] == (byte)X010_Packet.Identification)
            {
                TesterIdentification tester = new TesterIdentification
                {
                    SRNo = BitConverter.ToUInt32(data, DataStart),
                    IP = ReadAddress(data, DataStart + 4)
                };
                Remember(tester);
                e.MessageCode = data[1];
                e.MessageUnderstood = true;
                OnTesterIdentification?.Invoke(tester);
                return;
            }
            base.OnReceive(sender, e, data);
        }

        private string ReadAddress(byte[] data, int start)
        {
            StringBuilder builder = new StringBuilder();
            for (int i = start; i < data.Length && data[i] != 0; i++)
            {
                builder.Append((char)data[i]);
            }
            string address = builder.ToString().Trim();
            if (address.Length == 0 && Connection is ConnectionUDPBase udp)
            {
                address = udp.RemoteIP;
            }
            return address;
        }

        /// <summary>
        /// A tester is known by its address: a new answer updates its entry.
        /// </summary>
        private void Remember(TesterIdentification tester)
        {
            lock (IdentifiedTesters)
            {
                foreach (TesterIdentification known in IdentifiedTesters)
                {
                    if (known.IP == tester.IP)
                    {
                        known.Update(tester);
                        return;
                    }
                }
                IdentifiedTesters.Add(new TesterIdentification(tester));
            }
        }
    }
}
