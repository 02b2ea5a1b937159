/*
 * Holds the realtime state of an X010 brake tester and derives the values that the guide handler
 * and display read from it. Raw status bytes (Status1 to Status4 and Control) are stored by their
 * setters, which also raise change notifications for the properties computed from their bits.
 * DigestData and the Status2 setter update the running flags from those bits. UpdateDisplay,
 * UpdateRollers and UpdateUnits recompute the display fields: blink states, roller animation, side
 * visibility and unit strings. The guide and quick command lists are kept here, and the stop
 * command is inserted into the guide list while a brake test runs.
 */
using TelroZa.Core.AppControl;
using TelroZa.Core.Helpers;
using System;
using System.Collections.Generic;
using System.Timers;

namespace TelroZa.Core.InspectionTest.Braketest
{
    public abstract class X010RealtimeBase : BraketestRealtime
    {
        private const byte DOT_LP = 0x40;

        private const byte DOT_LS = 0x10;

        private const byte DOT_RP = 0x80;

        private const byte DOT_RS = 0x20;

        /// <summary>
        /// Shared by all instances and incremented only by the three-argument constructor, so the
        /// first instance built that way gets ConstructionNo 1.
        /// </summary>
        public static int ConstructCounter = 0;

        /// <summary>
        /// Frame counter for the roller animation: it is reloaded to 4 on reaching 0, so rollers
        /// toggle on one call in every five.
        /// </summary>
        private int Array_Delay;

        private ushort bfDifference;

        public int ConstructionNo;

        private byte control;

        public byte Corridor;

        private double deceleration;

        public ushort Distance;

        public byte id;

        private bool leftSideVisible;

        private double ns_weight_left;

        private double ns_weight_right;

        public byte num_type;

        private bool rightSideVisible;

        private bool rollerLF;

        private bool rollerLR;

        private bool rollerRF;

        private bool rollerRR;

        public ushort Speed;

        public ushort Speed_left;

        public ushort Speed_right;

        public ushort SS_speed;

        public ushort SS_time_tick;

        private byte status1;

        private byte status2;

        private byte status3;

        private byte status4;

        public ushort Target;

        private bool tested4x4;

        private string unit11;

        private string unit13;

        private string unitOvality;

        private string unitBrakeforce;

        private string unit7;

        private string unit8;

        public ushort Weight_beregn;
        public bool Signal88;

        /// <summary>
        /// The guide handler edits these lists in place and then assigns them back through the
        /// setters.
        /// </summary>
        private List<X010_IR> quickCommands = new List<X010_IR>();
        private List<X010_IR> guideCommands = new List<X010_IR>();
        
        private bool leftMotorRunning;

        private bool rightMotorRunning;

        public bool Automatic
        {
            get
            {
                // True only when bits 0x10 and 0x04 of status1 are both clear. Manually requires
                // 0x04 set, so the two are never true together, and both are false when 0x10 is
                // set.
                return ((status1 & 0x10) == 0) && ((status1 & 4) == 0);
            }
        }

        protected override bool getSuspensionMotorLeft()
        {
            return (this.Status2 & 4) > 0;
        }

        protected override bool getSuspensionMotorRight()
        {
            return (this.Status2 & 8) > 0;
        }

        /// <summary>
        /// Converts AxleNo to text, with an empty string for 0. In MotMode, axle 0 is shown as "1"
        /// and axle 1 as "P", so axle 2 stays "2" and axle 0 outside MotMode stays "". TestBoth and
        /// the guide sequence compare against "P".
        /// </summary>
        public string AxleNoStr
        {
            get
            {
                int i = this.AxleNo;
                string o = "";
                if (i > 0)
                {
                    o = i.ToString();
                }

                if (this.MotMode)
                {
                    if (o == "")
                    {
                        o = "1";
                    }
                    else if (o == "1")
                    {
                        o = "P";
                    }
                }

                return o;
            }
        }

        /// <summary>
        /// Reset to this value by AxleDataReset; UpdateOvalityMeasuredBlink treats only values
        /// above 0 as measured.
        /// </summary>
        private double oval_left = -8000;

        private double oval_right = -8000;

        public double Bf_left_NoScale
        {
            get
            {
                return this.BfL_NoScale;
            }

            set
            {
                this.SetProperty<double>(ref this.BfL_NoScale, value, "BfDiff");
            }
        }

        public double Bf_right_NoScale
        {
            get
            {
                return this.BfR_NoScale;
            }

            set
            {
                this.SetProperty<double>(ref this.BfR_NoScale, value, "BfDiff");
            }
        }

