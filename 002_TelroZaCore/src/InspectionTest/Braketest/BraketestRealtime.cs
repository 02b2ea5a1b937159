/*
 * Tracks live readings from a brake test stand, such as left and right brake force, wheel weights,
 * suspension, sideslip, tick counters and a command byte, as change-notifying properties. Most
 * setters go through SetProperty and, only when the stored value changes, post typed events to
 * subscribers through CoreDispatcher.BeginInvoke. DigestData is meant to run after a batch of
 * readings has been stored: it refreshes the running state and axle number, then acts on a newly
 * changed command byte. Subclasses supply the axle number, running state, suspension motor state
 * and command evaluation. BraketestConfig holds the stand's unit classes and maps the user's unit
 * settings onto a BraketesterUnits record.
 */
namespace TelroZa.Core.InspectionTest.Braketest
{
    using TelroZa.Core.AppControl;
    using TelroZa.Core.AppControl.Interfaces;
    using TelroZa.Core.Braketest;
    using TelroZa.Core.Communication;
    using TelroZa.Core.Helpers;
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;

    /// <summary>
    /// Base for stand-specific realtime models; derived classes fill the properties from incoming
    /// data and override the virtual hooks, which do nothing here.
    /// </summary>
    public abstract class BraketestRealtime : PropertyChangeNotifier
    {
        private const int defaultCmdConnected = 0x3E;
        private const int defaultCmdNotConnected = 0x3F;
        /// <summary>
        /// Copy of the static counter taken at construction, so the first instance gets 1, the
        /// second 2, and so on.
        /// </summary>
        public int InstanceCounter;
        private const int NoCommandYet = 0x3F;
        private static int instanceCounter = 0;

        private int axleNo;
        private double bfL;
        public double BfL_NoScale;
        private double bfR;
        public double BfR_NoScale;
        private bool btRunning;
        protected BraketestConfig Config;
        /// <summary>
        /// One static object shared by every instance; each suspension data event hands subscribers
        /// the result of calling its CopyFrom with the current instance.
        /// </summary>
        private static BrakeTestRealtimeClone clone = new BrakeTestRealtimeClone(null);
        /// <summary>
        /// Never reset in the code shown, so only the first DoOnBrakeTestData call is swallowed.
        /// </summary>
        private int dataSkipCount;
        private bool? guideEval;
        private string guideText = "";
        private string inputUnit = "kg\nmm\nbar";
        /// <summary>
        /// Starts at 0x3F, which the IrCmd setter never stores because it maps any value whose low
        /// six bits are all set to 0x3E.
        /// </summary>
        private byte irCmd = 0x3F;
        private uint irNum;
        public bool IsDataPaused;
        private bool leftWheelInRollers;
        /// <summary>
        /// With the defaults, the upper check in SetBrakeForceProperty is disabled (-1) and the
        /// lower one fires when a force falls to 1 or below.
        /// </summary>
        public int LowerBrakeForceThreshold { get; private set; } = 1;
        /// <summary>
        /// Set by ShowMessage; HideMessage keeps the text until more than one second has passed
        /// since this time.
        /// </summary>
        private DateTime messageTimeStamp = DateTime.MinValue;
        /// <summary>
        /// Passed by reference to setSuspension, which sets it to true when a change is only used
        /// to arm later events.
        /// </summary>
        public bool NewStartLeft;
        public bool NewStartRight;
        public OnAxleResetEvent OnAxleReset;
        public OnBrakeForceChangeEvent OnBrakeForceChanged;
        public OnActiveChangeEvent OnBraketestActiveChange;
        public OnBrakeTestDataEvent OnBrakeTestData;
        public OnSignalSuccessEventHandler OnBraketestReset;
        public OnSignalSuccessEventHandler OnKeyAcknowledged;
        public OnSideslipChangedEvent OnSideslipChanged;
        public OnActiveChangeEvent OnSuspensionActiveChange;
        public OnSuspensionChangedEvent OnSuspensionChanged;
        public OnBrakeTestDataEvent OnSuspensionData;
        public OnBrakeForceChangeEvent OnTickChanged;
        public byte Status1;
        public virtual byte Status2 { get; set; }
        public byte Status3;
        public byte Status4;
        public double P1_NoScale;
        public double P2_NoScale;
        public double P3_NoScale;
        private double pedal_force;
        public double Pedal_force_NoScale;
        private bool rightWheelInRollers;
        private short sideslip;
        public ushort Sus_left;
        public ushort Sus_right;
        private ushort sus_static_left;
        private ushort sus_static_right;
        private ushort sus_time_tick;
        protected ushort tick;
        protected BraketesterUnits Units;
        public int UpperBrakeForceThreshold { get; private set; } = -1;
        private bool usingHighScale;
        private bool visibleNum;
        private double wL;
        private double wR;

