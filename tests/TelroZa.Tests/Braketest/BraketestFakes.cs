using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TelroZa.Core.AppControl;
using TelroZa.Core.Communication;
using TelroZa.Core.Helpers;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.Settings;
using Xunit;

namespace TelroZa.Tests.Braketest
{
    /// <summary>
    /// What a brake test needs around it: the app control with settings in memory, a dispatcher
    /// that runs at once and a link that reports the station relay's protocol.
    /// </summary>
    internal static class BraketestFakes
    {
        public static CoreControl NewAppControl()
        {
            var appControl = new CoreControl();
            appControl.Settings = new TSettings(new MemorySettings());
            return appControl;
        }

        public class UdpConnection : ConnectionBase
        {
            public UdpConnection()
            {
                Protocol = ConnectionProtocol.UDP;
            }
        }

        /// <summary>
        /// A serial link (Bluetooth) whose received bytes the test hands in and whose sent frames
        /// it reads.
        /// </summary>
        public class SerialLink : BluetoothBase
        {
            public List<byte[]> Sent { get; } = new List<byte[]>();

            public SerialLink() : base("BM TEST-01")
            {
                Connected = true;
            }

            public void Deliver(params byte[] data) => Receive(data);

            public override Task<bool> Send(byte[] data, int messageType = 0, bool descrite = false)
            {
                Sent.Add(data);
                return Task.FromResult(true);
            }
        }
    }
}