        /// <summary>
        /// Both unscaled forces must be above 40 and the difference below 100, unless the
        /// difference is exactly 88. For example, forces 50 and 60 with difference 20 give 20. A
        /// left force of 30 gives -8000.
        /// </summary>
        public double BfDiff
        {
            get
            {
                if ((this.Bf_left_NoScale > 40 &&
                    this.Bf_right_NoScale > 40 &&
                    this.BFDifference < 100) || this.BFDifference == 88)
                {
                    return this.BFDifference; 
                }
                return -8000;
            }
        }

        public ushort BFDifference
        {
            get
            {
                return bfDifference;
            }

            set
            {
                this.SetProperty(ref this.bfDifference, value, "BfDiff");
            }
        }

        public bool BMode
        {
            get
            {
                return (this.status4 & 0x80) > 0;
            }
        }

        public byte Control
        {
            get
            {
                return this.control;
            }

            set
            {
                // AxleNo and the brake-tested flags are all computed from Control, so those
                // properties are notified with it.
                this.SetProperty(ref this.control, value, "AxleNo", "AxleNoStr", "HandBrakeTestedLeft", "HandBrakeTestedRight", "ServiceBrakeTestedLeft", "ServiceBrakeTestedRight");
            }
        }

        public double Deceleration
        {
            get
            {
                return this.deceleration;
            }

            set
            {
                this.SetProperty(ref this.deceleration, value);
            }
        }

        public int ErrorCode
        {
            get
            {
                // Low nibble of status4, range 0 to 15.
                return this.status4 & 0xF;
            }
        }

        public List<X010_IR> GuideCommands
        {
            get
            {
                return this.guideCommands;
            }

            // Notification and stop-command handling run only when SetProperty reports a change.
            set
            {
                if (this.SetProperty(ref this.guideCommands, value))
                {
                    NotifyPropertyChanged("GuideCommands");
                    this.AdjustStopCommandVisibility();
                }
            }
        }

        /// <summary>
        /// STOP is inserted only while the brake test runs; it is removed only through
        /// RemoveStopCommand.
        /// </summary>
        protected override void AdjustStopCommandVisibility()
        {
            if (this.BTRunning)
            {
                this.InsertStopCommand();
            }
        }
        protected override void InsertStopCommand()
        {
			// No STOP is added when a quick command already offers it, and none is added twice to
			// the guide list. It goes to index 0 so it leads the list.
			if (!this.QuickCommands.Contains(X010_IR.CMD_STOP) && !this.GuideCommands.Contains(X010_IR.CMD_STOP))
			{
				this.GuideCommands.Insert(0, X010_IR.CMD_STOP);
				NotifyPropertyChanged("GuideCommands");
			}
        }

        protected override void RemoveStopCommand()
        {
            if (this.GuideCommands.Contains(X010_IR.CMD_STOP))
            {
                this.GuideCommands.Remove(X010_IR.CMD_STOP);
                NotifyPropertyChanged("GuideCommands");
            }
        }

        public List<X010_IR> QuickCommands
        {
            get
            {
                return this.quickCommands;
            }

            set
            {
                // Unlike GuideCommands, stop handling runs here even when SetProperty reports no
                // change.
                this.SetProperty(ref this.quickCommands, value);
                this.AdjustStopCommandVisibility();
            }
        }
        public bool HandBrakeTestedLeft
        {
            get
            {
                return (this.Control & 0x40) > 0;
            }
        }

        public bool HandBrakeTestedRight
        {
            get
            {
                return (this.Control & 0x80) > 0;
            }
        }

        public bool LeftSideVisible
        {
            get
            {
                return this.leftSideVisible;
            }

            set
            {
                this.SetProperty<bool>(ref this.leftSideVisible, value);
            }
        }

        public bool Manually
        {
            get
            {
                return (this.status1 & 0x10) == 0 && (this.status1 & 4) > 0;
            }
        }

        public bool MotMode
        {
            get
            {
                // Depends on the customer setting and the current vehicle class group; AxleNoStr,
                // TestBoth and the guide sequence all branch on it.
                return  AppControl.CoreControl.appControl.Settings.Customer == 45 && !(Helpers.VehicleClasses.IsKlasseMotorBike(MyVar.CurrentClassGroup) == 24);
            }
        }