        /// <summary>
        /// Each construction bumps the shared counter, and UsingHighScale is set explicitly so the
        /// property starts from a known value.
        /// </summary>
        protected BraketestRealtime(ICoreDispatcher coreDispatcher) : base(coreDispatcher)
        {
            instanceCounter++;
            InstanceCounter = instanceCounter;
            this.UsingHighScale = false;
        }

        /// <summary>
        /// Like the other Do* helpers, takes a local copy of the delegate so that the null check
        /// and the posted call use the same handler list, then runs it later on the dispatcher
        /// rather than on the data thread.
        /// </summary>
        private void DoOnBrakeForceChanged()
        {
            OnBrakeForceChangeEvent OnBrakeForceChanged = this.OnBrakeForceChanged;
            if (OnBrakeForceChanged != null)
            {
                CoreDispatcher.BeginInvoke(() =>
                {
                    OnBrakeForceChanged();
                });
            }
        }

        private void DoOnBraketestActiveChange(bool running)
        {
            OnActiveChangeEvent OnBraketestActiveChange = this.OnBraketestActiveChange;
            if (OnBraketestActiveChange != null)
            {
                CoreDispatcher.BeginInvoke(() =>
                {
                    OnBraketestActiveChange(running);
                });
            }
        }

        /// <summary>
        /// Raises OnBrakeTestData synchronously on the caller's thread. The very first call only
        /// increments the counter, so the first tick change reaches no data subscriber and later
        /// ones do.
        /// </summary>
        private void DoOnBrakeTestData()
        {
            if (dataSkipCount > 0)
                this.OnBrakeTestData?.Invoke(this);
            else
                dataSkipCount++;
        }

        private void DoOnSideslipChanged(short value)
        {
            OnSideslipChangedEvent OnSideslipChanged = this.OnSideslipChanged;
            if (OnSideslipChanged != null)
            {
                CoreDispatcher.BeginInvoke(() =>
                {
                    OnSideslipChanged(value);
                });
            }
        }

        private void DoOnSuspensionChanged(ushort value)
        {
            OnSuspensionChangedEvent OnSuspensionChanged = this.OnSuspensionChanged;
            if (OnSuspensionChanged != null)
            {
                CoreDispatcher.BeginInvoke(() =>
                {
                    OnSuspensionChanged(value);
                });
            }
        }

        private void DoOnSuspensionData()
        {
            OnBrakeTestDataEvent OnSuspensionData = this.OnSuspensionData;
            if (OnSuspensionData != null)
            {
                // The handler receives the shared static clone, so every instance and every posted
                // call work on the same object.
                CoreDispatcher.BeginInvoke(() => { OnSuspensionData(clone.CopyFrom(this)); });
            }
        }

        private void DoOnTickChanged()
        {
            OnBrakeForceChangeEvent OnTickChanged = this.OnTickChanged;
            if (OnTickChanged != null)
            {
                CoreDispatcher.BeginInvoke(() =>
                   {
                       OnTickChanged();
                   });
            }
            // Runs even when no tick handler is subscribed, so data subscribers see every tick
            // change except the first.
            this.DoOnBrakeTestData();
        }

        /// <summary>
        /// Has no await, so the handler runs synchronously on the caller's thread and the returned
        /// task is already complete when it returns.
        /// </summary>
        protected async Task DoOnBraketestReset(bool testCompleted)
        {
            if (this.OnBraketestReset != null)
            {
                this.OnBraketestReset(testCompleted);
            }
        }

