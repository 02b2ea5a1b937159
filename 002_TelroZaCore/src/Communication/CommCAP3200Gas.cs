/*
 * Runs a CAP 3200 gas analyser on top of the CommCAP3200 framing and send helpers. Each tick of
 * the connection timer calls RequestData. Until the device answers a start, it sends start
 * requests; after that, it polls data-and-status and keyboard status. Each checksum-valid reply
 * reaches OnDGA1Receive, which lets the base class update its start and stop flags. It then turns
 * status frames (0x4C) into GasViewModel readings and pump state, and text frames (0x4E) into
 * guide text. Stop tries to leave the pump off and sends Quit repeatedly before the base teardown
 * unsubscribes the timer.
 */
using System;
using System.Threading.Tasks;

using TelroZa.Core.AppControl;
using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.ViewModels;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.ViewModels.Interfaces;

namespace TelroZa.Core.Communication
    {
    public class CommCAP3200Gas : CommCAP3200
        {
        private readonly string[] buttons = { "ESC", "PRINT", "RPM", "OK", "M", "UP", "DOWN" };
        private readonly GasViewModel gasViewModel;

        /// <summary>
        /// Null means the pump state is unknown: TogglePump sets it, and the next 0x4C frame
        /// replaces it. Stop treats null as still running.
        /// </summary>
        private bool? pumpActive;
        private int quitcount = 0;
        private bool requestingData = false;
        private int startcount = 0;
        private bool stopPump = false;
        /// <summary>
        /// Set by the PUMP button and consumed on the next 0x4C status frame, so a toggle is only
        /// sent in reply to a fresh status.
        /// </summary>
        private bool togglePump = false;               
        private DateTime dataRequestTimeStamp = DateTime.Today;
        private DateTime keyboardStatusRequestedTimeStamp;
        /// <summary>
        /// True from the moment RequestData sends until OnDGA1Receive's finally block. While it is
        /// set, further requests wait unless the last data request is over a second old.
        /// </summary>
        private bool pendingRequest = false;

        /// <summary>
        /// ErrorByte values 47 to 51 are indexes into Public_RXBuffer of a 0x4C status frame.
        /// </summary>
        private enum Bit { Bit0 = 0, Bit1, Bit2, Bit3, Bit4, Bit5, Bit6, Bit7 }

        private enum ErrorByte { ErrorByte1 = 47, ErrorByte2, ErrorByte3, ErrorByte4, ErrorByte5 }

        public CommCAP3200Gas(IBluetooth connection, IViewModelBase model)
            : base(connection, model)
            {
            // Keyed by the keyboard number in byte 2 of a 0x4E text message; the four labels fill
            // the four on-screen buttons.
            KeyName.Add(0x00, new string[] { "ESC", "RPM", "ZERO", "NOX" });
            KeyName.Add(0x0A, new string[] { "ESC", "DOWN", "UP", "OK" });
            KeyName.Add(0x0C, new string[] { "ESC", "RPM", "NOX", "OK" });

            gasViewModel = model as GasViewModel;

            // Subscribe to the timer event
            connection.OnTimerTick += RequestData;
            }

        protected override void ActivateCapelec()
            {
            base.ActivateCapelec();
            // Start stops the timer and sets 250 ms before calling here, so this begins polling at
            // that interval.
            FirstTimer.Start();
            }

        /// <summary>
        /// Codes 1 to 7 are sent directly rather than queued. The sends are not awaited, so this
        /// returns before they finish. PUMP only sets a flag.
        /// </summary>
        public override void ButtonPressed(string ButtonTag)
            {
            // Handle button event
            switch (ButtonTag)
                {
                case "ESC":                                                 // Equal to Quit button
                    SendCAP3200Data(WIN3200.Gas_CommandButton_I, 1, true);
                    break;
                case "PRINT":
                    SendCAP3200Data(WIN3200.Gas_CommandButton_I, 2, true);
                    break;
                case "RPM":
                    SendCAP3200Data(WIN3200.Gas_CommandButton_I, 3, true);
                    break;
                case "NOX":
                    // There's no Nox button
                    break;
                case "OK":
                    SendCAP3200Data(WIN3200.Gas_CommandButton_I, 4, true);
                    break;
                case "M":
                    SendCAP3200Data(WIN3200.Gas_CommandButton_I, 5, true);
                    break;
                case "UP":
                    SendCAP3200Data(WIN3200.Gas_CommandButton_I, 6, true);
                    break;
                case "SB":
                    // SBackspace &HB
                    break;
                case "->":
                    // Space &HC
                    break;
                case "DOWN":
                    SendCAP3200Data(WIN3200.Gas_CommandButton_I, 7, true);
                    break;
                case "ZERO":
                    SendCAP3200Data(WIN3200.Gas_Zero_C, true);
                    break;
                case "PUMP":
                    togglePump = true;
                    break;
                }
            }

        protected override async Task OnDGA1Receive(object o, CommEventArg arg)
            {
            try
                {
                await base.OnDGA1Receive(o, arg);

                switch (Public_RXBuffer[0])
                    {
                    case 0x4C:
                        // Bit 3 of status byte 50 set means the pump is not running.
                        bool pupm = BitRaised(ErrorByte.ErrorByte4, Bit.Bit3);

                        pumpActive = !pupm;

                        // A user toggle flips the wanted state, so stopPump always records whether
                        // the pump should be off.
                        if (togglePump)
                            {
                            // toggle pump active state;
                            stopPump = !stopPump;
                            }

                        // Toggles on a user request, when the pump is off but wanted on, or, with
                        // CapelecTogglePump enabled, when it runs but is wanted off. For example,
                        // after Stop sets stopPump and a frame shows bit 3 clear, TogglePump is
                        // sent.
                        if (togglePump || (pupm && !stopPump) || (CoreControl.appControl.Settings.CapelecTogglePump && !pupm && stopPump))
                            {
                            await TogglePump();
                            }

                        Receive(Public_RXBuffer, arg);

                        // Send keyboard request priorated
                        await RequestKeyboardStatus(true);

                        break;

                    case 0x4E:                                      // Incomming Message 0x4E (Text message from Capelec) (Messages from CAP3200)
                        OnDGA1_Message(Public_RXBuffer);
                        break;

                    case 0x49:                                      // Data I ID INO CAP3200 / User parameters ID1
                        if (Public_RXBuffer[1] == 1)
                            {
                            switch (Public_RXBuffer[2] - 1)
                                {
                                case 0:
                                    // Gas analyser software revision
                                    break;
                                case 6:
                                    break;
                                case 8:
                                    break;
                                case 10:
                                    break;
                                }
                            }

                        break;
                    case 0x43:              // Data C ID CAP3200 gas analyser / Acquisition 1, calculated data
                    case 0x4D:              // Data M ID CAP3200 gas analyser / Acquisition 1, measured data
                    case 0x4F:              // Data O ID CAP3200 gas analyser / Acquisition 1, Auxiliary data
                    case 0x50:              // Data P ID CAP3200 gas analyser / Acquisition 1 Extended Data
                        break;
                    }
                }
            finally
                {
                // Runs even if decoding throws, so polling always resumes and the next request is
                // not blocked.
                pendingRequest = false;
                FirstTimer.Start();
                }
            }

        #region RequestData
        protected override async Task RequestData()
            {
            // requestingData stops overlapping runs across the awaits. If a reply is lost,
            // pendingRequest stays set, and another request goes out once dataRequestTimeStamp is
            // more than a second old.
            if (!requestingData && (!pendingRequest || dataRequestTimeStamp.AddSeconds(1) < DateTime.Now))
                {
                pendingRequest = true;
                requestingData = true;

                try
                    {
                    if (!CAP3200_ForceStop)
                        {
                        if (CAP3200_Started)
                            {
                            await SendCAP3200Data(WIN3200.Gas_DataAndStatusB_L, true);
                            dataRequestTimeStamp = DateTime.Now;
                            }
                        else
                            {
                            startcount = 0;
                            // Sends up to 10 start requests 200 ms apart, about two seconds in
                            // all. CAP3200_Started is set by the base class when a 0x42, 0x41 or
                            // 0x53 reply is parsed during these delays.
                            while (Connection.Connected && !CAP3200_Started && startcount < 10)
                                {
                                await SendCAP3200Data(WIN3200.Gas_Start_B, 1, true);
                                await Task.Delay(200);
                                startcount++;
                                }
                            }
                        }

                    // Get priority using last paramer
                    await RequestKeyboardStatus();

                    requestingData = false;
                    }
                catch
                    {
                    requestingData = false;
                    }
                }
            }

        private async Task RequestKeyboardStatus(bool priority = false)
            {
            // The timestamp starts at DateTime.MinValue, so the first non-priority call always
            // sends.
            if (priority || keyboardStatusRequestedTimeStamp.AddSeconds(1) < DateTime.Now)
                {
                await SendCAP3200Data(WIN3200.Gas_KeyboardStatus_N, true);
                keyboardStatusRequestedTimeStamp = DateTime.Now;
                }
            }
        #endregion

        public override async Task Stop()
            {
            Connection.PrepareDisconnect();

            // Makes later status frames switch a running pump off when CapelecTogglePump is
            // enabled.
            stopPump = true;

            if (CoreControl.appControl.Settings.CapelecTogglePump && FCConnected && Connection.Connected)
                {
                int count = 0;
                // Polls every 300 ms while the pump is running or unknown, and gives up after 11
                // rounds, roughly 3.3 seconds plus send time.
                while (pumpActive ?? true)
                    {
                    count++;
                    await RequestData();
                    await Task.Delay(new TimeSpan(0, 0, 0, 0, 300));

                    if (count > 10)
                        break;
                    }
                }

            await base.Stop();
            }

        #region StopCAP3200
        protected override async Task StopCAP3200()
            {
            CAP3200_Buf.Clear();
            CAP3200_Stopped = false;

            // Sends Quit up to 20 times, 200 ms apart, until a 0x51 reply sets CAP3200_Stopped.
            // Nothing is sent when CapelecQuitGas is off.
            while (Connection.Connected && !CAP3200_Stopped && quitcount < 20 && CoreControl.appControl.Settings.CapelecQuitGas)
                {
                await SendCAP3200Data(WIN3200.Quit, true);
                await Task.Delay(200);
                quitcount++;
                }

            quitcount = 0;
            // Makes the next received frame reset the base state, and keeps RequestData from
            // sending further requests.
            CAP3200_ForceStop = true;
            }
        #endregion

        #region Util
        private bool BitRaised(ErrorByte errorByte, Bit bit)
            {
            // For example, ErrorByte4 with Bit3 tests Public_RXBuffer[50] & 0x08.
            return (Public_RXBuffer[(int)errorByte] & (1 << (int)bit)) != 0;
            }
        #endregion

        #region Analyser
        public async void Receive(byte[] data, CommEventArg arg)
            {
            try
                {
                // Readings are five-byte fields starting at offsets 2, 7, 12, 17 and 22, then RPM
                // at 27 and lambda at 37. Offsets 32 to 36 are not read.
                gasViewModel.HC = ArrayToInt(data, 2, 5);
                gasViewModel.CO = ArrayToDouble(data, 7, 5);
                gasViewModel.CO2 = ArrayToDouble(data, 12, 5);
                gasViewModel.O2 = ArrayToDouble(data, 17, 5);
                gasViewModel.NOX = ArrayToInt(data, 22, 5);

                // RPM is left untouched while MyVar.CapUsingCAP8530 is set.
                if (!MyVar.CapUsingCAP8530)
                    {
                    gasViewModel.RPM = ArrayToInt(data, 27, 5);
                    }

                gasViewModel.Lambd = ArrayToDouble(data, 37, 5);
                }
            catch (Exception exp)
                {
                // A parse failure is stored on the event argument instead of propagating out of
                // this async void method.
                arg.ErrorMessage = exp.Message;
                }
            }
        #endregion

        protected async Task TogglePump()
            {
            togglePump = false;
            // Clears the answer flag so a new 0x50 reply can be seen. pumpActive stays null until
            // the next status frame reports the result.
            CAP3200_PumpStartStopReceived = false;
            await SendCAP3200Data(WIN3200.TogglePump, true);
            pumpActive = null;
            }
        }
    }
