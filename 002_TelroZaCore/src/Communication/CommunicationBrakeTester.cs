/*
 * Base class for brake-tester communication over an IConnectionBase: it sends commands and raises
 * events for real-time, key, guide, config, print and upload data. Subclasses pass received
 * buffers to the Do* methods, which locate or strip the header according to the brake system and
 * protocol before invoking subscribers. Config returned by the OnConfigData subscriber is stored
 * and sets the keep-alive interval. From then on, real-time data triggers a keep-alive command at
 * most once per interval.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TelroZa.Core.InspectionTest.Braketest;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Helpers;

namespace TelroZa.Core.Communication
{
    public class CommunicationBrakeTester : CommunicationBase
    {
        /// <summary>
        /// Stays null until config data arrives, so no keep-alive is sent before then.
        /// </summary>
        private BraketestConfig BTConfig;
        /// <summary>
        /// Set by subclasses; here it only selects the byte order of the X010 print length.
        /// </summary>
        protected bool useLittleEndian = false;

        private ThreadPoolTimerWrapper DataRequestTimer;
        /// <summary>
        /// Seconds between keep-alives; starts at 2 and can only be lowered by config.
        /// </summary>
        private double KeepAliveSignalInterval = DefaultKeepAliveSignalInterval;
        /// <summary>
        /// Set at construction, so the first keep-alive waits at least one interval.
        /// </summary>
        private DateTime lastKeepAliveSent = DateTime.Now;
        /// <summary>
        /// Guards against re-entry: real-time packets that arrive while a previous one is still
        /// being handled are dropped.
        /// </summary>
        private bool HandlerIsActive = false;
        private const double DefaultKeepAliveSignalInterval = 2.0;

        public BrakeSystemIdentifier BrakeSystem;
        public CommunicationBrakeTester(BrakeSystemIdentifier brakesystem, IConnectionBase connection)
            : base(connection, null)
        {
            BrakeSystem = brakesystem;
        }

        /// <summary>
        /// async void, so callers cannot await the send.
        /// </summary>
        public virtual async void SendCommand(byte command, byte param)
        {
            await Connection.SendCommand((byte)BrakeSystem, command,param);
        }

        /// <summary>
        /// Subscriptions go straight to the connection's event, so the handlers are attached to
        /// Connection, not to this object.
        /// </summary>
        public event OnDataPauseEventHandler OnDataPause
        {
            add { Connection.OnDataPause += value; }
            remove { Connection.OnDataPause -= value; }
        }

        /// <summary>
        /// Tango and UDP are reported to real-time subscribers as little-endian.
        /// </summary>
        private bool IsLittleEndian(ConnectionProtocol protocol)
        {
            if (protocol == ConnectionProtocol.Tango || protocol == ConnectionProtocol.UDP)
                return true;
            else
                return false;
        }
        public event OnRealTimeDataEventHandler OnRealTimeData;
        protected virtual void DoOnRealTimeData(byte[] data)
        {
            if (!HandlerIsActive && OnRealTimeData != null && data.Length > 0)
            {
                try
                {
                    // Same length as the input, so after a header is stripped the tail stays zero.
                    // Example: 20 bytes with a 6-byte header gives 14 payload bytes and 6 zeros.
                    byte[] rawdata = new byte[data.Length];

                    HandlerIsActive = true;
                    if (BrakeSystem == BrakeSystemIdentifier.X010)
                    {
                        // Over UDP, an X010 frame with 0x0a 0x0a at offsets 6 and 7 carries a
                        // 12-byte prefix; otherwise the prefix is 6 bytes. The check needs at
                        // least 8 bytes.
                        if (Connection.Protocol == ConnectionProtocol.UDP && data[6] == 0x0a && data[7] == 0x0a)
                        {
                            Array.Copy(data, 12, rawdata, 0, data.Length - 12);
                        }
                        else
                        {
                            Array.Copy(data, 6, rawdata, 0, data.Length - 6);
                        }
                    }
                    else
                    {
                        if (Connection.Protocol == ConnectionProtocol.UDP)
                            Array.Copy(data, 0, rawdata, 0, data.Length);
                        else
                        {
                            // Shifts the payload right by one byte and repeats data[0], so the
                            // last input byte is dropped.
                            rawdata[0] = data[0];
                            Array.Copy(data, 0, rawdata, 1, data.Length - 1);
                        }
                    }

                    OnRealTimeData.Invoke(rawdata,IsLittleEndian(Connection.Protocol));
                    if (BTConfig?.KeepAliveTimeOut > 0)
                    {
                        SendKeepAliveSignal();
                    }
                }
                finally
                {
                    HandlerIsActive = false;
                }
            }
        }


        protected void SendKeepAliveSignal()
        {
            // Example: with a 2 s interval, a packet 1.5 s after the last keep-alive sends
            // nothing, and one 2.1 s after sends one.
            if (lastKeepAliveSent.AddSeconds(KeepAliveSignalInterval) < DateTime.Now)
            {
                // X200 uses its own keep-alive code with parameter 100; every other system uses
                // the X010 code with 0.
                if (BrakeSystem == BrakeSystemIdentifier.X200)
                {
                    SendCommand((byte)X200_IR.CMD_KEEPALIVE, (byte)100);
                }
                else
                {
                    SendCommand(X010_IR.CMD_KEEPALIVE, 0);
                }
                // Stamped when the send starts, because SendCommand is not awaited.
                lastKeepAliveSent = DateTime.Now;
            }
        }

        public event OnUploadDataListEventHandler OnUploadData;

        protected virtual void DoOnUploadData(List<String> data)
        {
            if (OnUploadData != null && data.Count > 0)
            {
                OnUploadData.Invoke(BrakeSystem, data);
            }
        }
        public event OnKeyDataEventHandler OnKeyData;

        protected virtual void DoOnKeyData(byte[] data, DataAccretion status)
        {
            if (OnKeyData != null && data.Length > 0)
            {
                // The payload offset given to subscribers is 5 for non-UDP connections and 6 for
                // UDP.
                if (Connection.Protocol != ConnectionProtocol.UDP)
                    OnKeyData.Invoke(data, 5, status);
                else
                    OnKeyData.Invoke(data, 6, status);
            }
        }

        public event OnGuideDataEventHandler OnGuideData;
        protected virtual void DoOnGuideData(byte[] data)
        {
            if (OnGuideData != null && data.Length > 0)
            {
                OnGuideData.Invoke(data);
            }
        }

        public event OnGuideDataEventHandler OnGuideTextData;
        protected virtual void DoOnGuideTextData(byte[] data)
        {
            if (OnGuideTextData != null && data.Length > 0)
            {
                OnGuideTextData.Invoke(data);
            }
        }
        public event OnConfigEventHandler OnConfigData;
        protected virtual void DoOnConfigData(byte[] data)
        {
            if (OnConfigData != null && data.Length > 0)
            {
                // The subscriber's return value becomes the config; with several subscribers, C#
                // keeps the last one's result.
                BTConfig = OnConfigData.Invoke(data);
                if (BTConfig.KeepAliveTimeOut > 0)
                {
                    // Keeps keep-alives more than twice per timeout, capped at 2 s. Example: a
                    // timeout of 3 gives 3/2.1 ≈ 1.43 s; a timeout of 10 gives 4.76, so 2 is used.
                    KeepAliveSignalInterval = Math.Min(DefaultKeepAliveSignalInterval, BTConfig.KeepAliveTimeOut / 2.1);
                }
            }
        }
        public event OnPrintEventHandler OnPrintData;
        protected virtual void DoOnPrintData(byte[] data, BrakeSystemIdentifier braketester)
        {
            // X010: the payload starts at 6 and its length is in bytes 2–3, in the byte order
            // chosen by useLittleEndian. Others: start 5, length in bytes 1–2, low byte first.
            // Example: little-endian X010 with data[2]=0x10 and data[3]=0 gives length 16 and
            // total 22.
            int start = 0;
            int length = 0;
            if (OnPrintData != null && data.Length > 6)
            {
                if (braketester == BrakeSystemIdentifier.X010)
                {
                    start = 6;
                    if (useLittleEndian)
                        length = data[3] << 8 | data[2];
                    else
                        length = data[2] << 8 | data[3];
                }
                else
                {
                    start = 5;
                    length = data[2] << 8 | data[1];
                }
                int total = start + length;
                if (total > data.Length)
                {
                    // A packet shorter than header plus length is dropped without notice.
                    return;
                }
                byte[] rawdata = new byte[total];
                // The header is kept, so subscribers use start and length to find the text.
                Array.Copy(data, rawdata, total);


                OnPrintData.Invoke(rawdata, start, length);
            }
        }
        protected virtual void DoOnDebugData(byte[] data, BrakeSystemIdentifier braketester)
        {
            int start = 0;
            int length = 0;
            // Runs only when OnPrintData has a subscriber. The X010 length here is always read
            // high byte first, and only the payload is copied.
            if (OnPrintData != null && data.Length > 6)
            {
                if (braketester == BrakeSystemIdentifier.X010)
                {
                    start = 6;
                    length = data[2] << 8 | data[3];
                }
                else
                {
                    start = 5;
                    length = data[2] << 8 | data[1];
                }

                if (start + length > data.Length)
                {
                    return;
                }

                byte[] debugData = new byte[length];
                Array.Copy(data, start, debugData, 0, length);

                MyDebug.Write(StringLib.ByteArrayToReadableString(debugData));
            }
        }
        public virtual void SendCommand(X200_IR command)
        {
            Connection.SendCommand((byte)BrakeSystemIdentifier.X200,(byte)command, 0);
        }

        /// <summary>
        /// irNum is passed as the command parameter.
        /// </summary>
        public virtual void SendCommand(X010_IR command, ushort irNum = 0)
        {
            Connection.SendCommand((byte)BrakeSystemIdentifier.X010, (byte)command, irNum);
        }

        public virtual async Task SetHWAdress(byte address, byte value)
        {
            await Send(new byte[] { 10,10,2,0x5d, address, value});
                
        }

        public virtual void RequestBTConfig()
        {
            // Sends nothing unless a connection exists and reports FCConnected.
            if (Connection != null && Connection.FCConnected)
            {
                Connection.SendRequest(0x18);
            }
        }

        /// <summary>
        /// The base class cannot send config; subclasses override this.
        /// </summary>
        public virtual bool IsAbleToSendConfig()
        {
            return false;
        }

        public virtual bool SendBTConfig(BraketestConfig config) { return false; }

        /// <summary>
        /// Does nothing in the base class.
        /// </summary>
        public virtual void SendTestMap(int axles)
        {
        }

        protected virtual async Task Send(byte[] data)
        {
            // Always sends from offset 0 with the flag false.
            await Connection.Send(data, 0, false);
        }

        /// <summary>
        /// Completes immediately in the base class.
        /// </summary>
        public virtual async Task SendDateTime(DateTime date)
        {
        }
    }

}