        private void DoOnKeyAcknowledged(bool success)
        {
            OnSignalSuccessEventHandler OnKeyAcknowledged = this.OnKeyAcknowledged;
            if (OnKeyAcknowledged != null)
            {
                CoreDispatcher.BeginInvoke(() =>
                   {
                       OnKeyAcknowledged(success);
                   });
            }
        }

        /// <summary>
        /// Returns whether the value changed. On a change it posts OnBrakeForceChanged once if the
        /// force rises to or through the upper threshold or falls to or through the lower one; a
        /// threshold of -1 disables its check. Example: upper 200, old 150, new 210 fires; old 200,
        /// new 250 fires again because the old value is not above the threshold; old 5, new 0 with
        /// lower 1 fires.
        /// </summary>
        protected bool SetBrakeForceProperty(ref double field, double value, [CallerMemberName] string name = "")
        {
            double oldValue = field;
            if (this.SetProperty<double>(ref field, value, name, "", "", "", ""))
            {
                if ((this.UpperBrakeForceThreshold > -1) && ((oldValue <= this.UpperBrakeForceThreshold) && (value >= this.UpperBrakeForceThreshold)))
                {
                    this.DoOnBrakeForceChanged();
                    return true;
                }
                if ((this.LowerBrakeForceThreshold > -1) && ((oldValue >= this.LowerBrakeForceThreshold) && (value <= this.LowerBrakeForceThreshold)))
                {
                    this.DoOnBrakeForceChanged();
                    return true;
                }
                return true;
            }
            return false;
        }

        private void SetSideslip(short value)
        {
            // A raw value of 0x270f is stored and reported as 0.
            if (value == 0x270f)
            {
                value = 0;
            }
            if (value != this.sideslip)
            {
                this.SetProperty<short>(ref this.sideslip, value, "Sideslip", "", "", "", "");
                // Sideslip change events are posted only while no brake test is running; the
                // property itself is still updated.
                if (!this.IsRunning())
                {
                    this.DoOnSideslipChanged(value);
                }
            }
        }

        /// <summary>
        /// A changed value raises both the suspension change event and the suspension data event
        /// only when it is not 0xffff, the side's new-start flag is already set and no brake test
        /// runs. Any other change only sets the flag, so with the flag false a change from 0 to 120
        /// arms it and the next change, say to 125, is reported.
        /// </summary>
        private void setSuspension(ref ushort suspension, ushort value, ref bool newstart, [CallerMemberName] string name = "")
        {
            if (this.SetProperty<ushort>(ref suspension, value, name, "", "", "", ""))
            {
                if (((value != 0xffff) && newstart) && !this.IsRunning())
                {
                    this.DoOnSuspensionChanged(value);
                    this.DoOnSuspensionData();
                }
                else
                {
                    newstart = true;
                }
            }
            // While either suspension motor runs, data is posted on every call, even for an
            // unchanged value; a reported change therefore posts data twice.
            if (this.SuspensionMotorLeft || this.SuspensionMotorRight)
            {
                this.DoOnSuspensionData();
            }
        }

        private void SetWeight(ref double weight, double value)
        {
            // The value 32767.0 is ignored, so the weight keeps its previous reading.
            if (!value.Equals(32767.0))
            {
                // Both weight setters notify under the name "Weight", not under their own property
                // names.
                this.SetProperty<double>(ref weight, value, "Weight", "", "", "", "");
            }
        }

        protected virtual void AdjustStopCommandVisibility()
        {
        }

        protected virtual void AxleDataReset()
        {
        }
        /// <summary>
        /// While true, every DigestData call reports to OnKeyAcknowledged whether the last IrCmd
        /// assignment changed the command.
        /// </summary>
        private bool _awaitingKeyAcknowledge;
        public bool AwaitingKeyAcknowledge
        {
            get { return this._awaitingKeyAcknowledge; }
            set
            {
                this.SetProperty(ref this._awaitingKeyAcknowledge, value);
            }
        }
        /// <summary>
        /// Order matters: BTRunning is set first, so its reset and stop-command hooks run before
        /// the axle number and command are handled. newCommand is cleared only by the next IrCmd
        /// assignment, so a command is evaluated again on each call until IrCmd is written again.
        /// Example: IrCmd 0x4C has low six bits 12, so any message stays and EvaluateCommand(12)
        /// runs.
        /// </summary>
        public virtual void DigestData()
        {
            this.BTRunning = this.IsRunning();
            this.AxleNo = this.getAxleNo();
            if (this.newCommand && ((this.IrCmd & 0x3f) != 12))
            {
                this.HideMessage();
            }
            if (this.newCommand)
            {
                this.EvaluateCommand(this.IrCmd & 0x3f);
            }
            if (this.AwaitingKeyAcknowledge)
            {
                this.DoOnKeyAcknowledged(this.newCommand);
            }
        }

