/*
 * Runs a smoke-opacity test on a CAP3200 device over a Bluetooth connection. Commands and polls go
 * out through SendCAP3200Data and a send queue. OnDGA1Receive sends each reply by its first byte
 * to a parser that fills the view model's current test. Progress is tracked two ways, from guide
 * texts in DigestText and from keyboard codes in SetKeyboard, and both drive TestingState and
 * InitializationProgress, which the screen shows as a 0–1 fraction. StartNow resets that state,
 * sends customer-specific limits and starts the device. OnDGA1_TestDone and ActivateCapelec then
 * either restart it or offer ESC and START buttons, while RequestData polls on each timer tick and
 * resends or drops a stuck queue head.
 */
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Helpers;
using TelroZa.Core.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using static TelroZa.Core.AppControl.CoreControl;

namespace TelroZa.Core.Communication
{
    public class CommCAP3200Smoke : CommCAP3200
    {
        /// <summary>
        /// Highest scaled RPM seen in status frames while flag bit 2048 is set; it is cleared after
        /// each K-value frame.
        /// </summary>
        private int MeasuredMaxRPM;
        /// <summary>
        /// Pre-test values passed to SmokeLimitCAP3200; StartNow sets PreTestOilTemp to 70 in every
        /// branch except Lithuania.
        /// </summary>
        private int PreTestMaxRPM;
        private int PreTestMinRPM;
        private int PreTestOilTemp;
        /// <summary>
        /// True from a successful StartCAP3200 until OnDGA1_TestDone; it gates live K parsing in
        /// status frames and the automatic start in ActivateCapelec.
        /// </summary>
        private bool SmoketestActive;
        protected ISmokeViewModel smokeViewModel;
        /// <summary>
        /// Acknowledgement flag for the SendOK retry loop: SendOK clears it, and a 'J' reply or any
        /// change of InitializationProgress sets it.
        /// </summary>
        private bool commandReceived = true;

        private SmoketestState testingState;
        /// <summary>
        /// Progress on a 0–10 scale; the view model receives it divided by 10.
        /// </summary>
        private int initializationProgress;
        /// <summary>
        /// ZeroKAccelerationCount drives zero-K registration in DigestText, while DigestText0 uses
        /// accelerationCount for the same decision.
        /// </summary>
        private int ZeroKAccelerationCount;
        private int accelerationCount;
        /// <summary>
        /// Time of the last queue resend in RequestData, used to keep resends at least one second
        /// apart.
        /// </summary>
        private DateTime timeOfLastRequest = DateTime.Now;

        public CommCAP3200Smoke(IBluetooth connection, ISmokeViewModel model)
            : base(connection, model)
        {
            // Maps each keyboard number the device reports to four button labels; every non-empty
            // label is a tag that ButtonPressed handles.
            KeyName.Add(0xFF, new string[] { "STOP", "RPM", "DYS", "OK"});
            KeyName.Add(0x05, new string[] { "ESC", "RPM", "DYS", "OK" });
            KeyName.Add(0x06, new string[] { "ESC", "DOWN", "UP", "" });
            KeyName.Add(0x0A, new string[] { "ESC", "DOWN", "UP", "OK" });
            KeyName.Add(0x0F, new string[] { "ESC", "", "", "" });
            KeyName.Add(0x04, new string[] { "ESC", "RPM", "ZERO", "K1" });
            GuidedMode = Settings.CapelecSmokeGuideMode;
            smokeViewModel = model;
            smokeViewModel.PotentiallyAllowZeroKRegistration = true;
            // RequestData polls the device on every tick of the connection timer.
            connection.OnTimerTick += RequestData;
        }

