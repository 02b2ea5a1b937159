/*
 * Base for the Android network interfaces: it stores the local and remote endpoints, runs the
 * subclass's Connect, tracks the connected state and raises the status-changed and
 * message-received events. Subclasses set the sending and connectionInProgress flags.
 * CloseConnection checks those flags to put off closing sockets while an operation runs, and
 * closeconnection tells that operation to close them itself.
 */
using TelroZa.Core.Communication;
using System;
using System.Net;
using System.Threading.Tasks;
using TelroZa.Shared;


namespace TelroZa.Droid.Communication
{
    internal abstract class NetworkInterfaceDroid: IDisposable
    {
        protected string RemoteHostName;
        protected int RemoteServiceNameOrPort;

        protected string LocalHostName;
        protected int LocalServiceNameOrPort;

        protected bool connectionInProgress;
        protected bool sending;
        protected bool closeconnection;
        int counter;

        bool isconnected;
        public bool IsConnected
        {
            get { return isconnected; }
            // Repeated false writes are counted. The event fires on any change, and also on every
            // fourth false in a row while already disconnected: the counter goes 1, 2, 3, 4 > 3,
            // then resets. Writing true resets the count.
            set 
            {
                if (!value)
                {
                    counter++;
                }
                else
                {
                    counter = 0;
                }
                
                if (value != isconnected || counter > 3)
                {
                    isconnected = value;
                    DoOnConnectionStatusChanged(isconnected);
                    counter = 0;
                }
            }
        }

        //Connect should assign IsConnected with the value it connects successfully
        public abstract Task<bool> Connect();

        public static string GetCurrentIPAddress()
        {
            return "";
        }

        public NetworkInterfaceDroid()
            : base()
        {
            // Runs before anyone can subscribe, so it only raises the counter.
            IsConnected = false;
        }

        public void Dispose()
        {
            CloseConnection();
        }

        public void CloseConnection()
        {
            closeconnection = true;
            IsConnected = false;

            // If a send or connect is running, the sockets stay open, and closeconnection lets
            // that operation close them when it ends.
            if (!sending && !connectionInProgress)
            {
                DisposeSockets();
            }
        }

        protected virtual void DisposeSockets()
        {
        }


		/// <summary>
		/// Any exception from the subclass Connect is swallowed and reported as IsConnected false.
		/// </summary>
		public virtual async Task Connect(string localHostName, int localServiceNameOrPort, string remoteHostName, int remoteServiceNameOrPort)
        {
            try
            {
                // A null local host falls back to this fixed address. The subclasses shown bind to
                // IPAddress.Any and do not read it.
                LocalHostName = localHostName ?? "127.0.0.0";
                LocalServiceNameOrPort = localServiceNameOrPort;

                RemoteHostName = remoteHostName;
                RemoteServiceNameOrPort = remoteServiceNameOrPort;

                IsConnected = await Connect();
            }
            catch
			{
				IsConnected = false;
			}
		}

        public event OnConnectionStatusChangedEventHandler OnConnectionStatusChanged;
        void DoOnConnectionStatusChanged(bool connectionStatus)
        {
            OnConnectionStatusChanged?.Invoke(connectionStatus);
        }

        public event EventHandler<MessageReceivedEventArgs> MessageReceived;
        protected void ParseMessageReceived(byte[] data, int length)
        {
            if (MessageReceived != null)
            {
                IPEndPoint remoteIPEndpoint = new IPEndPoint(IPAddress.Any, LocalServiceNameOrPort);

                MessageReceivedEventArgs args = new MessageReceivedEventArgs();
                
                args.Message = new Message() { Data = data, Size = length };

                args.RemoteHostName = remoteIPEndpoint.Address.ToString();
                args.RemotePort = remoteIPEndpoint.Port.ToString();
                
                // Handlers run synchronously on the thread that received the data, and they get
                // the caller's buffer itself.
                MessageReceived(this, args);
            }
        }
    }
}