        protected abstract int getAxleNo();

        protected abstract IThreadPoolTimerWrapper GetBlinkTimer();

        protected virtual void InsertStopCommand()
        {
        }

        public virtual bool IsRunning()
        {
            return false;
        }

        public void ShowMessage(string message)
        {
            this.GuideText = message;
            showingMessage = true;
            this.messageTimeStamp = DateTime.Now;
        }

        /// <summary>
        /// Calls within one second of ShowMessage leave the text, so a message shown just before a
        /// new command stays visible for at least that long.
        /// </summary>
        public void HideMessage()
        {
            if (showingMessage && (this.messageTimeStamp.AddSeconds(1.0) < DateTime.Now))
            {
                showingMessage = false;
                this.GuideText = "";
            }
        }

        protected virtual void RemoveStopCommand()
        {
        }

        public virtual void SetGuideCommands(List<int> commands)
        {
        }

        /// <summary>
        /// Writes the raw byte without the 0x3F mapping of the IrCmd setter and without touching
        /// newCommand, so DigestData does not treat it as a new command.
        /// </summary>
        protected virtual void SetIrCmd(byte value)
        {
            this.SetProperty(ref this.irCmd, value, "", "", "", "", "");
        }

        protected void DoOnAxleReset(int axle)
        {
            OnAxleResetEvent OnAxleReset = this.OnAxleReset;
            if (OnAxleReset != null)
            {
                CoreDispatcher.BeginInvoke(() =>
                {
                    OnAxleReset(axle);
                });
            }
        }

        /// <summary>
        /// Set by the IrCmd setter to whether the stored command changed; read by DigestData.
        /// </summary>
        private bool newCommand;

        /// <summary>
        /// True after a nonzero suspension tick change; lets Sus_time_tick post one last data event
        /// when the ticks stop.
        /// </summary>
        private bool suspactive;

        public bool SuspensionMotorLeft
        {
            get
            {
                return getSuspensionMotorLeft();
            }
        }
        public bool SuspensionMotorRight
        {
            get
            {
                return getSuspensionMotorRight();
            }
        }
        protected virtual bool getSuspensionMotorLeft()
        {
            return false;
        }
        protected virtual bool getSuspensionMotorRight()
        {
            return false;
        }
        /// <summary>
        /// Goes through the IrCmd setter, so 0x3F is stored as 0x3E and newCommand is set if the
        /// stored byte differed.
        /// </summary>
        public void ResetIrCmd()
        {
            this.IrCmd = 0x3f;
        }
        protected virtual void EvaluateCommand(int cmd)
        { }

        /// <summary>
        /// The thresholds are always replaced, but the handler is added only when none is
        /// subscribed yet, so a second subscriber is ignored while the first remains.
        /// </summary>
        public void SubscribeOnBrakeForceChange(int lowerThreshold, int upperThreshold, OnBrakeForceChangeEvent handler)
        {
            this.LowerBrakeForceThreshold = lowerThreshold;
            this.UpperBrakeForceThreshold = upperThreshold;
            if (this.OnBrakeForceChanged == null)
            {
                this.OnBrakeForceChanged += handler;
            }
        }        

        public bool CommandSent;
        private bool showingMessage;
        public BrakeSystemIdentifier BrakeSystem { get; protected set; }

        #region properties

        /// <summary>
        /// A changed axle number posts OnAxleReset with the new value.
        /// </summary>
        public int AxleNo
        {
            get
            {
                return this.axleNo;
            }
            set
            {
                if (this.SetProperty<int>(ref this.axleNo, value, "", "", "", "", ""))
                {
                    this.DoOnAxleReset(this.axleNo);
                }
            }
        }