        private SmoketestState TestingState
        {
            get => testingState;
            set
            {
                // Only a real change acts, so assigning the current state again sends nothing.
                // Without guided mode, entering sensorWait or temperatureWait answers the device
                // prompt with OK automatically.
                if (value != testingState)
                {
                    testingState = value;
                    if (!GuidedMode)
                    {
                        if (testingState == SmoketestState.sensorWait || testingState == SmoketestState.temperatureWait)
                        {
                            SendOK();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keyboard codes give a second route to the same states. (0,0) returns to rpm from
        /// anywhere and stops the progress timer, and (5,2) moves to zero. (5,0) advances only zero
        /// to sensorWait, and (5,0x0E) advances only sensorWait to temperatureWait, so these two
        /// are ignored when they arrive out of order.
        /// </summary>
        protected override void SetKeyboard(byte number, byte status)
        {
            base.SetKeyboard(number, status);
            if (Keyboard.number == 0 && Keyboard.status == 0)
            {
                endProgressTimer();
                TestingState = SmoketestState.rpm;
                InitializationProgress = 1;
            }
            else if (Keyboard.number == 5 && Keyboard.status == 2)
            {
                TestingState = SmoketestState.zero;
                InitializationProgress = 2;
            }
            else if (Keyboard.number == 5 && Keyboard.status == 0)
            {
                if (TestingState == SmoketestState.zero)
                {
                    TestingState = SmoketestState.sensorWait;
                    InitializationProgress = 3;
                }
            }
            else if (Keyboard.number == 5 && Keyboard.status == 0x0E)
            {
                if (TestingState == SmoketestState.sensorWait)
                {
                    TestingState = SmoketestState.temperatureWait;
                    InitializationProgress = 4;
                }
            }
        }

        private int InitializationProgress
        {
            get => initializationProgress;
            set
            {
                // Because commandReceived is set here, a progress step counts as an
                // acknowledgement and ends any SendOK retries.
                if (value != initializationProgress)
                {
                    initializationProgress = value;
                    commandReceived = true; // requierd in guide mode
                    // Posted through the core dispatcher rather than set directly; 5 shows as 0.5
                    // and 10 as 1.0.
                    appControl.CoreDispatcher.BeginInvoke(() => smokeViewModel.InitializationProgress = initializationProgress / 10.0);
                }
            }
        }

        /// <summary>
        /// Function that should decode guide texts from sensor and update the test progress
        /// </summary>
        protected void DigestText0(string guidetext)
        {
            // Each guide text advances at most one state, and only when it holds the keywords for
            // the current state. The switch reads the field, but every assignment goes through the
            // setter so the automatic OK still runs.
            switch (testingState)
            {
                case SmoketestState.inactive:
                    TestingState = SmoketestState.rpm;
                    InitializationProgress = 1;
                    accelerationCount = 0;
                    endProgressTimer();
                    break;

                case SmoketestState.rpm:
                    // "ONTROL" matches both the "CONTROL" and "KONTROL" spellings further down,
                    // and the same upper-casing is applied to every keyword test.
                    if (guidetext.ToUpper().Contains("ZERO") || guidetext.ToUpper().Contains("NUL") || guidetext.ToUpper().Contains("INSERT")) // CAP3000 has different texts in different languages...
                    {
                        TestingState = SmoketestState.zero;
                        InitializationProgress = 2;
                    }
                    break;

                case SmoketestState.zero:
                    if (guidetext.ToUpper().Contains(" RPM ") || guidetext.ToUpper().Contains("TEMP"))
                    {
                        TestingState = SmoketestState.sensorWait;
                        InitializationProgress = 3;
                    }
                    break;

                // Any text at all advances sensorWait.
                case SmoketestState.sensorWait:
                    TestingState = SmoketestState.temperatureWait;
                    InitializationProgress = 4;
                    break;

                case SmoketestState.temperatureWait:
                    if (guidetext.ToUpper().Contains("REGULATION") || guidetext.ToUpper().Contains("ONTROL") || guidetext.ToUpper().Contains("FÖRBEREDER") || guidetext.ToUpper().Contains("RENGÖRING"))
                    {
                        TestingState = SmoketestState.regulation;
                        InitializationProgress = 5;
                        // Progress creeps from 5 towards 9 over 10 seconds until an acceleration
                        // prompt ends the timer.
                        startProgressTimer(5, 9, 10);
                    }
                    break;
                case SmoketestState.regulation:
                case SmoketestState.idle:
                    if (guidetext.ToUpper().Contains("ACC") && !guidetext.ToUpper().Contains("RENGÖRING") && !guidetext.ToUpper().Contains("CLEAN"))
                    {
                        endProgressTimer();
                        TestingState = SmoketestState.acceleration;
                        InitializationProgress = 10;
                        accelerationCount++;
                        // Registration opens from the third acceleration, because the count is
                        // incremented first and 3 > 2.
                        smokeViewModel.AllowZeroKRegistration = accelerationCount > 2;
                    }
                    break;
                case SmoketestState.acceleration:
                    if (guidetext.ToUpper().Contains("IDLE") || guidetext.ToUpper().Contains("TOMGANG") || guidetext.ToUpper().Contains("TOMGÅNG"))
                    {
                        TestingState = SmoketestState.idle;
                    }
                    break;
            }
        }

        /// <summary>
        /// Only raises progress, so guide texts that arrive out of order cannot move the bar
        /// backwards.
        /// </summary>
        private void IncrementProgress(int progress)
        {
            if (progress > InitializationProgress)
                InitializationProgress = progress;
        }

        /// <summary>
        /// Unlike DigestText0, keywords are matched whatever the current state is. They are checked
        /// top to bottom and the first hit wins, so a text holding both "ZERO" and "TEMP" counts as
        /// zero. The inactive case ignores the text and resets to rpm.
        /// </summary>
        protected override void DigestText(string guidetext)
        {
            if (TestingState == SmoketestState.inactive)
            {
                TestingState = SmoketestState.rpm;
                InitializationProgress = 1;
                accelerationCount = 0;
                endProgressTimer();
            }
            else if (guidetext.ToUpper().Contains("ZERO") || guidetext.ToUpper().Contains("NUL") || guidetext.ToUpper().Contains("INSERT")) // CAP3000 has different texts in different languages...
            {
                TestingState = SmoketestState.zero;
                IncrementProgress(2);
            }
            else if (guidetext.ToUpper().Contains(" RPM ") || guidetext.ToUpper().Contains("TEMP"))
            {
                // Passing through sensorWait keeps the setter's transitions in order; in
                // non-guided mode each state that actually changes calls SendOK.
                TestingState = SmoketestState.sensorWait;
                TestingState = SmoketestState.temperatureWait;
                IncrementProgress(4);
            }
            else if (guidetext.ToUpper().Contains("REGULATION") || guidetext.ToUpper().Contains("ONTROL") || guidetext.ToUpper().Contains("FÖRBEREDER") || guidetext.ToUpper().Contains("RENGÖRING"))
            {
                TestingState = SmoketestState.regulation;
                IncrementProgress(5);
                startProgressTimer(5, 9, 10);
            }
            else if (guidetext.ToUpper().Contains("ACC") && !guidetext.ToUpper().Contains("CLEAN") && !guidetext.ToUpper().Contains("RENG"))
            {
                endProgressTimer();
                TestingState = SmoketestState.acceleration;
                IncrementProgress(10);
                accelerationCount++;
                if (smokeViewModel.PotentiallyAllowZeroKRegistration)
                {
                    // The counter is read before it is incremented, so successive accelerations
                    // show 0/3, 1/3, 2/3, then 3/3, and registration is allowed from the fourth (3
                    // > 2).
                    smokeViewModel.AllowZeroKRegistration = ZeroKAccelerationCount > 2;
                    smokeViewModel.RegZeroProgressText = Math.Min(ZeroKAccelerationCount, 3).ToString() + "/3";
                    ZeroKAccelerationCount++;
                }
                else
                {
                    // When the view model withdraws permission, the count restarts and the display
                    // is cleared.
                    ZeroKAccelerationCount = 0;
                    smokeViewModel.RegZeroProgressText = "";
                    smokeViewModel.AllowZeroKRegistration = false;
                }
            }
            else if (guidetext.ToUpper().Contains("IDLE") || guidetext.ToUpper().Contains("TOMGANG") || guidetext.ToUpper().Contains("TOMGÅNG"))
            {
                TestingState = SmoketestState.idle;
            }
        }

        /// <summary>
        /// Progress-animation state written by startProgressTimer and read on each tick.
        /// </summary>
        int initialStep;
        private int progressSteps;
        private int timePerStep;
        private DateTime startTime;
        private int mssToWait;

        /// <summary>
        /// With (5, 9, 10) this gives progressSteps 4, mssToWait 10000 and timePerStep 2 (10/4 by
        /// integer division). Each call attaches one more tick handler, and each endProgressTimer
        /// removes one, so a second call before endProgressTimer leaves two attached.
        /// </summary>
        private void startProgressTimer(int initialStep, int finalStep, int secToWait)
        {
            this.initialStep = initialStep;
            int steps = finalStep - initialStep;
            progressSteps = steps;
            startTime = DateTime.Now;
            timePerStep = secToWait / steps;
            mssToWait = secToWait * 1000;
            Connection.OnTimerTick += progressTimerTick;
        }

        public async Task progressTimerTick()
        {
            int millisecondsElapsed = (int)(DateTime.Now.Subtract(startTime).TotalMilliseconds);
            // Progress grows linearly and stops at the final step. At 5000 ms of 10000 it is 5 +
            // (int)(0.5 × 4) = 7, and from 10000 ms on it is 9. IncrementProgress keeps any higher
            // value already set.
            int progressLevel = initialStep + (int)(Math.Min((double)millisecondsElapsed / mssToWait, 1) * progressSteps);
            IncrementProgress(progressLevel);
        }

        private void endProgressTimer()
        {
            // Removing a handler that is not attached does nothing, so resets can call this
            // freely.
            Connection.OnTimerTick -= progressTimerTick;
        }

        /// <summary>
        /// Most tags map to a command-button code sent with Smoke_CommandButton_J. OK goes through
        /// the retrying SendOK, ZERO has its own command, and STOP and START are handled locally.
        /// </summary>
        public async override void ButtonPressed(string buttonTag)
        {
            switch (buttonTag)
            {
                case "ESC":
                    await SendCAP3200Data(WIN3200.Smoke_CommandButton_J, 0x01, false);
                    break;
                case "PRINT":
                    await SendCAP3200Data(WIN3200.Smoke_CommandButton_J, 0x02, false);
                    break;
                case "RPM":
                    await SendCAP3200Data(WIN3200.Smoke_CommandButton_J, 0x03, false);
                    break;
                case "OK":
                    SendOK();
                    break;
                case "DYS":
                    await SendCAP3200Data(WIN3200.Smoke_CommandButton_J, 0x05, false);
                    break;
                case "UP":
                    await SendCAP3200Data(WIN3200.Smoke_CommandButton_J, 0x06, false);
                    break;
                case "DOWN":
                    await SendCAP3200Data(WIN3200.Smoke_CommandButton_J, 0x07, false);
                    break;
                case "ZERO":
                    await SendCAP3200Data(WIN3200.Smoke_Zero_Z, false);
                    break;
                case "K1":
                    await SendCAP3200Data(WIN3200.Smoke_CommandButton_J, 0x08, false);
                    break;
                case "CLRK1":
                    await SendCAP3200Data(WIN3200.Smoke_CommandButton_J, 0x09, false);
                    break;
                case "STOP":
                    StopCAP3200();
                    (Model as ISmokeViewModel).GuideText = Translate("_Fail");
                    break;
                case "START":
                    StartNow();
                    break;
            }
            // Every press, an unknown tag included, ends with a keyboard-status request, whose 'F'
            // reply goes to OnDGA1_Message.
            await SendCAP3200Data(WIN3200.Smoke_KeyboardStatus_F, false);
        }

        private async void StartNow()
        {
            // The field is set directly, bypassing the setter, so the reset sends no automatic OK.
            testingState = SmoketestState.inactive;
            InitializationProgress = 0;
            double opacityLimit = 0;
            double kLimit = 0;
            if (Model != null)
            {
                if ((Model as ISmokeViewModel).CurrentTest != null)
                    (Model as ISmokeViewModel).CurrentTest.Clear();
                // Limits are sent only for the listed customers or a Danish language setting;
                // otherwise StartCAP3200 runs without SmokeLimitCAP3200.
                if (Settings.CustomerIs(new Customers[] { Customers.DubaiGalrebex, Customers.DubaiInspectionTordazo, Customers.DubaiInspectionLanvoza, Customers.DubaiInspectionZENNOZA, Customers.QatarInspection, Customers.LITHUANIA, Customers.GhanaInspection,Customers.LanviLin,Customers.FenbeliaTestingCenter }) || Settings.LanguageIs(new string[] { "Danish" }))
                {
                    // A missing or non-positive type specification defaults to 1.5, which then
                    // becomes the opacity limit.
                    if ((Model as ISmokeViewModel).TypeSpec <= 0)
                        (Model as ISmokeViewModel).TypeSpec = 1.5;
                    try
                    {
                        opacityLimit = (Model as ISmokeViewModel).TypeSpec;

                        // Lithuania is checked first, so it wins even with a Danish language
                        // setting. Its K limit is 90% of the opacity limit (1.5 gives 1.35), and
                        // the pre-test fields are passed as they stand.
                        if (Settings.CustomerIs(new Customers[] { Customers.LITHUANIA }))
                        {
                            var isNewTest = appControl.CurrentTest.GUID == MyVar.EmptyGuid;
                            kLimit = opacityLimit * 0.9;
                            SmokeLimitCAP3200(opacityLimit, kLimit, PreTestOilTemp, PreTestMinRPM, PreTestMaxRPM);
                        }
                        else
                        {
                            // Danish uses a K limit of 70% of the opacity limit (1.5 gives 1.05),
                            // Ghana sends a K limit of 0, and all others use the opacity limit
                            // itself, each with oil temperature 70.
                            if (LanguageManager.LanguageIs("Danish"))
                            {
                                PreTestOilTemp = 70;
                                kLimit = opacityLimit * 0.7;
                                SmokeLimitCAP3200(opacityLimit, kLimit, PreTestOilTemp, 0, 0);
                            }
                            else if (Settings.CustomerIs(new Customers[] { Customers.GhanaInspection }))
                            {
                                kLimit = 0;
                                PreTestOilTemp = 70;
                                SmokeLimitCAP3200(opacityLimit, kLimit, PreTestOilTemp, 0, 0);
                            }
                            else
                            {
                                kLimit = opacityLimit;
                                PreTestOilTemp = 70;
                                SmokeLimitCAP3200(opacityLimit, kLimit, PreTestOilTemp, 0, 0);
                            }
                        }
                    }
                    catch
                    {
                        // Any exception while setting limits abandons the start, so StartCAP3200
                        // is not called.
                        return;
                    }
                }
            }
            await StartCAP3200();
        }

        /// <summary>
        /// Sends OK up to three times, 250 ms apart, until a 'J' reply or a progress change sets
        /// commandReceived. Because it is async void, callers carry on without waiting for the
        /// retries.
        /// </summary>
        private async void SendOK()
        {
            int counter = 0;
            commandReceived = false;
            while (!commandReceived && counter < 3)
            {
                if (counter > 0)
                    await Task.Delay(250);
                // Checked again after the delay because the acknowledgement may have arrived in
                // the meantime.
                if (!commandReceived)
                    await SendCAP3200Data(WIN3200.Smoke_CommandButton_J, 0x04, true);
                counter++;
            }
        }

        protected override async Task<bool> StartCAP3200()
        {
            bool success = await base.StartCAP3200();
            if (success)
            {
                // Set before ActivateCapelec so that call shows the ESC and START buttons instead
                // of calling StartNow again.
                SmoketestActive = true;
                ActivateCapelec();
                (Model as ISmokeViewModel).GuideText = Translate("_Wait") + " ";
            }
            return success;
        }

        /// <summary>
        /// data[1] locates the value, which is five characters starting at data[1] − 3; frames with
        /// data[1] below 5 are ignored.
        /// </summary>
        public void OnDGA1_ACCTime_Receive(byte[] data)
        {
            if (data[1] >= 5)
            {
                (Model as ISmokeViewModel).CurrentTest.AccTime = Convert.ToDouble(StringLib.GetNumberFromStrFaster(StringLib.ByteArrayToString(data, data[1] - 3, 5)));
            }
        }

        /// <summary>
        /// Averages the last three K values; with fewer than three tests it returns the last one.
        /// An empty list makes the index −1 and throws. For example 1.2, 1.5 and 1.8 average to
        /// 1.5.
        /// </summary>
        private double AverageKValues()
        {
            double maxK = Double.MinValue;
            double minK = Double.MaxValue;
            double valueSum = 0;
            List<double> tests = new List<double>();
            foreach (var tst in smokeViewModel.TestList)
            {
                tests.Add(tst.KValue);
            }
            if (smokeViewModel.TestList.Count < 3)
                return tests[tests.Count - 1];

            for (int i = tests.Count - 3; i < tests.Count; i++)
            {
                valueSum += tests[i];
                minK = Math.Min(minK, tests[i]);
                maxK = Math.Max(maxK, tests[i]);
            }
            return valueSum / 3;
        }

        public void OnDGA1_KValue_Receive(byte[] data)
        {
            if (data[1] >= 5)
            {
                // Four dashes in the value field mean no result, so nothing is stored, though
                // MeasuredMaxRPM is still cleared below.
                if (StringLib.ByteArrayToString(data, data[1] - 2, 4) != "----")
                {
                    double kValue = Convert.ToDouble(StringLib.GetNumberFromStrFaster(StringLib.ByteArrayToString(data, data[1] - 3, 5)));
                    (Model as ISmokeViewModel).CurrentTest.KValue = kValue;
                    (Model as ISmokeViewModel).CurrentTest.Opacity = KToOpacity(kValue);
                    (Model as ISmokeViewModel).CurrentTest.FinalKValueReceived = true;
                    (Model as ISmokeViewModel).AccelerationReceived = true;

                    // Customer codes 34, 40, 43, 44, 46, 47 and 50 stop the device instead of
                    // adding the result as a new test; every other code adds it.
                    switch (Settings.Customer)
                    {
                        case 16:
                        case 45:
                            (Model as ISmokeViewModel).AddNewSmokeTest();
                            break;
                        case 34:
                        case 40:
                        case 43:
                        case 44:
                        case 46:
                        case 47:
                        case 50:
                            StopCAP3200();
                            break;
                        default:
                            (Model as ISmokeViewModel).AddNewSmokeTest();
                            break;
                    }
                    // For Ghana, the device stops once six tests are stored and the guide text
                    // shows the average of the last three.
                    if (smokeViewModel.TestList.Count >= 6 && Settings.CustomerIs(new[] { Customers.GhanaInspection }))
                    {
                        StopCAP3200();
                        smokeViewModel.GuideText = $"{Translate("_Result")} = {AverageKValues()} m-1";
                    }
                }
                MeasuredMaxRPM = 0;
            }
        }

        public void OnDGA1_RPMValue_Receive(byte[] data)
        {
            if (data[1] >= 5)
            {
                // Same layout as the K value: dashes skip the frame, and otherwise five characters
                // from data[1] − 3 are parsed as RPM.
                if (StringLib.ByteArrayToString(data, data[1] - 2, 4) != "----")
                {
                    int rpmMax = Convert.ToInt16(StringLib.GetNumberFromStrFaster(StringLib.ByteArrayToString(data, data[1] - 3, 5)));
                    (Model as ISmokeViewModel).CurrentTest.RpmMax = rpmMax;
                }
            }
        }

        /// <summary>
        /// Converts K (m-1) to opacity percent as (1 − e^(−0.43·k)) × 100, rounded to one decimal:
        /// k = 1.5 gives 47.5 and k = 0 gives 0.
        /// </summary>
        public double KToOpacity(double k)
        {
            return RoundToDecimal((1 - Math.Exp(-0.43 * k)) * 100, 1);
        }

        private double RoundToDecimal(double value, int decimals)
        {
            // Math.Round rounds midpoints to even: 47.25 at one decimal becomes 472.5, then 472,
            // then 47.2.
            return Math.Round(value * Math.Pow(10, decimals)) / Math.Pow(10, decimals);
        }

        public void OnDGA1_Status_Receive(byte[] data)
        {
            // Reads fixed five-character fields: live K at offset 2 (only while a test is active),
            // flags at 12, RPM values at 17, 22 and 27, and oil temperature at 32. A parse failure
            // stops the rest of the frame from being applied, and the exception is discarded.
            try
            {
                if (SmoketestActive)
                {
                    double kValue = Convert.ToDouble(StringLib.GetNumberFromStrFaster(StringLib.ByteArrayToString(data, 2, 5)));
                    (Model as ISmokeViewModel).CurrentTest.KLive = kValue;
                    (Model as ISmokeViewModel).CurrentTest.OpacityLive = KToOpacity(kValue);
                }

                UInt16 resultFlages = Convert.ToUInt16(StringLib.GetNumberFromStrFaster(StringLib.ByteArrayToString(data, 12, 5)));
                short rpmMax = Convert.ToInt16(StringLib.GetNumberFromStrFaster(StringLib.ByteArrayToString(data, 17, 5)));
                (Model as ISmokeViewModel).CurrentTest.RpmMin = Convert.ToInt16(StringLib.GetNumberFromStrFaster(StringLib.ByteArrayToString(data, 22, 5)));
                int rpmMaxScaled = 0;
                string rpmScaled;
                if (!MyVar.CapUsingCAP8530)
                {
                    rpmScaled = StringLib.GetNumberFromStrFaster(StringLib.ByteArrayToString(data, 27, 5));
                    rpmMaxScaled = Convert.ToUInt16(rpmScaled);
                    // A zero reading leaves the previous RpmMax in place.
                    if (rpmMaxScaled > 0)
                    {
                        (Model as ISmokeViewModel).CurrentTest.RpmMax = rpmMaxScaled;
                    }

                    // Only frames with flag bit 2048 set can raise MeasuredMaxRPM.
                    if ((resultFlages & 2048) > 0)
                    {
                        if (MeasuredMaxRPM < rpmMaxScaled)
                            MeasuredMaxRPM = rpmMaxScaled;
                    }
                }



                int maxRpm = rpmMax + (Model as ISmokeViewModel).CurrentTest.RpmMin +
                             rpmMaxScaled;

                string oilTemp = StringLib.GetNumberFromStrFaster(StringLib.ByteArrayToString(data, 32, 5));
                // A temperature of zero or below leaves the previous value in place.
                if (Convert.ToDouble(oilTemp) > 0)
                {
                    (Model as ISmokeViewModel).CurrentTest.OilTemperature = Convert.ToDouble(oilTemp);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Quit is sent three times, each awaited, before the local state is reset. base.Stop() is
        /// not awaited, so this method can finish before it does.
        /// </summary>
        public async override Task Stop()
        {
            await SendCAP3200Data(WIN3200.Quit, true);
            await SendCAP3200Data(WIN3200.Quit, true);
            await SendCAP3200Data(WIN3200.Quit, true);
            // Changing to inactive does not trigger the setter's automatic OK.
            TestingState = SmoketestState.inactive;
            InitializationProgress = 0;
            endProgressTimer();
            base.Stop();
        }

        protected override void ActivateCapelec()
        {
            base.ActivateCapelec();
            // Without guided mode, an inactive session starts on its own; otherwise the buttons
            // become ESC and START, and START calls StartNow.
            if (!GuidedMode && TestingState == SmoketestState.inactive && !SmoketestActive)
            {
                StartNow();
            }
            else
            {
                (Model as ISmokeViewModel).Button1Text = "ESC";
                (Model as ISmokeViewModel).Button2Text = "";
                (Model as ISmokeViewModel).Button3Text = "";
                (Model as ISmokeViewModel).Button4Text = "START";
            }
        }

        protected override void OnDGA1_TestDone(byte[] data)
        {
            // Cleared before ActivateCapelec, which can only restart when this is false; later
            // status frames also stop updating the live K.
            SmoketestActive = false;
            // The final result replaces the live readings, so the screen ends on it.
            if ((Model as ISmokeViewModel).CurrentTest.FinalKValueReceived)
            {
                (Model as ISmokeViewModel).CurrentTest.KLive = (Model as ISmokeViewModel).CurrentTest.KValue;
                (Model as ISmokeViewModel).CurrentTest.OpacityLive = (Model as ISmokeViewModel).CurrentTest.Opacity;
            }
            ActivateCapelec();
        }

        protected override async Task OnDGA1Receive(object o, CommEventArg arg)
        {
            await base.OnDGA1Receive(o, arg);
            // The first byte is the reply's command letter in ASCII, for example 74 for 'J'.
            switch (Public_RXBuffer[0])
            {
                case 74: //J
                    commandReceived = true;
                    break;
                case 70:  //F
                    OnDGA1_Message(Public_RXBuffer);
                    break;
                case 69:  //E
                    OnDGA1_Status_Receive(Public_RXBuffer);
                    // Bits of byte 37 request follow-up data: 0x01 the keyboard status, 0x08 the
                    // acceleration time and result, and 0x80 the opacity result. Several bits can
                    // be set in one frame.
                    if ((Public_RXBuffer[37] & 0x01) > 0)
                        await SendCAP3200Data(WIN3200.Smoke_KeyboardStatus_F, false);
                    if ((Public_RXBuffer[37] & 0x08) > 0)
                    {
                        await SendCAP3200Data(WIN3200.Smoke_AccTime_z, false);
                        await SendCAP3200Data(WIN3200.Smoke_AccResult_T, false);
                    }
                    if ((Public_RXBuffer[37] & 0x80) > 0)
                        await SendCAP3200Data(WIN3200.Smoke_OpacityResult_r, false);
                    // A pending limit is resent with every status frame until a 'y' or 'r' reply
                    // clears CAP3200_SetLimit.
                    if (CAP3200_SetLimit)
                        await SendCAP3200Data(WIN3200.Smoke_OpacityLimit_y, CAP3200_SmokeLimitData, false);
                    break;
                case 114: //r
                    CAP3200_TestDone = true;
                    CAP3200_SetLimit = false; //Should have been set already
                    break;
                case 84: //T
                    OnDGA1_KValue_Receive(Public_RXBuffer);
                    break;
                case 117: //u
                    OnDGA1_RPMValue_Receive(Public_RXBuffer);
                    break;
                case 121: //y
                    CAP3200_SetLimit = false;
                    break;
                case 122: //z
                    OnDGA1_ACCTime_Receive(Public_RXBuffer);
                    break;
            }

            // Polling normally runs at 100 ms, and after a queued send the next tick comes after 1
            // s.
            if (FirstTimer.Interval.Milliseconds != 100)
                FirstTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            // Only the head of CAP3200_Buf is sent here. A finished test is handled once no queued
            // data remains, and its flag is cleared afterwards so it is processed once.
            if (CAP3200_Buf.Count > 0 || CAP3200_TestDone)
            {
                if (CAP3200_Buf.Count > 0)
                {
                    CAP3200_SendingData = true;
                    await Connection.Send(CAP3200_Buf[0], CAP3200_Buf[0][0], false);
                    FirstTimer.Interval = new TimeSpan(0, 0, 1);
                    FirstTimer.Start();
                }
                else if (CAP3200_TestDone)
                {
                    OnDGA1_TestDone(Public_RXBuffer);
                    CAP3200_TestDone = false;
                }
            }
            else
            {
                FirstTimer.Start();
            }
            FirstTimer.Start();
        }

        protected override async Task RequestData()
        {
            // The timer is stopped while this runs and restarted in finally, even after an
            // exception or an early return.
            FirstTimer.Stop();
            try
            {
                if (CAP3200_Buf.Count > 0)
                {
                    // A queued item is resent at most once a second. Between resends, and whenever
                    // the queue is empty, the status poll E goes out instead.
                    if (DateTime.Now.Subtract(timeOfLastRequest).TotalSeconds > 1.0)
                    {
                        timeOfLastRequest = DateTime.Now;
                        // With the counter starting at 0, the head is resent four times (counter 1
                        // to 4) and dropped on the fifth due tick, when 4 > 3.
                        if (CAP3200_ResendCounter > 3)
                        {
                            CAP3200_ResendCounter = 0;
                            if (CAP3200_Buf.Count > 0)
                                CAP3200_Buf.RemoveAt(0); //Scrapped!!
                        }

                        if (CAP3200_Buf.Count > 0)
                        {
                            CAP3200_ResendCounter++;
                            CAP3200_SendingData = true;
                            await Connection.Send(CAP3200_Buf[0], CAP3200_Buf[0][0], false);
                            return;
                        }
                        else
                        {
                            // When dropping the head emptied the queue, the status poll goes out
                            // instead.
                            await SendCAP3200Data(WIN3200.Smoke_DataAndStatusB_E, true);
                            return;
                        }
                    }
                }
                await SendCAP3200Data(WIN3200.Smoke_DataAndStatusB_E, true);
            }
            finally
            {
                FirstTimer.Start();
            }
        }

        public override void ConnectionStatusChanged(bool connected)
        {
            base.ConnectionStatusChanged(connected);
        }
    }
}