        public double ns_Weight_left
        {
            get
            {
                return this.ns_weight_left;
            }

            set
            {
                // A value of exactly 32767 is dropped and the previous weight kept.
                if (!value.Equals(32767d))
                {
                    this.SetProperty<double>(ref this.ns_weight_left, value, "Weight");
                }
            }
        }

        public double ns_Weight_right
        {
            get
            {
                return this.ns_weight_right;
            }

            set
            {
                if (!value.Equals(32767d))
                {
                    this.SetProperty<double>(ref this.ns_weight_right, value, "Weight");
                }
            }
        }

        public double Oval_left
        {
            get
            {
                return this.oval_left;
            }

            set
            {
                // A zero is ignored unless the current value is positive. For example, after a
                // reset to -8000 an incoming 0 leaves -8000 in place, while a stored 2.5 can be
                // cleared to 0.
                if (value != 0 || (value == 0 && this.oval_left > 0))
                {
                    this.SetProperty<double>(ref this.oval_left, value);
                }
            }
        }

        public double Oval_right
        {
            get
            {
                return this.oval_right;
            }

            set
            {
                if (value != 0 || (value == 0 && this.oval_right > 0))
                {
                    this.SetProperty<double>(ref this.oval_right, value);
                }
            }
        }


        public bool RightSideVisible
        {
            get
            {
                return this.rightSideVisible;
            }

            set
            {
                this.SetProperty<bool>(ref this.rightSideVisible, value);
            }
        }

        public bool RollerLF
        {
            get
            {
                return this.rollerLF;
            }

            set
            {
                this.SetProperty<bool>(ref this.rollerLF, value);
            }
        }

        public bool RollerLR
        {
            get
            {
                return this.rollerLR;
            }

            set
            {
                this.SetProperty<bool>(ref this.rollerLR, value);
            }
        }

        public bool RollerRF
        {
            get
            {
                return this.rollerRF;
            }

            set
            {
                this.SetProperty<bool>(ref this.rollerRF, value);
            }
        }

        public bool RollerRR
        {
            get
            {
                return this.rollerRR;
            }

            set
            {
                this.SetProperty<bool>(ref this.rollerRR, value);
            }
        }

        public bool RollingResistanseMeasured
        {
            get
            {
                return (this.status3 & 0x80) > 0;
            }
        }

        public bool ServiceBrakeTestedLeft
        {
            get
            {
                return (this.Control & 0x10) > 0;
            }
        }

        public bool ServiceBrakeTestedRight
        {
            get
            {
                return (this.Control & 0x20) > 0;
            }
        }

        public byte Status1
        {
            get
            {
                return this.status1;
            }

            set
            {
                // Status1Dependencies runs on every assignment, even when the value is unchanged,
                // so the wheel-in-roller flags always follow the latest byte.
                this.SetProperty<byte>(ref this.status1, value, "TestedSingleSided", "Manually", "Automatic", "Tested4x4");
				this.Status1Dependencies();
            }
        }

        public override byte Status2
        {
            get
            {
                return this.status2;
            }

            set
            {
                // BTRunning is recomputed only when the byte actually changes.
                if (this.SetProperty(ref this.status2, value, "SuspensionMotorLeft", "SuspensionMotorRight"))
                {
                    this.SetRunningStatus();
                }
            }
        }

        public byte Status3
        {
            get
            {
                return this.status3;
            }

            set
            {
                this.SetProperty<byte>(ref this.status3, value, "RollingResistanseMeasured");
            }
        }

        public byte Status4
        {
            get
            {
                return this.status4;
            }

            set
            {
                this.SetProperty(ref this.status4, value, "BMode", "ErrorCode", "BfDiff");
            }
        }

        public bool Tested4x4
        {
            get
            {
                return this.tested4x4;
            }

            set
            {
                // A change in the 4x4 state triggers the axle reset path with the current axle
                // number.
                if (this.SetProperty<bool>(ref this.tested4x4, value))
                {
                    this.DoOnAxleReset(this.AxleNo);
                }
            }
        }

        public bool TestedSingleSided
        {
            get
            {
                // Bit 0x10 or 0x20 of status1; UpdateRollers uses it to decide which sides stay
                // visible.
                return (this.status1 & 0x10) > 0 || (this.status1 & 0x20) > 0;
            }
        }

        public string Unit11
        {
            get
            {
                return this.unit11;
            }

            set
            {
                this.SetProperty(ref this.unit11, value);
            }
        }