        public double BfL
        {
            get
            {
                return this.bfL;
            }
            set
            {
                this.SetBrakeForceProperty(ref this.bfL, value);
            }
        }

        public double BfR
        {
            get
            {
                return this.bfR;
            }
            set
            {
                this.SetBrakeForceProperty(ref this.bfR, value);
            }
        }

        /// <summary>
        /// A change to running resets axle data and adjusts the stop command; a change to stopped
        /// removes it. In both cases the new state is then posted to OnBraketestActiveChange.
        /// </summary>
        public bool BTRunning
        {
            get
            {
                return this.btRunning;
            }
            set
            {
                if (this.SetProperty<bool>(ref this.btRunning, value, "", "", "", "", ""))
                {
                    if (value)
                    {
                        this.AxleDataReset();
                        this.AdjustStopCommandVisibility();
                    }
                    else
                    {
                        this.RemoveStopCommand();
                    }
                    this.DoOnBraketestActiveChange(value);
                }
            }
        }

        public bool PermanentStopCommand { get; set; }

        /// <summary>
        /// False for the raw 0x3F and for 0x3E, the value the IrCmd setter stores in place of 0x3F.
        /// </summary>
        public bool CommandFeedbackReceived
        {
            get
            {
                return IrCmd!=63 && IrCmd != defaultCmdConnected;
            }
        }


        public bool? GuideEval
        {
            get
            {
                return this.guideEval;
            }
            set
            {
                this.SetProperty<bool?>(ref this.guideEval, value, "", "", "", "", "");
            }
        }

        public string GuideText
        {
            get
            {
                return this.guideText;
            }
            set
            {
                this.SetProperty<string>(ref this.guideText, value, "", "", "", "", "");
            }
        }

        public string InputUnit
        {
            get
            {
                return this.inputUnit;
            }
        }

        public byte IrCmd
        {
            get
            {
                return this.irCmd;
            }
            set
            {
                byte val = value;
                // Any byte whose low six bits are all set is stored as 0x3E, so 0x7F and 0xFF both
                // become 0x3E, while 0x4C is stored unchanged.
                if ((val & 0x3F) == 0x3f)
                {
                    val = 0x3e;
                }
                this.newCommand = this.SetProperty<byte>(ref this.irCmd, val, "", "", "", "", "");
            }
        }

        public uint IrNum
        {
            get
            {
                // Reads as 0 while VisibleNum is false; the stored number is kept and reappears
                // when VisibleNum turns true.
                if (this.VisibleNum)
                {
                    return this.irNum;
                }
                return 0;
            }
            set
            {
                this.SetProperty<uint>(ref this.irNum, value, "", "", "", "", "");
            }
        }

        public bool LeftWheelInRollers
        {
            get
            {
                return this.leftWheelInRollers;
            }

            set
            {
                // Also notifies WheelsInRollers, which is derived from both wheel flags. A wheel
                // entering the rollers resets axle data, and either change reposts the current
                // running state and mirrors the flag into the arrow property.
                if (this.SetProperty<bool>(ref this.leftWheelInRollers, value, "LeftWheelInRollers", "WheelsInRollers", "", "", ""))
                {
                    if (value)
                    {
                        this.AxleDataReset();
                    }
                    this.DoOnBraketestActiveChange(this.BTRunning);
                    this.LeftWheelInRollersArrow = value;
                }
            }
        }

        private bool leftWheelInRollersArrow;
        public bool LeftWheelInRollersArrow
        {
            get
            {
                return this.leftWheelInRollersArrow;
            }
            set
            {
                this.SetProperty(ref this.leftWheelInRollersArrow, value);
            }
        }

        public bool RightWheelInRollers
        {
            get
            {
                return this.rightWheelInRollers;
            }

            set
            {
                // Mirrors LeftWheelInRollers for the right wheel, with the same reset, event and
                // arrow steps.
                if (this.SetProperty<bool>(ref this.rightWheelInRollers, value, "RightWheelInRollers", "WheelsInRollers", "", "", ""))
                {
                    if (value)
                    {
                        this.AxleDataReset();
                    }
                    this.DoOnBraketestActiveChange(this.BTRunning);
                    this.RightWheelInRollersArrow = value;
                }
            }
        }

