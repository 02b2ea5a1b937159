using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Helpers;
using TelroZa.Core.InspectionTest;

namespace TelroZa.Core.Communication
{
    /// <summary>
    /// A serial link to one named device (Bluetooth SPP, or a service that delivers data itself).
    /// The transport subclass opens the link in Connect(name), calls ConnectedNow and then
    /// ListenForIncomingMessages, and reads through GetMessage. Every reply reaches the OnReceive
    /// handlers as one chunk: bytes are gathered until the link stays quiet for MessageGap.
    /// </summary>
    public abstract class BluetoothBase : ConnectionBase, IBluetooth
    {
        /// <summary>
        /// Quiet time that ends a reply.
        /// </summary>
        protected static readonly TimeSpan MessageGap = TimeSpan.FromMilliseconds(50);

        /// <summary>
        /// Bytes asked for per read; a read returns what is there, up to this.
        /// </summary>
        protected const uint ReadBufferSize = 1024;

        /// <summary>
        /// A chunk this long is handed on even if the data keeps coming.
        /// </summary>
        protected const int MaxChunkLength = 4096;

        /// <summary>
        /// Reads in progress without success; the transport counts it.
        /// </summary>
        protected int connectionAttempt;

        private bool connecting;
        private int listenGeneration;

        /// <summary>
        /// Serialises writes and closing of the link.
        /// </summary>
        protected AsyncLock CriticalLock { get; } = new AsyncLock();

        public string DeviceName { get; set; }

        /// <summary>
        /// Whether the device (and its radio) is usable.
        /// </summary>
        public bool Active { get; protected set; }

        /// <summary>
        /// Off for links whose data is pushed by a service (AutoLight): ConnectedNow then does not
        /// start the data request timer.
        /// </summary>
        public bool UseRequestTimer { get; set; } = true;

        protected BluetoothBase(string deviceName)
        {
            DeviceName = deviceName;
            Protocol = ConnectionProtocol.Bluetooth;
            Disposable = true;
        }

        public IBluetooth Initialize(string devicename)
        {
            DeviceName = devicename;
            return this;
        }

        protected override string LogSystemType => DeviceName;

        #region Connect

        /// <summary>
        /// Connects to DeviceName through Connect(name). A subclass's Connect(name) may call back
        /// into Connect() first (ConnAutoLight does); that inner call only records the intention.
        /// </summary>
        public override Task<bool> Connect()
        {
            return ConnectOnce(DeviceName ?? string.Empty);
        }

        /// <summary>
        /// The serial-port profile connection used to configure the device; it is the ordinary
        /// connection to the named device.
        /// </summary>
        public virtual Task<bool> ConnectSPP(string name = "")
        {
            return ConnectOnce(name ?? string.Empty);
        }

        private async Task<bool> ConnectOnce(string name)
        {
            if (connecting)
            {
                return await base.Connect();
            }
            connecting = true;
            try
            {
                return await Connect(name);
            }
            finally
            {
                connecting = false;
            }
        }

        /// <summary>
        /// The base part of a connect: takes the name (an empty name keeps DeviceName) and records
        /// the wish to be connected. The transport overrides this, calls it and opens the link.
        /// </summary>
        public virtual async Task<bool> Connect(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                DeviceName = name;
            }
            return await base.Connect();
        }

        /// <summary>
        /// The link is up: marks it connected and active and starts the data request timer
        /// unless the link does not use it.
        /// </summary>
        protected void ConnectedNow()
        {
            connectionAttempt = 0;
            ConnectTime = DateTime.Now;
            Connected = true;
            Active = true;
            if (UseRequestTimer)
            {
                DataRequestTimer?.Start();
            }
        }

        /// <summary>
        /// The transport reports the state of the link: the intention that follows from it and
        /// whether the device is reachable. A change of the latter raises
        /// OnConnectionStatusChanged.
        /// </summary>
        protected void SetConnectionStatus(ConnectIntention intention, bool connected)
        {
            Intention = intention;
            Connected = connected;
            FCConnected = connected;
        }

        public override void Disconnect()
        {
            Intention = ConnectIntention.Disconnect;
            // Ends the listening loop of the current connection.
            System.Threading.Interlocked.Increment(ref listenGeneration);
            base.Disconnect();
            CloseConnection();
        }

        #endregion

        #region Receive

        /// <summary>
        /// Reads the link in the background while it is connected and hands each reply on as one
        /// chunk. Calling it again replaces the running loop.
        /// </summary>
        protected void ListenForIncomingMessages()
        {
            int generation = System.Threading.Interlocked.Increment(ref listenGeneration);
            Task.Run(() => Listen(generation));
        }

        private bool Listening(int generation)
        {
            return generation == listenGeneration && Connected && Intention != ConnectIntention.Disconnect;
        }

        private async Task Listen(int generation)
        {
            List<byte> chunk = new List<byte>();
            Task<byte[]> pending = null;

            while (Listening(generation))
            {
                if (pending == null)
                {
                    pending = GetMessage(ReadBufferSize);
                }

                // With a reply begun, a read that does not complete within the gap ends it.
                if (chunk.Count > 0 && await Task.WhenAny(pending, Task.Delay(MessageGap)) != pending)
                {
                    Deliver(chunk);
                    continue;
                }

                byte[] data;
                try
                {
                    data = await pending;
                }
                catch (Exception)
                {
                    data = new byte[0];
                }
                pending = null;

                if (data.Length == 0)
                {
                    // A failed or empty read ends the reply; the pause keeps an ended stream from
                    // being read in a tight loop.
                    Deliver(chunk);
                    await Task.Delay(MessageGap);
                    continue;
                }

                chunk.AddRange(data);
                if (chunk.Count >= MaxChunkLength)
                {
                    Deliver(chunk);
                }
            }

            if (generation == listenGeneration)
            {
                Deliver(chunk);
            }
        }

        private void Deliver(List<byte> chunk)
        {
            if (chunk.Count == 0)
            {
                return;
            }
            byte[] message = chunk.ToArray();
            chunk.Clear();
            try
            {
                Receive(message);
            }
            catch (Exception ex)
            {
                MyDebug.Write("Receive", ex.Message);
            }
        }

        /// <summary>
        /// Reads up to bufferSize bytes from the link. The base has no transport and reads nothing.
        /// </summary>
        protected virtual Task<byte[]> GetMessage(uint bufferSize = 1)
        {
            return Task.FromResult(new byte[0]);
        }

        #endregion

        #region Send

        /// <summary>
        /// The int goes out as its 4 bytes (BitConverter order).
        /// </summary>
        public virtual void Send(int message)
        {
            Send(BitConverter.GetBytes(message), 0, false);
        }

        #endregion

        #region Devices

        /// <summary>
        /// Names of the devices this link can reach. The base knows none.
        /// </summary>
        public virtual Task<IEnumerable<string>> RetrieveAvailableDeviceNames(bool useBmFilter)
        {
            return Task.FromResult<IEnumerable<string>>(new List<string>());
        }

        /// <summary>
        /// Known testers among the reachable devices that can do the test. The base knows none.
        /// </summary>
        public virtual Task<List<InspectionTester>> RetrieveAvailableDevices(TestType testType)
        {
            return Task.FromResult(new List<InspectionTester>());
        }

        #endregion

        #region Log

        public Task Log(CommunicationDirection direction, string message)
        {
            return Log(direction, Encoding.ASCII.GetBytes(message));
        }

        public Task Log(CommunicationDirection direction, int message)
        {
            return Log(direction, BitConverter.GetBytes(message));
        }

        #endregion
    }
}