        public string Unit13
        {
            get
            {
                return this.unit13;
            }

            set
            {
                this.SetProperty(ref this.unit13, value);
            }
        }
        public string UnitOvality
        {
            get
            {
                return this.unitOvality;
            }

            set
            {
                this.SetProperty(ref this.unitOvality, value);
            }
        }
        public string UnitBrakeforce
        {
            get
            {
                return this.unitBrakeforce;
            }

            set
            {
                this.SetProperty(ref this.unitBrakeforce, value);
            }
        }

        public string Unit7
        {
            get
            {
                return this.unit7;
            }

            set
            {
                this.SetProperty(ref this.unit7, value);
            }
        }

        public string Unit8
        {
            get
            {
                return this.unit8;
            }

            set
            {
                this.SetProperty(ref this.unit8, value);
            }
        }

		public bool VisibleLScale {get;set;}

        public double Weight
        {
            get
            {
                return this.getWeight();
            }
        }
        private double getWeight()
        {
            //Hack used when terminating during measurement without also sliding rollers
            if ((ns_Weight_left + ns_Weight_right) > 100 &&
                (ns_Weight_left != 9999 &&
                ns_Weight_right != 9999))
            {
                // For example, ns weights of 60 and 70 (sum 130, neither 9999) return the sum of
                // the base Weight_left and Weight_right. A sum of 80 falls back to Weight_beregn.
                return this.Weight_left + this.Weight_right;
            }

            return this.Weight_beregn;
        }

        public bool LeftMotorRunning
        {
            get
            {
                // The motor counts as running only while the wheel on that side is also in the
                // rollers.
                return this.leftMotorRunning && this.LeftWheelInRollers;
            }

            set
            {
                this.SetProperty(ref this.leftMotorRunning, value, "LeftMotorRunning");
            }
        }

        public bool RightMotorRunning
        {
            get
            {
                return this.rightMotorRunning && this.RightWheelInRollers;
            }

            set
            {
                this.SetProperty(ref this.rightMotorRunning, value, "RightMotorRunning");
            }
        }

        public X010RealtimeBase(ICoreDispatcher coreDispatcher) : base(coreDispatcher)
        {
            base.BrakeSystem = BrakeSystemIdentifier.X010;
			this.VisibleLScale = true;
			base.VisibleNum = true;
        }

        /// <summary>
        /// Chains through the three-argument constructor, so it also increments ConstructCounter.
        /// </summary>
        public X010RealtimeBase() : this(null, null, null)
        {
        }

        public X010RealtimeBase(BraketestConfig config, BraketesterUnits units, ICoreDispatcher coreDispatcher) : this(coreDispatcher)
        {
            X010RealtimeBase.ConstructCounter++;
            this.ConstructionNo = X010RealtimeBase.ConstructCounter;
            base.Units = units;
            base.Config = config;
        }

        private void set4x4()
        {
            // Bit 0x08 of status1; assigning through the property can trigger the axle reset.
            this.Tested4x4 = (this.status1 & 8) > 0;
        }

        private void Status1Dependencies()
        {
            this.LeftWheelInRollers = (this.status1 & 1) > 0;
            this.RightWheelInRollers = (this.status1 & 2) > 0;
        }

        /// <summary>
        /// Axle data is reset and both arrows are synced to the wheel state before the blink timer
        /// starts, so blinking begins from a known state.
        /// </summary>
        public void Start()
        {
            this.AxleDataReset();
            this.RightWheelInRollersArrow = this.RightWheelInRollers;
            this.LeftWheelInRollersArrow = this.LeftWheelInRollers;
            this.GetBlinkTimer().Start();
        }

        public void Stop()
        {
            this.GetBlinkTimer().Stop();
            this.RightWheelInRollersArrow = this.RightWheelInRollers;
            this.LeftWheelInRollersArrow = this.LeftWheelInRollers;
        }

        public bool TestBoth()
        {
            // Both sides are tested except on the "P" axle or in a 4x4 test.
            return !(this.AxleNoStr == "P") && !this.Tested4x4;
        }

        protected void UpdateArrow()
        {
            if (this.LeftWheelInRollers && this.RightWheelInRollers)
            {
                // Both arrows get the same value, so they blink in step. When either wheel is out
                // of the rollers nothing changes.
                this.RightWheelInRollersArrow = this.LeftWheelInRollersArrow = !this.LeftWheelInRollersArrow;
            }
        }

        DateTime BlinkStartTimeStamp = DateTime.MinValue;
        private bool measuringRollingResistance = false;
        private bool signalOvalityMeasured = false;
        public bool MeasuringRollingResistance
        {
            get
            {
                return measuringRollingResistance;
            }
            set
            {
                this.SetProperty(ref this.measuringRollingResistance, value);
            }
        }