        private bool rightWheelInRollersArrow;
        public bool RightWheelInRollersArrow
        {
            get
            {
                return this.rightWheelInRollersArrow;
            }
            set
            {
                this.SetProperty(ref this.rightWheelInRollersArrow, value);
            }
        }

        public double Pedal_force
        {
            get
            {
                return this.pedal_force;
            }
            set
            {
                this.SetProperty<double>(ref this.pedal_force, value, "", "", "", "", "");
            }
        }

        public short Sideslip
        {
            get
            {
                return this.sideslip;
            }
            set
            {
                this.SetSideslip(value);
            }
        }

        public bool STRunning { get; set; }

        public ushort Sus_static_left
        {
            get
            {
                return this.sus_static_left;
            }
            set
            {
                this.setSuspension(ref this.sus_static_left, value, ref this.NewStartLeft);
            }
        }

        public ushort Sus_static_right
        {
            get
            {
                return this.sus_static_right;
            }
            set
            {
                this.setSuspension(ref this.sus_static_right, value, ref this.NewStartRight);
            }
        }

        public ushort Sus_time_tick
        {
            get
            {
                return this.sus_time_tick;
            }
            set
            {
                // A changed nonzero tick marks suspension active and posts data. Otherwise, while
                // active, the first zero or repeated value clears the flag and posts one final
                // data event. Example: 5 then 6 posts twice; writing 6 again posts once more, and
                // further repeats post nothing.
                if (this.SetProperty<ushort>(ref this.sus_time_tick, value, "", "", "", "", "") && (value != 0))
                {
                    this.suspactive = true;
                    this.DoOnSuspensionData();
                }
                else if (this.suspactive)
                {
                    this.suspactive = false;
                    this.DoOnSuspensionData();
                }
            }
        }

        public ushort Tick
        {
            get
            {
                return this.tick;
            }
            set
            {
                // Changed ticks post OnTickChanged and also feed the data event through
                // DoOnTickChanged.
                if (this.SetProperty<ushort>(ref this.tick, value, "", "", "", "", ""))
                {
                    this.DoOnTickChanged();
                }
            }
        }

        public bool UsingHighScale
        {
            get
            {
                return this.usingHighScale;
            }
            set
            {
                this.SetProperty<bool>(ref this.usingHighScale, value, "", "", "", "", "");
            }
        }

        public bool VisibleNum
        {
            get
            {
                return this.visibleNum;
            }
            set
            {
                // Also notifies IrNum and Weight, since what IrNum returns depends on this flag.
                this.SetProperty<bool>(ref this.visibleNum, value, "IrNum", "Weight", "", "", "");
            }
        }

        public double Weight_left
        {
            get
            {
                return this.wL;
            }
            set
            {
                this.SetWeight(ref this.wL, value);
            }
        }

        public double Weight_right
        {
            get
            {
                return this.wR;
            }
            set
            {
                this.SetWeight(ref this.wR, value);
            }
        }

        public bool WheelsInRollers
        {
            get
            {
                return (this.LeftWheelInRollers || this.RightWheelInRollers);
            }
        }
        #endregion
    }

    /// <summary>
    /// Flat list of edited setting values; TX010Config.ReadEdit reads only its first 0xC3 (195)
    /// entries.
    /// </summary>
    public class BraketestConfigMatrix
    {
        public int[] All = new int[270];
    }

    /// <summary>
    /// Base for stand configurations; derived classes decode raw config bytes, set the unit IDs and
    /// report size and per-address values.
    /// </summary>
    public abstract class BraketestConfig
    { 
        public OnUnitsUpdatedEvent OnUnitsUpdated;
        public int KeepAliveTimeOut;
        public bool Loaded;
        public bool SaveOnLoad;
        public TWeightUnitClass WeightUnit = new TWeightUnitClass();
        public TBrakeforceUnitClass BrakeforceUnit = new TBrakeforceUnitClass();
        public TPressureUnitClass PressureUnit = new TPressureUnitClass();
        public TPedalForceUnitClass PedalForceUnit = new TPedalForceUnitClass();
        public TDecelerationUnitClass DecelerationUnit = new TDecelerationUnitClass();
        public TOvalityUnitClass OvalityUnit = new TOvalityUnitClass();
        protected BraketestConfig() { }

