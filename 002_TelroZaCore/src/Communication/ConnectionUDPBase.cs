/*
 * Implements a framed, acknowledged packet protocol over a UDP link. Each outgoing packet gets a
 * header (system type, packet type, 16-bit run number, length) and a CRC, and is then wrapped in
 * DLE STX … DLE ETX with every inner DLE doubled. Packets sent with waitForAck join ArrayBuffer,
 * and the head of that queue stays in flight (Busy set, TimeOutTimer running) until a Done or Nack
 * from the peer moves the queue on. Incoming bytes pass through Receivemessage, a state machine
 * that unescapes frames, checks their CRC, answers with ACK or NACK and hands new frames to
 * ReceiveDone and then Receive. The run number is loaded from settings on construction and written
 * back on Disconnect.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.AppControl.Interfaces;
using System.Linq;
using TelroZa.Core.Settings;
using TelroZa.Core.AppControl;
using System.Runtime.InteropServices;

namespace TelroZa.Core.Communication
{
    /// <summary>
    /// Sending and receiving share runNum, the ArrayBuffer queue, Busy and TimeOutTimer, so the
    /// receive path decides when queued sends go out.
    /// </summary>
    public class ConnectionUDPBase : ConnectionBase, IConnectionUDP
    {
        /// <summary>
        /// Transport used for every send, connect and close; GetConnected and RemoteIP fall back to
        /// false and null when it is not set.
        /// </summary>
        protected INetworkUDP networkUDP;

        /// <summary>
        /// Run number the next numbered frame will carry; the frame builder increments the backing
        /// field after writing it.
        /// </summary>
        public uint RunNum { get { return runNum; } }

        private const byte Check_Connected = 4;
        /// <summary>
        /// A frame opens with DLE STX and closes with DLE ETX, and any DLE inside it is sent twice.
        /// </summary>
        private const byte DLE = 0x10;
        private const byte STX = 0x02;
        private const byte ETX = 0x03;
        /// <summary>
        /// Size of UDP_buffer; an incoming frame that would exceed it is dropped.
        /// </summary>
        private const int MAX_BUF_LENGHT = 0x8000;
        /// <summary>
        /// Static, so it is shared by all instances; Acknowledge and SendRequest(byte) use it,
        /// while the other sends use the literal 200.
        /// </summary>
        public static byte BrakeSystem = 200;

        //The byte[] for ACK,NACK,BUFFERSIZE
        private byte[] ACK = { 0x06 };
        private byte[] NACK = { 0x0F };
        /// <summary>
        /// Holds the current incoming frame after DLE unescaping, including its two trailing CRC
        /// bytes; DoneCount is its fill level.
        /// </summary>
        private byte[] UDP_buffer = new byte[MAX_BUF_LENGHT];       // Temporary buffer to handel DLE characters in the stream

        private int DoneCount;                                    // Counter to count nr of byte received
        private byte[] ReceiveData;                                // Buffer used by the class for receiving data
        
        //Protocol related
        private int counter = -1;                                       //Protocol sequence control
        /// <summary>
        /// Run number of the last frame passed to ReceiveDone; -1 never matches a 16-bit value, so
        /// the first frame is always processed, and a repeat of the same number is acknowledged but
        /// not processed again.
        /// </summary>
        private int LastRunNum = -1;                                    //Protocol handel receiver lost ack on receiver, resent protection
        /// <summary>
        /// Run number found at the queue head by the last NewUDPData call; ReceiveDone compares the
        /// number confirmed by a Done against it.
        /// </summary>
        private int CheckRunNum = -1;                                   //Protocol handel receiver lost ack on receiver, resent protection SAVE
        /// <summary>
        /// Counts NACKs sent for bad frames; counter holds the run number of the last bad frame,
        /// and a good frame with another number resets this count.
        /// </summary>
        private int Attemped = 0;
        /// <summary>
        /// Parser state of Receivemessage: IDLE, WSTX, WDATA or WESC. It persists between calls, so
        /// a frame may arrive split over several datagrams.
        /// </summary>
        private string state = "IDLE";
        /// <summary>
        /// Counts consecutive NewUDPData peeks that found the same run number at the queue head; it
        /// sets the limit after which a repeatedly resent packet is dropped.
        /// </summary>
        private int ReSendCounter = 0;

        protected bool WiFiConnected = true;

        /// <summary>
        /// True while an acknowledged packet is in flight; not the same as the private busy, which
        /// guards Receivemessage.
        /// </summary>
        public bool Busy;

        /// <summary>
        /// Queue of fully framed packets sent with waitForAck. The head is removed only by
        /// DeleteOLD, on a matching Done or after too many resends.
        /// </summary>
        public List<byte[]> ArrayBuffer = new List<byte[]>();                     //Protocol handel buffer package 
        public static ConnectionUDPBase Connection = null;
        /// <summary>
        /// Started when a queued packet goes out and stopped on Done or Nack; DataToSend treats
        /// Busy with a stopped timer as a timeout.
        /// </summary>
        protected IThreadPoolTimerWrapper TimeOutTimer;
        protected readonly TSettings settings;

        /// <summary>
        /// Reports the transport link, not whether the peer answers; FCConnected tracks that.
        /// </summary>
        protected override bool GetConnected() => networkUDP?.IsConnected ?? false;
        public string RemoteIP => networkUDP?.RemoteIP;

        /// <summary>
        /// Cycles from 65535 back to 1, so the value 0 is left to Done frames.
        /// </summary>
        private uint runNum = 1;
        /// <summary>
        /// Reentrancy guard for Receivemessage.
        /// </summary>
        private bool busy = false;
        
        
        public OnConnectionLostEventHandler OnConnectionLost { get; set; }
        protected virtual void DoOnConnectionLost(bool NetworkExist)
        {
            OnConnectionLost?.Invoke(NetworkExist);
        }

        //Functions to more easy comunicate with the udp class regarding
        private async Task Send(byte typeOfPack, string outdata, bool waitForAck = false)
        {
            // Sends under the fixed system type 200.
            await Send(200, typeOfPack, outdata, waitForAck);
        }

        public async Task Send(byte systemType, CommSend typeOfPack, string outdata, bool waitForAck = false)
        {
            await Send(systemType, (byte)typeOfPack, outdata, waitForAck);
        }

        /// <summary>
        /// Converts the string with StringLib.StringToByteArray; any exception from sending or
        /// logging is swallowed, so callers never see a failure.
        /// </summary>
        private async Task Send(byte systemType, byte typeOfPack, string outdata, bool waitForAck = false)
        {
            byte[] bytesToSend = StringLib.StringToByteArray(outdata);

            try
            {
                await Send(systemType, typeOfPack, bytesToSend.Length, bytesToSend, waitForAck);
                // Logs the payload only, not the framed bytes.
                await CoreControl.appControl.CommLog.Add(systemType.ToString(), typeOfPack, Protocol, CommunicationDirection.Out, bytesToSend);
            }
            catch (Exception)
            { }
        }

        public async Task SendRequest(byte systemType, CommRequest typeOfPack, byte[] outdata, bool waitForAck = false)
        {
            await Send(systemType, (byte)typeOfPack, outdata, waitForAck);
        }

        public async Task SendRequest(byte systemType, CommRequest typeOfPack, string outdata, bool waitForAck = false)
        {
            await Send(systemType, (byte)typeOfPack, outdata, waitForAck);
        }

        public async Task SendRequest(byte systemType, CommRequest typeOfPack)
        {
            // With no data the length is 0 and outdata is never read, so null is accepted; the
            // returned framed bytes are what gets logged.
            byte[] _ = await Send(systemType, (byte)typeOfPack, 0, null, false);
            await CoreControl.appControl.CommLog.Add(systemType.ToString(), (int)typeOfPack, Protocol, CommunicationDirection.Out, _, null);
        }

        /// <summary>
        /// Returns whatever instance the static Connection field holds; it creates nothing, so the
        /// result is null until that field is set.
        /// </summary>
        public static ConnectionUDPBase New()
        {
            return Connection;
        }

        protected ConnectionUDPBase(TSettings settings, INetworkUDP networkUDP)
        {
            Disposable = false;
            Protocol = ConnectionProtocol.UDP;
            this.settings = settings;
            // Continues the run numbering saved by an earlier Disconnect.
            runNum = settings.UDPSendNum;
            this.networkUDP = networkUDP;
        }

        protected void NetworkStatusChanged(bool connected)
        {
            // Losing the network also clears FCConnected; regaining it does not set FCConnected,
            // which waits for a good frame from the peer.
            WiFiConnected = connected;
            if (!connected)
            {
                FCConnected = connected;
            }
        }

        public async Task<bool> ReConnect()
        {
            // Disconnect also saves the run number to settings before the new Connect.
            Disconnect();
            return await Connect();
        }

        protected virtual void UpdateNetworkStatus() { }

        public virtual void OnMessageReceived(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Parses a received chunk byte by byte. IDLE waits for DLE, WSTX needs STX next, and WDATA
        /// stores bytes until a DLE. WESC then decides: ETX ends the frame, a second DLE stores one
        /// DLE, STX restarts the frame, and anything else drops it. A call made while another is
        /// still parsing returns at once, and its bytes are lost.
        /// </summary>
        protected void Receivemessage(int RXcount, byte[] RXbuf)
        {
            int bCount = 0;
            // Exit function if busy
            if (busy)
                return;

            busy = true;
            try
            {
                while (bCount < RXcount)
                {
                    switch (state)
                    {
                        case "IDLE":
                            //Scan for a DLE
                            if (RXbuf[bCount] == DLE)
                            {
                                state = "WSTX";
                            }
                            break;

                        case "WSTX":
                            //Wait for STX
                            if (RXbuf[bCount] == STX)
                            {
                                state = "WDATA";
                                // A new frame starts filling UDP_buffer from index 0.
                                DoneCount = 0;
                            }
                            else
                            {
                                state = "IDLE";
                            }
                            break;

                        case "WDATA":
                            //Wait for a DLE
                            if (RXbuf[bCount] == DLE)
                            {
                                state = "WESC";
                            }
                            else
                            {
                                // A frame longer than the buffer is abandoned.
                                if (DoneCount < MAX_BUF_LENGHT)
                                {
                                    UDP_buffer[DoneCount] = RXbuf[bCount];
                                    DoneCount++;
                                }
                                else
                                {
                                    state = "IDLE";
                                }
                            }
                            break;

                        case "WESC":
                            if (RXbuf[bCount] == ETX)                   //Wait for ETX, a DLE character
                            {
                                // A frame that filled the whole buffer is discarded without a
                                // check.
                                if (DoneCount < UDP_buffer.Length)      //verify buffersize
                                {
                                    try
                                    {
                                        // The last two stored bytes are the CRC, high byte first,
                                        // and must equal blkcrc over all bytes before them. A
                                        // frame shorter than two bytes gives a negative index; the
                                        // exception lands in the empty catch and the frame is
                                        // dropped.
                                        if (((UDP_buffer[DoneCount - 2] << 8) | UDP_buffer[DoneCount - 1]) == blkcrc(DoneCount - 2, UDP_buffer))  // check the crc
                                        {
                                            //Received Correct data
                                            // A good frame shows that the station answers.
                                            FCConnected = true;
                                            // Stripping the CRC leaves the sender's packet type in
                                            // byte 1 and its run number in bytes 2 and 3.
                                            int datacount = DoneCount - 2;
                                            ReceiveData = new byte[datacount];
                                            Array.Copy(UDP_buffer, 0, ReceiveData, 0, datacount);

                                            // A repeat of the last run number is a resend. It is
                                            // processed only once, but it is still acknowledged
                                            // below, so the peer gets its ACK again.
                                            if ((((ReceiveData[2] << 8) | ReceiveData[3]) != LastRunNum))
                                            {
                                                ReceiveDone(ReceiveData);               //New Package, counter number is differen so process the data
                                                LastRunNum = (ReceiveData[2] << 8) | ReceiveData[3];
                                            }

                                            // Attemped resets only when this good frame is not the
                                            // one that earlier failed the CRC.
                                            if ((((ReceiveData[2] << 8) | ReceiveData[3]) != counter))
                                            {
                                                Attemped = 0;
                                            }

                                            //Acknowledge the FlexBox
                                            if (ReceiveData[1] == (byte)CommRequest.Ack)
                                            {
                                                //No need to acknowledge anything has been send from the FlexBox
                                            }
                                            else if (ReceiveData[1] == (byte)CommRequest.Nack)
                                            {
                                                //No need to acknowledge anything has been send from the FlexBox
                                            }
                                            else if (ReceiveData[1] == (byte)CommRequest.ElectricalLockDetected)
                                            {
                                                //No need to acknowledge anything has been send from the FlexBox
                                            }
                                            else if (ReceiveData[1] == (byte)CommRequest.Done)
                                            {
                                                //No need to acknowledge anything has been send from the FlexBox
                                            }
                                            else
                                            {
                                                // Every other packet type gets an ACK; the send is
                                                // not awaited.
                                                Send(200, (byte)CommSend.Acknowledge, 1, ACK, false);   //Send the package is correct.
                                            }
                                        }
                                        else
                                        {
                                            // A bad CRC gets up to three NACKs. On the fourth
                                            // failure the frame is ACKed anyway, without its data
                                            // being processed, and the count restarts.
                                            if (Attemped < 3)
                                            {
                                                ++Attemped;

                                                // Run number taken from the unchecked bytes, so a
                                                // later good frame with another number can reset
                                                // Attemped.
                                                counter = (UDP_buffer[2] << 8) | UDP_buffer[3];

                                                Send(200, (byte)CommSend.NotAcknowledge, 1, NACK, false);    // Send a NACK to the other end requiering the data to be resent
                                            }
                                            else
                                            {
                                                Attemped = 0;
                                                Send(200, (byte)CommSend.Acknowledge, 1, ACK, false);      //incommence if Flexbox does not send a new messege within request of ack.
                                            }
                                        }
                                    }
                                    catch (Exception)
                                    { }
                                }
                                // After ETX, whatever the outcome, the parser waits for the next
                                // DLE STX.
                                state = "IDLE";
                            }
                            else if (RXbuf[bCount] == DLE)           //Waiting for a double DLE
                            {
                                // A doubled DLE stores only one DLE, undoing the sender's
                                // escaping.
                                if (DoneCount < MAX_BUF_LENGHT)
                                {
                                    UDP_buffer[DoneCount] = RXbuf[bCount];
                                    DoneCount++;
                                }

                                state = "WDATA";
                            }
                            else
                            {
                                // DLE STX in the middle of a frame starts a new frame and discards
                                // the partial one.
                                if (RXbuf[bCount] == STX)
                                {
                                    DoneCount = 0;
                                    state = "WDATA";
                                }
                                else
                                {
                                    state = "IDLE";
                                }
                            }
                            break;
                    }
                    bCount++;
                }
            }
            finally
            {
                busy = false;
            }
        }
        
        public override async Task<bool> Connect()
        {
            return await networkUDP.Connect();
        }
        
        /// <summary>
        /// Order: close the transport, run the base disconnect, let a subclass refresh its status,
        /// then persist the run number so the next instance continues from it.
        /// </summary>
        public override void Disconnect()
        {
            
            networkUDP.CloseConnection();
            base.Disconnect();
            UpdateNetworkStatus();
            settings.UDPSendNum = RunNum;
        }
        
        /// <summary>
        /// Sends an ACK packet whose type byte and single data byte are both 0x06, under
        /// BrakeSystem, without awaiting.
        /// </summary>
        public void Acknowledge()
        {
            Send(BrakeSystem, ACK[0], 1, ACK, false);
        }

        /// <summary>
        /// Logs the payload, or the whole framed packet when the payload is empty.
        /// </summary>
        public async Task Send(byte systemType, CommSend typeOfPack, byte[] outdata, bool waitForAck = false)
        {
            byte[] _ = await Send(systemType, (byte)typeOfPack, outdata.Length, outdata, waitForAck);
            if(outdata.Length == 0)
                outdata = _;
            await CoreControl.appControl.CommLog.Add(systemType.ToString(), (byte)typeOfPack, Protocol, CommunicationDirection.Out, outdata);
        }

        private async Task Send(byte systemType, byte typeOfPack, byte[] outdata, bool waitForAck = false)
        {
            byte[] _ = await Send(systemType, typeOfPack, outdata.Length, outdata, waitForAck);
            if (outdata.Length == 0)
                outdata = _;
            await CoreControl.appControl.CommLog.Add(systemType.ToString(), typeOfPack, Protocol, CommunicationDirection.Out, outdata);
        }

        /// <summary>
        /// Builds the frame: byte 0 is the system type, byte 1 the packet type, bytes 2–3 the run
        /// number and bytes 4–5 the data length, followed by the data and a 2-byte CRC over all
        /// bytes before it, all high byte first. These bytes are then wrapped in DLE STX … DLE ETX
        /// with each DLE doubled, and the escaped txbuf is returned.
        /// </summary>
        private async Task<byte[]> Send(byte systemType, byte typeOfPack, int dataLength, byte[] outdata, bool waitForAck)
        {
            int crc;
            int bcount;
            byte[] buf = new byte[dataLength + 8];
            // Twice the raw frame size, leaving room for doubled DLE bytes.
            byte[] txbuf = new byte[(dataLength + 8) * 2];

            buf[0] = systemType;
            buf[1] = typeOfPack;                                  // PackType
           
            // Done packets carry run number 0 and do not advance the counter.
            if (typeOfPack == (byte)CommSend.Done)
            {
                buf[2] = 0x00;                                  // runNum
                buf[3] = 0x00;                                  // runNum
            }
            else
            {
                // Run number high byte first: 0x1234 gives 0x12, then 0x34.
                buf[2] = Convert.ToByte(RunNum >> 8);           // runNum
                buf[3] = Convert.ToByte(RunNum & 255);          // runNum
                // Post-increment compares the value just written, so after a frame carrying 65535
                // the next one uses 1.
                if (runNum++ == 65535)
                {
                    runNum = 1;         
                }
            }
            
            //Lenght
            buf[4] = Convert.ToByte(dataLength >> 8);       // Length of data area
            // The length must fit in 16 bits; above that, Convert.ToByte throws OverflowException
            // for the high byte.
            buf[5] = Convert.ToByte(dataLength & 255);

            //Data
            for (int count = 0; count < dataLength; count++)
            {
                buf[6 + count] = outdata[count];                // Data
            }
            
            //Control
            crc = blkcrc(6 + dataLength, buf);              // crc
            // CRC high byte first, matching the check in Receivemessage.
            buf[6 + dataLength] = Convert.ToByte(crc >> 8);
            buf[6 + dataLength + 1] = Convert.ToByte(crc & 255);

            //Process the buffer and replace DLE with DLE + DLE (Transparancy) datalenght without DLE STX or DLE ETX
            bcount = 0;

            txbuf[bcount++] = DLE;
            txbuf[bcount++] = STX;

            // Escaping example: data 07 10 goes out as 07 10 10.
            for (int count = 0; count < 6 + dataLength + 2; count++)
            {
                txbuf[bcount++] = buf[count];

                if (buf[count] == DLE)
                    txbuf[bcount++] = buf[count];
            }

            //End the data frame
            txbuf[bcount++] = DLE;
            txbuf[bcount++] = ETX;

            // Acknowledged sends are trimmed to bcount bytes and queued. They go out now only if
            // no queued packet is in flight; otherwise ReceiveDone or the timeout path sends them
            // later.
            if (waitForAck)
            {
                buf = new byte[bcount];
                Array.Copy(txbuf, 0, buf, 0, bcount);
                UDPBUFFER(buf);

                if (!Busy)
                {
                    //Verify run sequence without send any data.
                    if (NewUDPData(out buf))
                    {
                        // NewUDPData has stored the head's run number in CheckRunNum; the frame
                        // just built is sent and the timeout timer restarted.
                        networkUDP.Send(txbuf);
                        TimeOutTimer.Stop();
                        TimeOutTimer.Start();
                        Busy = true;
                    }
                }

            }
            else
            {
                // Unacknowledged sends go straight to the transport and never enter the queue.
                await networkUDP.Send(txbuf);
            }
            return txbuf;
        }

        /// <summary>
        /// Appends at the tail; the head remains the packet in flight.
        /// </summary>
        public void UDPBUFFER(byte[] data)
        {
            ArrayBuffer.Add(data);
        }

        /// <summary>
        /// Peeks at the queue head without removing it, returning true when there is one.
        /// </summary>
        public bool NewUDPData(out byte[] buffer)
        {
            buffer = null;
            if (ArrayBuffer.Count > 0)
            {
                buffer = ArrayBuffer[0];

                byte[] crc = new byte[4];
                int count, j;

                //Verify the number of sequence without DLE
                count = 0;
                // Starts after DLE STX and reads four unescaped bytes (system type, packet type,
                // run number high and low), skipping the second byte of each doubled DLE. For 10
                // 02 C8 05 00 10 10 … this yields C8 05 00 10, so the run number is 16.
                j = 2;
                while ((j < 10) && (count < 4))
                {
                    if (buffer[j] == DLE)
                    {
                        crc[count] = DLE;
                        j += 1;

                    }
                    else
                    {
                        crc[count] = buffer[j];
                    }
                    count++;
                    j++;
                }

                var test = crc[2] << 8 | crc[3];
                // The same run number as the last peek means the head is being sent again, so
                // ReSendCounter grows; otherwise it restarts at 0.
                if (CheckRunNum == test)
                {
                    ReSendCounter++;
                }
                else
                {
                    ReSendCounter = 0;
                }
                CheckRunNum = test;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Drops the queue head; nothing happens on an empty queue.
        /// </summary>
        private void DeleteOLD()
        {
            if (ArrayBuffer.Count > 0)
            {
                ArrayBuffer.RemoveAt(0);
            }
        }

        //If reciever receive NCK perform a resend
        private void ReceiveDone(byte[] data)
        {
            // A Done while Busy, whose data bytes 6–7 hold a nonzero run number, removes the head
            // when that number matches CheckRunNum or after more than 9 resends, then sends the
            // next head or clears Busy. A Nack removes the head only after more than 9 resends, so
            // the same head normally goes out again.
            byte[] buffer;
            if ((data[1] == (byte)CommRequest.Done) && (((data[6] << 8) | data[7]) != 0) && Busy)
            {
                if ((((data[6] << 8) | data[7]) == CheckRunNum) || (ReSendCounter > 9))    //ReSendCounter performs that one buffer package i inside the bufferloop
                {
                    DeleteOLD();
                }

                // The timer is stopped before the next send and restarted only if one goes out, so
                // an empty queue leaves it stopped and Busy false.
                TimeOutTimer.Stop();
                
                if (NewUDPData(out buffer))
                {
                    networkUDP.Send(buffer);
                    TimeOutTimer.Start();
                    Busy = true;
                }
                else
                {
                    Busy = false;
                }
            }
            if ((data[1] == (byte)CommRequest.Nack) && Busy)
            {
                if (ReSendCounter > 9)
                {
                    DeleteOLD();
                }

                TimeOutTimer.Stop();
                
                if (NewUDPData(out buffer))
                {
                    networkUDP.Send(buffer);
                    TimeOutTimer.Start();
                    Busy = true;
                }
                else
                {
                    Busy = false;
                }
            }

            // Runs for every frame, Done and Nack included.
            Receive(data);
        }

        //Protocol functions for TelroZa
        //1: Send() -> UDPBUFFER() -> NewUDPData() -> networkUDP.Send()
        //2: Timer run out if no done -> Resend

        public bool DataToSend()
        {
            // Busy with a stopped timer means the packet in flight got no Done or Nack in time;
            // SendBufferData sends it again and true is returned.
            if (Busy && !TimeOutTimer.Enabled)
            {
                SendBufferData();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sends a 3-byte packet of type 1: the command, then irNum high byte first, but only for
        /// system 0xA with irNum above 0; otherwise two zero bytes follow. The send is not awaited,
        /// and Music commands for systems 200 and 10 are not logged.
        /// </summary>
        public override async Task SendCommand(byte brakesystem, byte Command, UInt16 irNum = 0)
        {
            byte[] data = new byte[3];
            data[0] = Command;
            if ((brakesystem == 0xA) && (irNum > 0))
            {
                data[1] = Convert.ToByte(irNum >> 8);
                data[2] = Convert.ToByte(irNum & 255);
            }
            Send(brakesystem, 1, 3, data, false);
            if ((brakesystem == 200) && (Command == (byte)CommRequest.Music))
            {
                return;
            }
            else if ((brakesystem == 10) && (Command == (byte)CommRequest.Music))
            {

            }
            else
            {
                await CoreControl.appControl.CommLog.Add(brakesystem.ToString(), (int)CommRequest.CommandToFlexBox, Protocol, CommunicationDirection.Out, data);
            }
        }

        public async Task SendCommand(string TestGUID, byte Command)
        {
            await Send(Command, TestGUID, false);
        }

        /// <summary>
        /// Timeout resend: after more than 3 repeated peeks of one run number the head is dropped
        /// and the next one sent; with an empty queue Busy is cleared. Unlike ReceiveDone, the
        /// timer is started here without a Stop first.
        /// </summary>
        public override void SendBufferData()
        {
            if (ReSendCounter > 3)
            {
                DeleteOLD();
            }

            byte[] buffer;
            if (NewUDPData(out buffer))
            {
                networkUDP.Send(buffer);
                TimeOutTimer.Start();
                Busy = true;
            }
            else
            {
                Busy = false;
            }
        }

        /// <summary>
        /// Builds a status packet of 38 bytes plus one per TestID name, holding the string's
        /// characters from index 0 and the status at 38 + type. A 36-character string fills bytes
        /// 0–35 and leaves 36–37 zero. The packet is queued with waitForAck, so it waits behind
        /// earlier acknowledged packets; nothing is sent when guidTest is null.
        /// </summary>
        public void SetStatus(uint fcVersion, string guidTest, byte type, byte status)
        {
            int _ = 0;
            if (guidTest != null)
            {
                int size = typeof(TestID).GetEnumNames().Length;
                byte[] outdata = new byte[38 + size];
                string cmdStr = guidTest;
                for (int i = 0; i < cmdStr.Length; _++, i++)
                {
                    // The cast keeps only the low 8 bits of each char.
                    byte aByte = (byte)cmdStr[i];
                    outdata[_] = aByte;
                }

                outdata[38 + type] = status;
                Send(MyVar.BrakeSystem, (byte)CommRequest.Status, outdata.Length , outdata, true);
            }

        }

        /// <summary>
        /// No data and no queue, and the send is not awaited.
        /// </summary>
        public override void SendRequest(byte request)
        {
            Send(BrakeSystem, request, 0, null, false);
        }
        
        /// <summary>
        /// Jumps the run number forward by 1000, or back to 1 when it is above 64535: 500 becomes
        /// 1500, and 64600 becomes 1.
        /// </summary>
        public void IncrSequenceNumber()
        {
            uint packers = 1000;

            if (RunNum > (65535 - packers))
            {
                runNum = 1;
            }
            else
            {
                runNum += packers;
            }
        }
    }
}