        public bool SignalOvalityMeasured
        {
            get
            {
                return signalOvalityMeasured;
            }
            set
            {
                this.SetProperty(ref this.signalOvalityMeasured, value);
            }
        }

        private bool bfDiffBlinking = false;
        public bool BfDiffBlinking
        {
            get
            {
                return bfDiffBlinking;
            }
            set
            {
                this.SetProperty(ref this.bfDiffBlinking, value);
            }
        }

        protected void UpdateBfDiffBlink()
        {
            UpdateRollingResistanceBlink();
            UpdateOvalityMeasuredBlink();
            // The two updates must run first because this line reads the flags they set. Blinking
            // also covers the 88 difference and paused data.
            BfDiffBlinking = MeasuringRollingResistance || SignalOvalityMeasured || BfDiff.Equals(88d) || IsDataPaused;
        }
        double BlinkingPeriod;
        bool OvalityMeasured = false;
        /// <summary>
        /// Skipped while the ovality blink is active, so the two blinks never share
        /// BlinkStartTimeStamp at once. While running without bit 0x80 of status3, the timestamp is
        /// renewed on each call. Once the bit is set, the blink ends after more than 4 seconds. It
        /// also resets OvalityMeasured so that the next ovality result blinks again.
        /// </summary>
        private void UpdateRollingResistanceBlink()
        {
            if(SignalOvalityMeasured == false)
            {
                if (IsRunning())
                {
                    if(RollingResistanseMeasured == false)
                    {
                        MeasuringRollingResistance = true;
                        OvalityMeasured = false;
                        BlinkStartTimeStamp = System.DateTime.Now;
                    }
                    else 
                    {
                        BlinkingPeriod = (System.DateTime.Now - BlinkStartTimeStamp).TotalSeconds;
                        if (BlinkingPeriod > 4)
                        {
                            MeasuringRollingResistance = false;
                        }
                    }
                }
                else
                {
                    MeasuringRollingResistance = false;
                }
            }
    
        }

        /// <summary>
        /// The first call with both ovalities positive starts a blink and records the time. A later
        /// call ends it after more than 3 seconds and sets OvalityMeasured, which blocks further
        /// ovality blinks until a new rolling-resistance phase clears it.
        /// </summary>
        private void UpdateOvalityMeasuredBlink()
        {
            if ((this.Oval_right > 0 && Oval_left > 0) || SignalOvalityMeasured == true)
            {
                if (OvalityMeasured == false)
                {
                    if (SignalOvalityMeasured)//Blink had started earlier, check if blink should end
                    {
                        BlinkingPeriod = (System.DateTime.Now - BlinkStartTimeStamp).TotalSeconds;
                        if (BlinkingPeriod > 3)
                        {
                            SignalOvalityMeasured = false;
                            OvalityMeasured = true;
                        }
                    }
                    else
                    {
                        SignalOvalityMeasured = true;
                        BlinkStartTimeStamp = System.DateTime.Now;
                    }
                }

            }
        }

