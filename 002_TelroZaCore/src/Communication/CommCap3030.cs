/*
 * Runs a smoke opacity test on a meter reached through an IBluetooth connection, built on
 * CommCAP3200. Each connection timer tick enters RequestData, which first handles pending pump
 * start or stop requests. Otherwise, on every fifth tick it advances the Cap3030State sequence:
 * transducer check, warm-up, zero and regulation, then a repeating loop of idle, wait,
 * acceleration, measurement and peak read-out. Every tick it sends the current command as a
 * checksummed frame. OnReceive assembles reply frames byte by byte, and OnCA30Receive decodes them
 * into the shared CapStatus, CapOpacity, pump flags and commandreceived that the next tick reads.
 * Peak K values go to EvaluateSmoke, which decides when the test ends and shows the result through
 * the smoke view model.
 */
using TelroZa.Core.AppControl;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Helpers;
using TelroZa.Core.ViewModels.Interfaces;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TelroZa.Core.Communication
{
    public class CommCap3030 : CommCAP3200
    {
        /// <summary>
        /// Last peak K values kept for the Danish evaluation; its six slots match EVAL_MaxAcc, and
        /// EvaluateSmoke averages the newest EVAL_NumOfAvg of them.
        /// </summary>
        double[] CALC_AvgValues = new double[6];

        public const bool Send_Descrite = true;

        InspectionTest.SmokeTestRequirements smokeTestRequirements;
        /// <summary>
        /// K limit for the vehicle, read from smokeViewModel.TypeSpec when a test starts; peaks at
        /// or below it, or 0.7 of it under Danish rules, end the test.
        /// </summary>
        double CapTypeValue = 0;
        Cap3030State CapState;
        /// <summary>
        /// Status word from the last FilteredOpacity reply; the state machine tests its bits to
        /// decide between error, warm-up, zeroing and ready.
        /// </summary>
        UInt16 CapStatus = 0;
        /// <summary>
        /// Raw opacity from the last FilteredOpacity reply, in thousandths: 500 means 50 % and is
        /// shown as 50.0.
        /// </summary>
        UInt16 CapOpacity = 0;
        UInt16 CapRPM = 0;

        const byte CMD_ESC = 0x21;
        const int GuardTime = 1000;
        byte CALC_AccCount = 0;
        /// <summary>
        /// Countdown in sampling steps, consumed by CapTimeOut; each timed state loads it before
        /// moving on.
        /// </summary>
        byte CapDelay = 0;

        const byte EVAL_MaxAcc = 6;
        const byte MaxAcc = 20;
        const byte EVAL_MinOpacity = 20;
        const byte EVAL_NumOfAvg = 3;
        const bool EVAL_FastPass = false;
        double CALC_AvgValue = 0;

        /// <summary>
        /// Tick counter shared by the pump-request branch, which acts when it passes 2, and the
        /// state machine, which acts when it passes 4.
        /// </summary>
        byte CapTimerCnt = 0;
        bool pumpStarted = false;
        protected ISmokeViewModel smokeViewModel;

        /// <summary>
        /// Pump requests are served from RequestData and cleared only when a Pump reply arrives, so
        /// a request is repeated until the meter answers.
        /// </summary>
        bool reqPumpStart = false;
        bool reqPumpStop = false;

        Cap3030Command prevcommand;
        Cap3030State prevstate = Cap3030State.STOP;

        /// <summary>
        /// Set while OnReceive parses, so that RequestData skips ticks and does not change state
        /// halfway through a reply.
        /// </summary>
        bool ignoreTimer = false;

        /// <summary>
        /// Codes sent as the frame type and carried in the first byte of replies; a reply is
        /// matched to the pending command by that byte.
        /// </summary>
        public enum Cap3030Command
        {
            Stop_Pump = 0x00,
            Start_Pump = 0x01,
            NAK = 0x15,
            DemandAcquisition = 0x61,
            GetSmokePeakValue = 0x62,
            MinGasTemperature = 0x68,
            Zero = 0x6C,
            WriteEEPROM = 0x6E,
            StopOfSampling = 0x71,
            Pump = 0x73,
            TrigSampling = 0x74,
            FilteredOpacity = 0x75,
            VersionAndSerial = 0x76,
        }

        /// <summary>
        /// Test stages: TRANSCHK to REG run once per test, then IDLE, WAIT, ACC, MEASURE and
        /// SAVE_VALUE repeat for each acceleration until a result or STOP.
        /// </summary>
        enum Cap3030State
        {
            TRANSCHK,
            WARMUP,
            ZERO,
            REG,
            ACC,
            MEASURE,
            SAVE_VALUE,
            IDLE,
            WAIT,
            TIMEOUT,
            SKIP,
            ABORT,
            STOP,
            STOP_PUMP
        }
        Cap3030Command _command = Cap3030Command.FilteredOpacity;
        /// <summary>
        /// Assigning a command marks it as not yet answered, so RequestData keeps resending a
        /// non-polling command until OnCA30Receive sees a reply with its code.
        /// </summary>
        Cap3030Command command
        {
            get => _command;
            set
            {
                _command = value;
                commandreceived = false;
            }
        }
        bool commandreceived = true;

        /// <summary>
        /// The model must also implement ISmokeViewModel, because smokeViewModel is used on the
        /// timer and receive paths without a null check.
        /// </summary>
        public CommCap3030(IBluetooth connection, IViewModelBase model) : base(connection, model)
        {
            smokeViewModel = model as ISmokeViewModel;
            smokeTestRequirements = CoreControl.appControl.SetKLimit();
            emissionViewModel.Button3Text = "";
            emissionViewModel.Button4Text = "START";
        }

        /// <summary>
        /// RequestData is hooked to the connection timer only after the base start succeeds, so a
        /// failed start leaves no polling running.
        /// </summary>
        public async override Task<bool> Start(int option)
        {
            if (await base.Start(option))
            {
                Connection.OnTimerTick += RequestData;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Puts the state machine into STOP and requests the pump stop. It then waits up to ten
        /// GuardTime periods, about ten seconds, for a Pump reply to clear reqPumpStop before
        /// stopping the base connection.
        /// </summary>
        public async override Task Stop()
        {
            int delayCount = 0;
            await StopCAP3030();
            reqPumpStop = true;
            while (delayCount < 10 && FCConnected && reqPumpStop)
            {
                delayCount++;
                await Task.Delay(GuardTime);
            }
            base.Stop();
        }

        /// <summary>
        /// Wraps one command in three "!" lines before and "ATO" after, each line ending in
        /// MyVar.CRLF.
        /// </summary>
        void sendOneATCommand(string message)
        {
            setIntoATMode();
            sendATCommand(message);
            setIntoDataMode();
        }

        void sendATCommand(string message)
        {
            Task.Delay(GuardTime);
            Connection.Send(message + MyVar.CRLF, false);
        }
        void setIntoATMode()
        {
            sendATCommand("!");
            sendATCommand("!");
            sendATCommand("!");
        }
        void setIntoDataMode()
        {
            sendATCommand("ATO");
        }

        /// <summary>
        /// Only sets a request flag; RequestData sends the pump frame later and OnCA30Receive
        /// updates pumpStarted once the meter answers.
        /// </summary>
        async Task TogglePump()
        {
            if (pumpStarted)
                reqPumpStop = true;
            else
                reqPumpStart = true;
        }

        /// <summary>
        /// Cancels any running test and resets the counters and averages. It starts at TRANSCHK,
        /// then requests the pump, since RequestData ignores ticks until the pump is started or
        /// requested.
        /// </summary>
        async Task StartCAP3030()
        {
            if (Connection.Connected)
            {
                await smokeViewModel.CancelTest();

                CapTypeValue = smokeViewModel.TypeSpec;

                CapState = Cap3030State.TRANSCHK;
                CapStatus = 0;
                CapOpacity = 0;
                FirstTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
                FirstTimer.Start();

                for (int i = 0; i < CALC_AvgValues.Length; i++)
                {
                    CALC_AvgValues[i] = 0;
                }

                CALC_AccCount = 0;
                CapRPM = 0;
                emissionViewModel.Button1Text = "ESC";

                reqPumpStart = true;

                await SetStandByDelay(1);
            }
        }
        async Task SetStandByDelay(int delay)
        {
            // The final zero byte is the slot that SendCAP3030Data overwrites with the checksum.
            byte[] taulugerdiBytes = new byte[] { 0x07, 0x01, 0x01, 0x00 };
            await SendCAP3030Data(Cap3030Command.WriteEEPROM, taulugerdiBytes);
        }

        async Task StopCAP3030()
        {
            if ( Connection.Connected)
            {
                CapState = Cap3030State.STOP;
            }
        }
        async Task SendCAP3030Command(Cap3030Command command)
        {
            await SendCAP3030Data(command, new byte[] { (byte)command, 0x00 });
        }

        /// <summary>
        /// Fills the last byte so that all bytes sum to 0 modulo 256; that slot must hold 0 on
        /// entry because it is counted in the sum. Example: {0x75, 0x00} sums to 117, so the last
        /// byte becomes (byte)(-117) = 0x8B.
        /// </summary>
        async Task SendCAP3030Data(Cap3030Command type, byte[] data)
        {
            int checkSum = 0;
            foreach (byte b in data)
                checkSum += b;
            checkSum = checkSum % 256;
            data[data.Length - 1] = (byte)(0x00 - checkSum);
            await Connection.Send(data, (byte)type, false);
        }

        /// <summary>
        /// Button tags map to actions: ESC stops and clears the guide text, PUMP toggles the pump,
        /// START begins a test, and ENTER skips the wait for an acceleration.
        /// </summary>
        public async override void ButtonPressed(string buttonTag)
        {
            switch(buttonTag)
            {
                case "ESC":
                    await StopCAP3030();
                    smokeViewModel.GuideText = "";
                    break;
                case "PUMP":
                    await TogglePump();
                    break;
                case "START":
                    await StartCAP3030();
                    break;
                case "ENTER":
                    await SkipCAP3030();
                    break;
            }
        }

        protected async override Task RequestData()
        {
            // Nothing is polled until the pump is started or a start is requested; ticks that
            // arrive during OnReceive are dropped.
            if (ignoreTimer || !pumpStarted && !reqPumpStart)
                return;

            bool SAMPLING;

            // With a request pending the counter moves twice per tick. Tick one goes to 1 here and
            // to 2 below and sends the normal command; tick two passes 2, resets, sends the pump
            // frame and returns. The two alternate until the Pump reply clears the request.
            if (reqPumpStart || reqPumpStop)
            {
                CapTimerCnt++;
                if (CapTimerCnt > 2)
                {
                    CapTimerCnt = 0;
                    if (reqPumpStart)
                    {
                        // Both pump frames carry the Pump code 0x73 as their first byte, so the
                        // reply is handled by the Pump case in OnCA30Receive.
                        await SendCAP3030Data(Cap3030Command.Start_Pump, new byte[] { 0x73, 0x01, 0x00 });
                    }
                    else if (reqPumpStop)
                    {
                        await SendCAP3030Data(Cap3030Command.Stop_Pump, new byte[] { 0x73, 0x00, 0x00 });
                    }
                    return;
                }
            }

            CapTimerCnt++;
            // Without pump requests the counter runs 1 to 5, so the state machine advances on
            // every fifth tick and only polls in between.
            SAMPLING = CapTimerCnt > 4;
            
            // An unanswered command other than FilteredOpacity blocks the state machine and is
            // resent each tick. Resetting to FilteredOpacity here makes polling the default once
            // it is answered.
            if (commandreceived || command == Cap3030Command.FilteredOpacity)
            {
                command = Cap3030Command.FilteredOpacity;

                if (SAMPLING)
                {
                    CapTimerCnt = 0;
                    switch (CapState)
                    {
                        case Cap3030State.TRANSCHK: //STEP 1 CHK TRANSDUCER
                            if ((CapStatus & 0xC000) > 0)
                            {
                                SetGuideTextFromTimer("Error: Transducer must be repaired!");
                                FirstTimer.Stop();
                            }
                            else
                                CapState = Cap3030State.WARMUP;
                            break;
                        case Cap3030State.WARMUP: //STEP 2 WARMING UP
                            if ((CapStatus & 0x100E) > 0)
                            {
                                SetGuideTextFromTimer(Translate("_WarmingUp") + " ...");
                            }
                            else
                            {
                                // Sets the zeroing bit locally before the Zero command is
                                // answered. ZERO then keeps waiting until a fresh FilteredOpacity
                                // reply replaces CapStatus with the meter's own bits.
                                CapStatus |= 0x100;
                                command = Cap3030Command.Zero;
                            }
                            break;
                        case Cap3030State.ZERO: //STEP 3 CALC_ZEROING
                            if ((CapStatus & 0x100) > 0)
                            {
                                SetGuideTextFromTimer(Translate("_Zero"));
                            }
                            else if ((CapStatus & 0xDBEF) > 0 || CapOpacity > EVAL_MinOpacity)
                            {
                                SetGuideTextFromTimer(Translate("_Initialize") + " 0x" + CapStatus.ToString("x").ToUpper());
                            }
                            else
                            {
                                // Regulation lasts EVAL_NumOfAvg + 7 = 10 sampling steps, because
                                // CapTimeOut decrements before testing for zero.
                                CapDelay = EVAL_NumOfAvg + 7;
                                CapState = Cap3030State.REG;
                            }
                            break;
                        case Cap3030State.REG: //STEP 4
                            SetGuideTextFromTimer(Translate("_Regulating"));
                            if (CapTimeOut())
                            {
                                CapDelay = EVAL_NumOfAvg;
                                CapState = Cap3030State.IDLE;
                            }
                            break;
                        case Cap3030State.ACC: //STEP 6
                            SetGuideTextFromTimer((CALC_AccCount + 1).ToString()+ ". " + Translate("_Acceleration"));
                            emissionViewModel.Button4Text = "ENTER";
                            // An opacity above EVAL_MinOpacity (20, so 2.0 %) counts as an
                            // acceleration and starts sampling.
                            if (CapOpacity > EVAL_MinOpacity || CapRPM > 1000)
                            {
                                command = Cap3030Command.TrigSampling;

                                CapDelay = (EVAL_NumOfAvg + 2);
                                CapState = Cap3030State.MEASURE;
                            }
                            break;
                        case Cap3030State.MEASURE: //STEP 7
                            emissionViewModel.Button4Text = "";
                            SetGuideTextFromTimer(Translate("_Measure"));
                            if (CapTimeOut())
                            {
                                command = Cap3030Command.StopOfSampling;
                                CapState = Cap3030State.SAVE_VALUE;
                            }
                            break;
                        case Cap3030State.SAVE_VALUE: //STEP 8
                            // The peak request is sent on this tick, and its reply triggers
                            // EvaluateSmoke while the sequence waits in IDLE for 5 steps.
                            command = Cap3030Command.GetSmokePeakValue;
                            CapDelay = 5;
                            CapState = Cap3030State.IDLE;
                            break;
                        case Cap3030State.IDLE: //STEP 9
                            SetGuideTextFromTimer(Translate("_Idle") + " " + Translate("_Speed").ToLower());
                            if (CapTimeOut())
                            {
                                command = Cap3030Command.StopOfSampling;
                                CapDelay = EVAL_NumOfAvg;
                                CapState = Cap3030State.WAIT;
                            }
                            break;
                        case Cap3030State.WAIT: //STEP 10
                            SetGuideTextFromTimer(Translate("_Wait") + " " +  CapDelay.ToString());
                            if (CapTimeOut())
                            {
                                CapDelay = EVAL_NumOfAvg + 2;
                                CapState = Cap3030State.ACC;
                                command = Cap3030Command.DemandAcquisition;
                            }
                            break;
                        case Cap3030State.TIMEOUT: //STEP 5
                            SetGuideTextFromTimer(Translate("_TimeOut"));
                            if (CapTimeOut())
                            {
                                CapDelay = EVAL_NumOfAvg + 2;
                                CapState = Cap3030State.IDLE;
                            }
                            break;
                        case Cap3030State.ABORT:
                            SetGuideTextFromTimer(Translate("_Aborted"));
                            break;
                        // Reached from ENTER during ACC and treated like a detected acceleration:
                        // sampling is started without waiting for opacity.
                        case Cap3030State.SKIP:
                            command = Cap3030Command.TrigSampling;
                            CapDelay = EVAL_NumOfAvg + 2;
                            CapState = Cap3030State.MEASURE;
                            break;
                        case Cap3030State.STOP:
                            emissionViewModel.Button1Text = "";
                            emissionViewModel.Button4Text = "START";
                            command = Cap3030Command.StopOfSampling;
                            CapDelay = 0;
                            CapState = Cap3030State.STOP_PUMP;
                            break;
                        // Repeats the stop request on each sampling step until the Pump reply
                        // clears pumpStarted, after which RequestData stops running.
                        case Cap3030State.STOP_PUMP:
                            reqPumpStop = true;
                            break;
                    }
                }
            }

            // Sent on every tick that gets this far, so a command chosen by the state machine goes
            // out on the same tick it is set.
            await SendCAP3030Command(command);

            if (command != Cap3030Command.FilteredOpacity || command != prevcommand || prevstate != CapState)
            {
                prevcommand = command;
                prevstate = CapState;

            }
        }
        void SetGuideTextFromTimer(string text)
        {
            // The assignment is posted through the app dispatcher, so the view model is not
            // touched directly on the caller's thread.
            CoreControl.appControl.CoreDispatcher.BeginInvoke(() =>
            {
                smokeViewModel.GuideText = text;
            });
        }

        /// <summary>
        /// Parser state, buffer index and running sum live in base fields and persist between
        /// calls, so a frame may arrive split across several chunks.
        /// </summary>
        protected override void OnReceive(Object sender, CommEventArg e, byte[] data)
        {
            ignoreTimer = true;

            try
            {
                byte rxByte;

                WorkCount = 0;

                while (WorkCount < data.Length)
                {
                    rxByte = data[WorkCount];

                    switch (State)
                    {
                        case "IDLE":
                            // A frame starts only on a lowercase command byte or NAK; other bytes
                            // in IDLE are skipped.
                            if ((rxByte >= (byte)'a' && rxByte <= (byte)'z') ||
                                 rxByte == (byte)Cap3030Command.NAK)
                            {
                                State = "WDATA";
                                DoneCount = 1;
                                Public_RXBuffer[0] = rxByte;
                                CheckSum = Public_RXBuffer[0];
                            }
                            break;

                        case "WDATA":
                            // A frame not closed within 10 bytes is dropped and parsing restarts
                            // at IDLE; the byte that triggers this is not stored.
                            if (DoneCount >= 10)
                            {
                                State = "IDLE";
                                e.MessageUnderstood = true;
                            }
                            else
                            {
                                Public_RXBuffer[DoneCount] = rxByte;
                                // A frame ends at the first byte equal to 256 minus the sum of the
                                // bytes before it. For example, after a first byte of 0x73 (115),
                                // a byte of 141 closes a two-byte frame.
                                if (rxByte == (256 - CheckSum))
                                {
                                    OnCA30Receive(e);
                                    State = "IDLE";
                                }
                                else
                                {
                                    CheckSum += Public_RXBuffer[DoneCount];
                                    DoneCount++;
                                }
                            }
                            break;
                    }
                    WorkCount++;
                }
            }
            finally
            {
                ignoreTimer = false;
            }

            // When no complete frame was recognised, the raw chunk is passed on as the message
            // data.
            if (!e.MessageUnderstood)
            {
                Array.Resize(ref e.MessageData, data.Length);
                Array.Copy(data, e.MessageData, data.Length);
                e.MessageUnderstood = true;
            }
        }

        /// <summary>
        /// Decodes the frame in Public_RXBuffer in place. The byte reversals below also change the
        /// copy put into e.MessageData.
        /// </summary>
        void OnCA30Receive(CommEventArg e)
        {
            byte[] buffer = Public_RXBuffer;
            double opacity;

            switch ((Cap3030Command)buffer[0])
            {
                case Cap3030Command.FilteredOpacity:
                    // After reversing bytes 1 to 6, a little-endian BitConverter reads the status
                    // from original bytes 5 and 6 and the opacity from original bytes 1 and 2,
                    // each high byte first.
                    Array.Reverse(buffer, 1, 6);
                    CapStatus = BitConverter.ToUInt16(buffer, 1);
                    CapOpacity = BitConverter.ToUInt16(buffer, 5);
                    RegLiveValues(CapOpacity);
                    break;
                case Cap3030Command.Zero:
                    // The meter's answer to Zero is what moves the sequence from WARMUP into ZERO.
                    CapState = Cap3030State.ZERO;
                    break;
                case Cap3030Command.DemandAcquisition:
                    break;
                case Cap3030Command.GetSmokePeakValue:
                    Array.Reverse(buffer, 1, 2);
                    // Big-endian value in thousandths, so bytes 0x04 0xD2 give 1234 and a K of
                    // 1.234.
                    opacity = BitConverter.ToUInt16(buffer, 1)/1000d;
                    smokeViewModel.CurrentTest.KLive = opacity;
                    EvaluateSmoke(opacity);
                    break;
                case Cap3030Command.Pump:
                    // pumpStarted follows whichever request was pending: true after a start and
                    // false after a stop. Both requests are then cleared.
                    pumpStarted = reqPumpStart;
                    reqPumpStart = false;
                    reqPumpStop = false;
                    break;
            }

            e.MessageCode = buffer[0];
            Array.Resize(ref e.MessageData, DoneCount);
            Array.Copy(buffer, e.MessageData, DoneCount);
            e.MessageUnderstood = true;

            // Marks the pending command as answered only if this reply carries its code;
            // FilteredOpacity replies cannot clear a pending Zero, for example.
            if (!commandreceived)

                commandreceived = (byte)command == buffer[0];
        }

        private void RegLiveValues(UInt16 opacity)
        {
            smokeViewModel.CurrentTest.OpacityLive = opacity / 10d;
            smokeViewModel.CurrentTest.KLive = OpacityToK(opacity);
            smokeViewModel.IsEditEnabled = false;
        }

        /// <summary>
        /// Decrements toward zero and reports true when zero is reached; a delay of 0 returns true
        /// at once, so STOP_PUMP-style zero delays expire immediately.
        /// </summary>
        bool CapTimeOut()
        {
            if (CapDelay > 0)
                CapDelay--;
            return CapDelay == 0;
        }

        /// <summary>
        /// Converts a raw opacity in thousandths to K with -ln(1 - N) / 0.43. For example, 500
        /// gives N = 0.5 and K ≈ 0.693 / 0.43 ≈ 1.61.
        /// </summary>
        double OpacityToK(ushort value)
        {
            double res = 0.0;
            try
            {
                res = value / 1000.0;
                res = - Math.Log(1.0 - res) / 0.43;
            }
            catch
            {
                res = 0.0;
            }
            return res;
        }

        /// <summary>
        /// Runs once per peak read-out. Under Danish rules, a peak at or below 0.7 of the limit
        /// ends the test at once. Otherwise it ends when the mean of the newest three peaks reaches
        /// the limit or after six peaks. Example with limit 2.5: peaks 3.0, 2.6 and 2.2 average
        /// 2.6, so the test continues; a fourth peak of 2.1 averages 2.3 and ends it.
        /// </summary>
        async void EvaluateSmoke(double value)
        {
            bool bResultReturned = false;

            RegisterAccResult(value);

            if (LanguageManager.GetLanguageName == "Danish")
            {
                if (CALC_AccCount < EVAL_MaxAcc)
                {
                    CALC_AvgValues[CALC_AccCount] = value;
                    CALC_AccCount++;
                    bResultReturned = true;
                }

                // The count was already incremented above, so the sixth peak skips the 0.7 rule
                // and goes to the averaging branch, which ends the test because the count has
                // reached EVAL_MaxAcc.
                if (CALC_AccCount < EVAL_MaxAcc && value <= CapTypeValue * 0.7)
                {
                    await StopCAP3030();
                    DisplayResult(value);
                    bResultReturned = true;
                }
                else if (CALC_AccCount >= EVAL_NumOfAvg)
                {
                    CALC_AvgValue = 0;
                    for (int i = CALC_AccCount - EVAL_NumOfAvg; i < CALC_AccCount; i++)
                    {
                        CALC_AvgValue += CALC_AvgValues[i];
                    }
                    CALC_AvgValue /= EVAL_NumOfAvg;

                    if (CALC_AvgValue <= CapTypeValue || CALC_AccCount >= EVAL_MaxAcc)
                    {
                        await StopCAP3030();
                        DisplayResult(CALC_AvgValue);
                        bResultReturned = true;
                    }
                }
            }
            else
            {
                // Outside the Danish rules the first peak at or below the limit ends the test; any
                // higher peak counts another acceleration, and after MaxAcc of them the last peak
                // is reported.
                if (value <= CapTypeValue)
                {
                    await StopCAP3030();
                    DisplayResult(value);
                    bResultReturned = true;
                }
                else
                {
                    CALC_AccCount++;
                    if (CALC_AccCount >= MaxAcc)
                    {
                        await StopCAP3030();
                        DisplayResult(value);
                    }
                    bResultReturned = true;
                }
            }

            // A new test row is opened after each handled peak, including a final result, up to 20
            // rows.
            if (bResultReturned && smokeViewModel.TestList.Count < 20)
            {
                smokeViewModel.AddNewSmokeTest();
            }
        }
        void RegisterAccResult(double kValue)
        {
            smokeViewModel.CurrentTest.KValue = kValue;
            smokeViewModel.CurrentTest.Opacity = smokeViewModel.KToOpacity(kValue);
        }

        /// <summary>
        /// Marks the current test as final and shows the K value rounded to two decimals in m-1.
        /// </summary>
        void DisplayResult(double kValue)
        {
            smokeViewModel.RegisterZeroK = true; 
            smokeViewModel.CurrentTest.FinalKValueReceived = true;
            smokeViewModel.GuideText = LanguageManager.Translate("_Result", "") + " = " + kValue.ToString("0.00") + " m-1";
        }

        /// <summary>
        /// Only acts while waiting for an acceleration; in any other state ENTER is ignored.
        /// </summary>
        async Task SkipCAP3030()
        {
            if (Connection.Connected)
            {
                if (CapState == Cap3030State.ACC)
                {
                    CapState = Cap3030State.SKIP;
                }
            }
        }

    }
}