        public BrakeSystemIdentifier BrakeSystemID { get; protected set; }

        /// <summary>
        /// For each quantity, the auto setting keeps the unit the stand reports. Otherwise weight,
        /// pressure, pedal force and deceleration take the setting's numeric value minus one, and
        /// brake force uses the explicit switch. The result is written back into the matching unit
        /// class so later reads agree. Ovality always follows the stand, and OnUnitsUpdated is
        /// raised synchronously at the end.
        /// </summary>
        public void UpdateUnits(BraketesterUnits units)
        {
            if (Core.AppControl.CoreControl.appControl.Settings.UnitW == Core.Settings.WeightUnitSettingsType.auto)
            {
                units.Weight = ((ushort)this.WeightUnit.UnitID);
            }
            else
            {
                units.Weight = ((ushort)(Core.AppControl.CoreControl.appControl.Settings.UnitW - 1));
            }
            this.WeightUnit.UnitID = units.Weight;
            if (Core.AppControl.CoreControl.appControl.Settings.UnitBF == Core.Settings.BrakeforceUnitSettingsType.auto)
            {
                units.BrakeForce = (ushort)this.BrakeforceUnit.UnitID;
            }
            else
            {
                // A brake-force setting other than the four listed leaves units.BrakeForce as it
                // was.
                switch (Core.AppControl.CoreControl.appControl.Settings.UnitBF)
                {
                    case Core.Settings.BrakeforceUnitSettingsType.daN:
                        units.BrakeForce = 0;
                        break;

                    case Core.Settings.BrakeforceUnitSettingsType.kgf:
                        units.BrakeForce = 3;
                        break;

                    case Core.Settings.BrakeforceUnitSettingsType.kN:
                        units.BrakeForce = 1;
                        break;

                    case Core.Settings.BrakeforceUnitSettingsType.lbf:
                        units.BrakeForce = 2;
                        break;
                }
                this.BrakeforceUnit.UnitID = units.BrakeForce;
            }
            if (Core.AppControl.CoreControl.appControl.Settings.UnitP == Core.Settings.PressureUnitSettingsType.auto)
            {
                units.Press = (ushort)this.PressureUnit.UnitID;
            }
            else
            {
                units.Press = (ushort)(Core.AppControl.CoreControl.appControl.Settings.UnitP - 1);
            }
            this.PressureUnit.UnitID = units.Press;
            if (Core.AppControl.CoreControl.appControl.Settings.UnitPF == Core.Settings.PedalforceUnitSettingsType.auto)
            {
                units.PedalForce = (ushort)this.PedalForceUnit.UnitID;
            }
            else
            {
                units.PedalForce = (ushort)(Core.AppControl.CoreControl.appControl.Settings.UnitPF - 1);
            }
            this.PedalForceUnit.UnitID = units.PedalForce;
            if (Core.AppControl.CoreControl.appControl.Settings.UnitD == Core.Settings.DecelerationUnitSettingsType.auto)
            {
                units.Deceleration = (ushort)this.DecelerationUnit.UnitID;
            }
            else
            {
                units.Deceleration = (ushort)(Core.AppControl.CoreControl.appControl.Settings.UnitD - 1);
            }
            this.DecelerationUnit.UnitID = units.Deceleration;
            units.Ovality = (ushort)this.OvalityUnit.UnitID;
            DoOnUnitsUpdated();
        }
        protected virtual void DoOnUnitsUpdated()
        {
            this.OnUnitsUpdated?.Invoke();
        }

        public abstract void Load(byte[] data, ConnectionProtocol protocol);
        protected abstract int getByteSize();

        public int ByteSize
        {
            get
            {
                return this.getByteSize();
            }
        }

        public virtual void Save()
        { }

        public virtual async Task Load()
        {
        }
        public abstract int GetValueAtAdr(int adr);

        /// <summary>
        /// The default returns this instance unchanged; TX010Config builds a new configuration from
        /// the matrix.
        /// </summary>
        public virtual BraketestConfig ReadEdit(BraketestConfigMatrix matrix)
        {
            return this;
        }

        public virtual void PopulateDataArray(byte[] data, int destIndex)
        { }

    }
}
