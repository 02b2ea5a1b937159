using TelroZa.Core.AppControl;
using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TelroZa.Core.Communication
    {
    // Base handler for CAPELEC's CAP 3200 communication
    public class CommCAP3200 : CommunicationBase
        {
        // Protected variables
        protected List<byte[]> CAP3200_Buf = new List<byte[]>();
        protected bool CAP3200_DataInBuf = false;
        protected bool CAP3200_ForceStop;
        protected bool CAP3200_PumpStartStopReceived;
        protected byte CAP3200_ResendCounter = 0;
        protected bool CAP3200_SendingData = false;
        protected bool CAP3200_SetLimit = false;
        protected byte[] CAP3200_SmokeLimitData = null;
        protected bool CAP3200_Started = false;
        protected bool CAP3200_Stopped = false;
        protected bool CAP3200_TestDone = false;
        protected IThreadPoolTimerWrapper FirstTimer;
        protected Dictionary<byte, string[]> KeyName = new Dictionary<byte, string[]>();
        protected IEmissionViewModel emissionViewModel = null;
        protected bool GuidedMode = true;
        protected CapelecKeyboard Keyboard;

        // Private variables
        private bool ignore;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommCAP3200" /> class.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="model"></param>
        public CommCAP3200(IBluetooth connection, IViewModelBase model)
            : base(connection, model)
            {
            FirstTimer = Connection.DataRequestTimer;
            emissionViewModel = model as IEmissionViewModel;
            }

        // Virtual function called from OnDGA1_Message(byte[] data)
        protected virtual void DigestText(string text) { }

        /// <summary>
        /// Called when connection status is changed
        /// </summary>
        /// <param name="connected"></param>
        public override void ConnectionStatusChanged(bool connected)
            {
            base.ConnectionStatusChanged(connected);
            if (!connected)
                {
                // A dropped link clears the started flag, so the next data request sends the start
                // command again.
                CAP3200_Started = false;
                }
            }

        public void OnDGA1_Message(byte[] data)
            {
            // Incomming Message 0x4E (Text message from Capelec) (Messages from CAP3200)
            string newtext = StringLib.ByteArrayToString(data, 4, 25).Trim(new char[] { '\0', ' ' });
            // The two 25-byte fields at offsets 4 and 29 are the two lines of the device text,
            // joined by one space; data must hold at least 54 bytes.
            newtext = newtext + " " + StringLib.ByteArrayToString(data, 29, 25).Trim(new char[] { '\0', ' ' });

            // The raw text is stored before the character mapping, so derived classes can still
            // compare against the device's own bytes.
            emissionViewModel.GuideTextRaw = newtext;

            // Single device byte values are swapped for the matching Unicode characters before the
            // text is shown.
            newtext = newtext.Replace('\xf2', '≥').Replace('\xf8', '°').Replace('\xf3', '≤');
            newtext = newtext.Replace('\x91', 'æ').Replace('\x86', 'å').Replace('\x92', 'Æ');
            newtext = newtext.Replace('\x9d', 'Ø').Replace('\x8f', 'Å').Replace('\x84', 'ä');
            newtext = newtext.Replace('\x9b', 'ö').Replace('\x8e', 'Ä').Replace('\x94', 'Ö');
            // Some fixed Swedish phrases are replaced with shorter display texts after the
            // characters are mapped.
            newtext = newtext.Replace("FÖRORDNING KONTROLL", "FÖRBEREDER").Replace("TID KVAR", "TIME OUT");

            emissionViewModel.GuideText = newtext;
            emissionViewModel.IsButtonPanelVisible = true;

            // data[2] is the key set number and data[3] is its status; the same key set number
            // selects the button labels below.
            SetKeyboard(data[2], data[3]);

            DigestText(newtext);

            // An unknown key set number leaves the previous button labels in place.
            if (KeyName.TryGetValue(data[2], out var key))
                {
                // Set the key name
                emissionViewModel.Button1Text = key[0];
                emissionViewModel.Button2Text = key[1];
                emissionViewModel.Button3Text = key[2];
                emissionViewModel.Button4Text = key[3];
                }
            }

        protected virtual void SetKeyboard(byte number, byte status)
            {
            Keyboard.number = number;
            Keyboard.status = status;
            }

        /// <summary>
        /// Send the data starts with a particular type.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="direct"></param>
        /// <returns></returns>
        protected async Task SendCAP3200Data(WIN3200 type, bool direct)
            {
            await SendCAP3200Data((byte)type, new byte[0], direct);
            }

        protected async Task SendCAP3200Data(WIN3200 type, byte data, bool direct)
            {
            await SendCAP3200Data((byte)type, new byte[] { data }, direct);
            }

        protected async Task SendCAP3200Data(WIN3200 type, byte[] dataarray, bool direct)
            {
            await SendCAP3200Data((byte)type, dataarray, direct);
            }

        private async Task SendCAP3200Data(byte type, byte[] dataarray, bool direct)
            {
            // When this flag is set, every send is dropped silently, whether direct or buffered.
            if (ignore) return;

            // The frame is type byte, length byte, payload, then one checksum byte, so an empty
            // payload still gives three bytes.
            byte[] sdata = new byte[3 + dataarray.Length];

            byte chksum = 0;
            sdata[0] = (byte)type;
            sdata[1] = (byte)dataarray.Length;
            for (int i = 0; i < dataarray.Length; i++) sdata[2 + i] = dataarray[i];
            // The sum covers the type and length bytes as well as the payload, and byte addition
            // wraps modulo 256.
            for (int i = 0; i < (dataarray.Length + 2); i++) chksum += sdata[i];
            // The checksum is the two's complement of the byte sum, so all frame bytes added
            // together wrap to zero; for type 0x4C with no payload the sum is 0x4C and the last
            // byte is 0xB4.
            sdata[dataarray.Length + 2] = (byte)(256 - chksum);

            // Direct frames go out at once; the others wait in CAP3200_Buf and are only removed
            // after a reply arrives while CAP3200_SendingData is set.
            if (direct)
                {
                await Connection.Send(sdata, type);
                }
            else
                {
                CAP3200_Buf.Add(sdata);
                CAP3200_DataInBuf = true;
                }
            }

        public void SmokeLimitCAP3200(double LimitK, double LimitFast, int OilTemp, int MinRPM, int MaxRPM)
            {
            // Printf CAP3200 format of Smoke limit

            string LimitFormat;
            // The numbers are formatted in the current culture, so a decimal comma becomes a
            // point; for example 1.5 becomes "1.50".
            LimitFormat = LimitK.ToString("0.00");
            LimitFormat = LimitFormat.Replace(',', '.');
            LimitFormat += " ";
            LimitFormat += LimitFast.ToString("0.00");
            LimitFormat = LimitFormat.Replace(',', '.');
            LimitFormat += " ";
            // Each optional limit is sent as a flag and a value, or "0" and dashes when it is not
            // used; OilTemp 80 gives "1 080".
            if (OilTemp > 0)
                {
                LimitFormat += "1 " + OilTemp.ToString("000");
                }
            else
                {
                LimitFormat += "0 ---";
                }
            LimitFormat += " ";
            if (MinRPM > 0)
                {
                LimitFormat += "1 " + MinRPM.ToString("0000");
                }
            else
                {
                LimitFormat += "0 ----";
                }
            LimitFormat += " ";
            if (MaxRPM > 0)
                {
                LimitFormat += "1 " + MaxRPM.ToString("0000");
                }
            else
                {
                LimitFormat += "0 ----";
                }

            // The limit is only stored and flagged here; nothing is sent from this method.
            CAP3200_SmokeLimitData = StringLib.StringToByteArray(LimitFormat);
            CAP3200_SetLimit = true;
            }

        /// <summary>
        /// Called to starts the emission test
        /// </summary>
        public override async Task<bool> Start(int option = 0)
            {
            if (Connection == null) return false;

            await Connection.Connect();

            // Connect can fail without throwing, so the connection state is checked again
            // afterwards.
            if ((Connection == null) || (!Connection.Connected)) return false;

            // The 250 ms interval has to be set before activation, because derived classes may
            // start the timer in ActivateCapelec. The link starts its timer when it connects, so
            // it is stopped first, or StartCAP3200 would take the start as already in progress.
            FirstTimer.Stop();
            FirstTimer.Interval = new TimeSpan(0, 0, 0, 0, 250);
            ActivateCapelec();

            return Connection.Connected;
            }

        /// <summary>
        /// Called to start the test
        /// </summary>
        /// <returns></returns>
        protected virtual async Task<bool> StartCAP3200()
            {
            // A running timer means a start is already in progress, so nothing is queued again.
            if (FirstTimer.Enabled) return false;

            CAP3200_ResendCounter = 0;

            // A Quit is queued before the start command, so the device leaves any earlier test
            // first.
            await SendCAP3200Data(WIN3200.Quit, false);
            await SendCAP3200Data(WIN3200.Smoke_StartB_A, (byte)0, false);
            FirstTimer.Start();

            return true;
            }

        /// <summary>
        /// The timer is stopped and unhooked before StopCAP3200, so no data request can interleave
        /// with the quit sequence.
        /// </summary>
        public override async Task Stop()
            {            
            // Stop timer
            Connection.DataRequestTimer.Stop();

            // Stop calling RequestData
            Connection.OnTimerTick -= RequestData;

            await StopCAP3200();

            await base.Stop();
            }

        protected virtual async Task StopCAP3200()
            {
            CAP3200_ForceStop = true;
            }

        /// <summary>
        /// Activates this instance.
        /// Virtual function so the derived classes can
        /// include their own activation functions.
        /// Override the function to prevent automatic activation.
        /// </summary>
        protected virtual void ActivateCapelec()
            {
            MyVar.CapUsingCAP8530 = false;
            }

        protected void DeactivateCapelec()
            {
            MyVar.CapUsingCAP8530 = false;
            }

        protected virtual void OnDGA1_TestDone(byte[] data) { }

        protected virtual async Task OnDGA1Receive(object o, CommEventArg e)
            {
            // Stop the timer to prevent timeout
            FirstTimer.Stop();

            // A forced stop resets every flag and clears the send queue before any message is
            // read, so the frame that comes in is not handled.
            if (CAP3200_ForceStop)
                {
                CAP3200_SetLimit = false;
                CAP3200_Started = false;
                CAP3200_SendingData = false;
                CAP3200_TestDone = false;
                CAP3200_ForceStop = false;
                CAP3200_DataInBuf = false;
                CAP3200_Buf.Clear();
                OnDGA1_TestDone(null);
                }
            else
                {
                // The first buffered frame counts as answered only when a reply comes in while it
                // is being sent, which keeps the queue in order.
                if (CAP3200_SendingData)
                    {
                    CAP3200_ResendCounter = 0;
                    CAP3200_SendingData = false;
                    if (CAP3200_Buf.Count > 0)
                        CAP3200_Buf.RemoveAt(0);

                    CAP3200_DataInBuf = (CAP3200_Buf.Count > 0);
                    }

                // Important! It's defined to be Message ID, not Message code 
                e.MessageCode = Public_RXBuffer[0];
                e.MessageUnderstood = true;
                e.MessageData = Public_RXBuffer;

                switch (Public_RXBuffer[0])
                    {
                    case 0x42:                                      // Positive Start Answer to 0x62 (Received when the start emission command has been recognized and executed) (Acq1Out)
                        CAP3200_Started = true;
                        break;
                    case 0x41:
                        CAP3200_Started = true;
                        break;
                    case 0x53:                                      //  for AQ-125 only
                        CAP3200_Started = true;
                        break;
                    case 0x50:                                      // Pump Start/Stop Answer (Start Pump B,P sent by Gas Analyser / Stop)
                        CAP3200_PumpStartStopReceived = true;
                        break;
                    case 0x51:                                      // Gas analyser positive Stop Answer to 0x51 (Received when the Stop emission command has been recognized and executed) (Acq1Out)
                        CAP3200_Stopped = true;
                        break;
                    case 0x52:                                      // for opacimeter only
                        break;
                    }
                }
            }

        #region OnReceive
        protected override async void OnReceive(object sender, CommEventArg e, byte[] data)
            {
            byte[] RXbuf = data;

            for (WorkCount = 0; WorkCount < data.Length; WorkCount++)
                {
                switch (State)
                    {
                    case "IDLE":
                        // Any byte that is not a letter in IDLE is skipped, so noise between
                        // frames is ignored.
                        if (Char.IsLetter((char)RXbuf[WorkCount]))
                            {
                            // Start character (ASCII letter)
                            State = "WDATA";
                            DoneCount = 1;
                            Public_RXBuffer[0] = RXbuf[WorkCount]; // S / A / N / T / etc 0x41 / 0x53 / 0x4E / 0x44 / 
                            CheckSum = Public_RXBuffer[0];
                            continue;
                            }
                        break;
                    case "WDATA":
                        // A frame longer than 256 bytes is dropped and the parser waits for a new
                        // start letter.
                        if (DoneCount >= 256)
                            {
                            // Buffer overrun
                            State = "IDLE";
                            break;
                            }

                        if (RXbuf != null)
                            {
                            // Read datacount
                            Public_RXBuffer[DoneCount] = RXbuf[WorkCount];
                            // A short frame with 0x0F as its second byte is handled at its fourth
                            // payload position, and only while a buffered send is waiting for an
                            // answer.
                            if (Public_RXBuffer[1] == 0x0F && DoneCount == 4 && CAP3200_SendingData)
                                {
                                // Test done message [0x03 0xCE 0xFC C1 modulo datacksum] is ignored in other situations
                                if (CheckSum == Public_RXBuffer[DoneCount])
                                    {
                                    // Clearing the message ID keeps the switch in OnDGA1Receive
                                    // from treating this frame as a normal message.
                                    Public_RXBuffer[0] = 0;
                                    await OnDGA1Receive(sender, e);

                                    // Force break from the loop
                                    WorkCount = data.Length;
                                    State = "IDLE";
                                    }
                                }

                            CheckSum += Public_RXBuffer[DoneCount];

                            // Last byte is the chksum
                            if (Public_RXBuffer[1] + 1 == DoneCount)
                                {
                                // After the last payload byte the running sum is turned into the
                                // expected checksum, which the next byte must equal in WESC.
                                CheckSum = (byte)(256 - CheckSum);
                                State = "WESC";
                                }

                            DoneCount++;
                            continue;
                            }

                        State = "IDLE";
                        continue;

                    case "WESC":
                        // If the checksum does not match, the frame is dropped without a reply,
                        // and the parser goes back to IDLE either way.
                        if (RXbuf[WorkCount] == CheckSum)
                            {
                            // Succesfull, Read and Process message
                            await OnDGA1Receive(sender, e);
                            }

                        State = "IDLE";
                        break;
                    }
                }

            e.MessageUnderstood = true;
            }
        #endregion

        }
    }