        protected void UpdateDisplay()
        {
            // While data is paused, BFDifference is forced to 88 if Signal88 is set and the FC
            // connection is up. Otherwise it is forced to 1111, which BfDiff turns into -8000.
            if (this.IsDataPaused)
            {
                if (Signal88 && TelroZa.Core.AppControl.CoreControl.appControl.CurrentTestSlot.Test.Communication.FCConnected == true)
                {
                    this.BFDifference = 88;
                }
                else
                {
                    this.BFDifference = 1111;
                }
            }
            UpdateBfDiffBlink();
        }
        protected void UpdateRollers()
        {
            bool isRunning = IsRunning();
            bool leftSide = true;
            bool rightSideSide = true;
            // Left side: bit 0x40 animates the rear roller and bit 0x80 the front one; with
            // neither set, both rollers are cleared and the left side counts as idle.
            if ((Status2 & 0x40) > 0)
            {
                if (this.Array_Delay == 0)
                {
                    this.RollerLR = !this.RollerLR;
                }
            }
            else if ((Status2 & 0x80) > 0)
            {
                if (this.Array_Delay == 0)
                {
                    this.RollerLF = !this.RollerLF;
                }
            }
            else
            {
                leftSide = false;
                this.RollerLR = this.RollerLF = false;
            }

            if ((this.Status2 & 0x10) > 0)
            {
                if (this.Array_Delay == 0)
                {
                    this.RollerRR = !this.RollerRR;
                }
            }
            else if ((Status2 & 0x20) > 0)
            {
                if (this.Array_Delay == 0)
                {
                    // When RollerRF is false, it becomes true if a left roller flag is set or
                    // neither left bit 0xC0 is set in Status2. When RollerRF is true it is always
                    // cleared.
                    if (!this.RollerRF)
                    {
                        if (RollerLF||RollerLR)
                        {
                            this.RollerRF = true;
                        }
                        else 
                        {
                            if ((this.Status2 & 0xC0) == 0 && 
                                !this.RollerRF)
                            {
                                this.RollerRF = true;
                            }
                            else
                            {
                                this.RollerRF = false;
                            }
                        }
                    }
                    else
                    {
                        if ((this.Status2 & 0xC0) == 0 &&
                                !this.RollerRF)
                        {
                            this.RollerRF = true;
                        }
                        else
                        {
                            this.RollerRF = false;
                        }
                    }
                }
            }
            else
            {
                rightSideSide = false;
                this.RollerRR = this.RollerRF = false;
            }

            if (this.Array_Delay == 0)
            {
                this.Array_Delay = 4;
            }
            else
            {
                this.Array_Delay--;
            }
            // RightSideVisible also turns true when the left side is hidden, so at least one side
            // always stays visible.
            this.LeftSideVisible = leftSide || !this.TestedSingleSided;
            this.RightSideVisible = rightSideSide || !this.TestedSingleSided || !this.LeftSideVisible;
            // Stored raw from Status2; the getters additionally require the wheel on that side to
            // be in the rollers.
            this.LeftMotorRunning = (this.Status2 & 0xC0) > 0;
            this.RightMotorRunning = (this.Status2 & 0x30) > 0;
        }

        protected void UpdateUnits()
        {
        
            Unit11 = Config.WeightUnit.ToString();
            UnitBrakeforce = Config.BrakeforceUnit.ToString();
            // Reads UnitBrakeforce, so it must follow the line above: ovality shows "%" when
            // UnitID is above 0, otherwise the brake force unit.
            UnitOvality = Config.OvalityUnit.UnitID > 0 ? "%" : UnitBrakeforce;
            Unit13 = Config.PedalForceUnit.ToString();
            Unit7 = Config.DecelerationUnit.ToString(1);
            Unit8 = Config.DecelerationUnit.ToString(2);
        }

        protected override void AxleDataReset()
        {
            // These values pass the Oval setters because they are nonzero.
            this.Oval_left = -8000;
            this.Oval_right = -8000;
        }

        public override void DigestData()
        {
            base.DigestData();
            // STRunning uses the same Status2 bits 0x04 and 0x08 as the suspension motor getters,
            // and it is set after the base digest.
            this.STRunning = (this.Status2 & 4) > 0 || (this.Status2 & 8) > 0;
            this.set4x4();
        }

        /// <summary>
        /// Returns the axle number, where 0 means no axle
        /// </summary>
        /// <returns></returns>
        protected override int getAxleNo()
        {
            // Low nibble of Control when it is between 1 and 8. For example, 0x13 gives 3 and 0x5A
            // (nibble 10) gives 0.
            if (((this.Control & 0xF) > 0) && ((this.Control & 0xF) < 9))
            {
                return (this.Control & 0xF);
            }
            else
            {
                return 0;
            }
        }

        private void SetRunningStatus()
        {
            this.BTRunning = this.IsRunning();
        }

        public override bool IsRunning()
        {
            // Any of the four motor bits in the high nibble of Status2 counts as running;
            // UpdateRollers reads the same bits per side.
            return (this.Status2 & 0xF0) > 0;
        }

        public override void SetGuideCommands(List<int> commands)
        {
			// The list is rebuilt only when the counts differ or an incoming command is missing,
			// so a change of order alone does not trigger a rebuild.
			bool update = !(commands.Count == this.GuideCommands.Count);
            if (!update)
            {
                foreach (int c in commands)
                {
                    if (!this.GuideCommands.Contains((X010_IR)c))
                    {
                        update = true;
                    }
                }
            }

            if (update)
            {
                GuideCommands.Clear();
                guideCommands = new List<X010_IR>();
                foreach (int c in commands)
                {
                    X010_IR x = (X010_IR)c;
                    this.guideCommands.Add(x);
                }
                // Assigning through the property raises the GuideCommands notification and
                // stop-command handling when SetProperty reports a change.
                this.GuideCommands = this.guideCommands;
            }
        }
    }
}
