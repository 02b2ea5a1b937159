using System;
using System.Collections.Generic;
using TelroZa.Core.Helpers;

namespace TelroZa.Core.InspectionTest.Braketest
{
    /// <summary>
    /// Live values of an X200-family tester. X200BraketestBase.ReceiveRealtimeData decodes each
    /// realtime packet into the values below, already scaled to the chosen units, and then calls
    /// DigestData, which derives the running, wheel, axle and scale state from the status bytes.
    /// </summary>
    public abstract class X200RealtimeBase : BraketestRealtime
    {
        /// <summary>
        /// Bits of Status (packet byte 6). Bit 0x01 (sideslip valid) and bits 0x04 and 0x08
        /// (suspension motors, copied to Status2) are read by X200BraketestBase itself.
        /// </summary>
        private const byte StatusRollerLeft = 0x10;
        private const byte StatusRollerRight = 0x20;
        private const byte StatusWheelLeft = 0x40;
        private const byte StatusWheelRight = 0x80;

        /// <summary>
        /// Bit of Ctrl (packet byte 41) that is set while the tester is in B mode, its high scale.
        /// Bits 0x01, 0x02 and 0x04 are read by X200BraketestBase.
        /// </summary>
        private const byte CtrlBMode = 0x08;

        private List<X200_IR> quickCommands = new List<X200_IR>();
        private List<X200_IR> guideCommands = new List<X200_IR>();

        private double bfAvgL;
        private double bfAvgR;
        private double decel;
        private byte errNo;
        private short maxBFOvalityLeft;
        private short maxBFOvalityRight;
        private short minBFOvalityLeft;
        private short minBFOvalityRight;
        private double ovL;
        private double ovR;
        private double p1;
        private double p2;
        private double p3;
        private double pp;
        private double pressX;
        private bool show40Scale;
        private bool show8Scale = true;
        private short slip100L;
        private short slip100R;
        private short speedL;
        private short speedR;
        private bool visibleHScale;
        private bool visibleLScale = true;
        private double wghtX;

        /// <summary>
        /// Raised through the dispatcher when the tester switches between A mode (VisibleLScale)
        /// and B mode (VisibleHScale).
        /// </summary>
        public event Action OnABChange;

        protected X200RealtimeBase(ICoreDispatcher coreDispatcher) : base(coreDispatcher)
        {
            base.BrakeSystem = BrakeSystemIdentifier.X200;
        }

        #region Raw packet values

        public byte Status { get; set; }
        public byte Ctrl { get; set; }
        public byte Corridor { get; set; }
        public byte AxleNoRaw { get; set; }
        public byte Diff { get; set; }
        public byte PxNo { get; set; }
        public short PcInfo { get; set; }
        public ushort SS { get; set; }
        public ushort SS_Tick { get; set; }

        public bool LocalIsLKW { get; set; }
        public bool LocalNumeric { get; set; }
        public bool LocalUseHYPm { get; set; }
        public bool LocalUseHYPx { get; set; }

        public byte DotL_FRate { get; set; }
        public byte DotL_FFast { get; set; }
        public byte DotL_FSlow { get; set; }
        public byte DotL_FDots { get; set; }
        public byte DotR_FRate { get; set; }
        public byte DotR_FFast { get; set; }
        public byte DotR_FSlow { get; set; }
        public byte DotR_FDots { get; set; }
        public byte Dot1_FRate { get; set; }
        public byte Dot1_FFast { get; set; }
        public byte Dot1_FSlow { get; set; }
        public byte Dot1_FDots { get; set; }
        public byte Dot2_FRate { get; set; }
        public byte Dot2_FFast { get; set; }
        public byte Dot2_FSlow { get; set; }
        public byte Dot2_FDots { get; set; }
        public byte Dot_Special { get; set; }

        public byte DCtrl_3_0 { get; set; }
        public byte DCtrl_7_4 { get; set; }
        public byte DCtrl_11_8 { get; set; }
        public byte DCtrl_15_12 { get; set; }
        public byte DCtrl_18_16 { get; set; }

        #endregion

        #region Displayed values

        public double BfAvgL
        {
            get => bfAvgL;
            set => SetProperty(ref bfAvgL, value);
        }

        public double BfAvgR
        {
            get => bfAvgR;
            set => SetProperty(ref bfAvgR, value);
        }

        public double Decel
        {
            get => decel;
            set => SetProperty(ref decel, value);
        }

        public byte ErrNo
        {
            get => errNo;
            set => SetProperty(ref errNo, value);
        }

        public short MaxBFOvalityLeft
        {
            get => maxBFOvalityLeft;
            set => SetProperty(ref maxBFOvalityLeft, value);
        }

        public short MaxBFOvalityRight
        {
            get => maxBFOvalityRight;
            set => SetProperty(ref maxBFOvalityRight, value);
        }

        public short MinBFOvalityLeft
        {
            get => minBFOvalityLeft;
            set => SetProperty(ref minBFOvalityLeft, value);
        }

        public short MinBFOvalityRight
        {
            get => minBFOvalityRight;
            set => SetProperty(ref minBFOvalityRight, value);
        }

        public double OvL
        {
            get => ovL;
            set => SetProperty(ref ovL, value);
        }

        public double OvR
        {
            get => ovR;
            set => SetProperty(ref ovR, value);
        }

        public double P1
        {
            get => p1;
            set => SetProperty(ref p1, value);
        }

        public double P2
        {
            get => p2;
            set => SetProperty(ref p2, value);
        }

        public double P3
        {
            get => p3;
            set => SetProperty(ref p3, value);
        }

        public double Pp
        {
            get => pp;
            set => SetProperty(ref pp, value);
        }

        public double PressX
        {
            get => pressX;
            set => SetProperty(ref pressX, value);
        }

        public double WghtX
        {
            get => wghtX;
            set => SetProperty(ref wghtX, value);
        }

        public short Slip100L
        {
            get => slip100L;
            set => SetProperty(ref slip100L, value);
        }

        public short Slip100R
        {
            get => slip100R;
            set => SetProperty(ref slip100R, value);
        }

        public short SpeedL
        {
            get => speedL;
            set => SetProperty(ref speedL, value);
        }

        public short SpeedR
        {
            get => speedR;
            set => SetProperty(ref speedR, value);
        }

        /// <summary>
        /// The 8 and 40 scales are chosen by the view from the forces shown; they start on 8.
        /// </summary>
        public bool Show8Scale
        {
            get => show8Scale;
            set => SetProperty(ref show8Scale, value);
        }

        public bool Show40Scale
        {
            get => show40Scale;
            set => SetProperty(ref show40Scale, value);
        }

        /// <summary>
        /// A mode (low scale); exactly one of VisibleLScale and VisibleHScale is true.
        /// </summary>
        public bool VisibleLScale
        {
            get => visibleLScale;
            private set => SetProperty(ref visibleLScale, value);
        }

        /// <summary>
        /// B mode (high scale), from bit 0x08 of Ctrl.
        /// </summary>
        public bool VisibleHScale
        {
            get => visibleHScale;
            private set => SetProperty(ref visibleHScale, value);
        }

        #endregion

        #region Guide and quick commands

        public List<X200_IR> GuideCommands
        {
            get => guideCommands;
            set
            {
                if (SetProperty(ref guideCommands, value))
                {
                    // As on the X010: raised again under the literal name, then Stop is added back
                    // while a brake test runs.
                    NotifyPropertyChanged("GuideCommands");
                    AdjustStopCommandVisibility();
                }
            }
        }

        public List<X200_IR> QuickCommands
        {
            get => quickCommands;
            set
            {
                SetProperty(ref quickCommands, value);
                AdjustStopCommandVisibility();
            }
        }

        /// <summary>
        /// The guide offered when no quick buttons are saved: start both rollers, hand brake, print
        /// the axle and print the total.
        /// </summary>
        public void ApplyDefaultQuickCommands()
        {
            GuideCommands = new List<X200_IR>
            {
                X200_IR.CMD_LR,
                X200_IR.CMD_HANDBRAKE,
                X200_IR.CMD_PRINTAX,
                X200_IR.CMD_PRINTTOT
            };
        }

        public override void SetGuideCommands(List<int> commands)
        {
            // Rebuilt only when the count differs or an incoming command is missing; order alone
            // does not cause one.
            bool update = commands.Count != GuideCommands.Count;
            if (!update)
            {
                foreach (int c in commands)
                {
                    if (!GuideCommands.Contains((X200_IR)c))
                    {
                        update = true;
                    }
                }
            }

            if (update)
            {
                List<X200_IR> list = new List<X200_IR>();
                foreach (int c in commands)
                {
                    list.Add((X200_IR)c);
                }
                GuideCommands = list;
            }
        }

        protected override void AdjustStopCommandVisibility()
        {
            if (BTRunning)
            {
                InsertStopCommand();
            }
        }

        protected override void InsertStopCommand()
        {
            // Stop is put in front only when it is in neither list, so it never shows twice.
            if (!QuickCommands.Contains(X200_IR.CMD_STOP) && !GuideCommands.Contains(X200_IR.CMD_STOP))
            {
                GuideCommands.Insert(0, X200_IR.CMD_STOP);
                NotifyPropertyChanged("GuideCommands");
            }
        }

        protected override void RemoveStopCommand()
        {
            if (GuideCommands.Contains(X200_IR.CMD_STOP))
            {
                GuideCommands.Remove(X200_IR.CMD_STOP);
                NotifyPropertyChanged("GuideCommands");
            }
        }

        #endregion

        #region State derived from the packet

        public override void DigestData()
        {
            LeftWheelInRollers = (Status & StatusWheelLeft) > 0;
            RightWheelInRollers = (Status & StatusWheelRight) > 0;
            // The number entered on the remote is shown only in numeric mode.
            VisibleNum = LocalNumeric;

            bool bMode = (Ctrl & CtrlBMode) > 0;
            if (bMode != VisibleHScale)
            {
                VisibleHScale = bMode;
                VisibleLScale = !bMode;
                DoOnABChange();
            }

            base.DigestData();
            STRunning = getSuspensionMotorLeft() || getSuspensionMotorRight();
        }

        /// <summary>
        /// Either roller motor running means a brake test is running.
        /// </summary>
        public override bool IsRunning()
        {
            return (Status & (StatusRollerLeft | StatusRollerRight)) > 0;
        }

        /// <summary>
        /// The axle number as the tester sends it; 0 means no axle.
        /// </summary>
        protected override int getAxleNo()
        {
            return AxleNoRaw;
        }

        protected override bool getSuspensionMotorLeft()
        {
            return (Status2 & 0x04) > 0;
        }

        protected override bool getSuspensionMotorRight()
        {
            return (Status2 & 0x08) > 0;
        }

        private void DoOnABChange()
        {
            Action handler = OnABChange;
            if (handler != null)
            {
                CoreDispatcher.BeginInvoke(() =>
                {
                    handler();
                });
            }
        }

        #endregion

        #region Text and key data

        /// <summary>
        /// Shows the text line of a process key data packet from the station: up to 32 characters
        /// after the 6-byte header, zero bytes skipped and trailing spaces trimmed.
        /// </summary>
        public void ProcessKeyData(byte[] data)
        {
            const int textStart = 6;
            const int textLength = 32;
            string text = "";
            for (int i = textStart; i < textStart + textLength && i < data.Length; i++)
            {
                if (data[i] > 0)
                {
                    text += (char)data[i];
                }
            }
            GuideText = text.TrimEnd();
        }

        /// <summary>
        /// Key data for one side has arrived. A warning found in it (such as a possible max-diff
        /// error) is shown as a message.
        /// </summary>
        public void SignalKeyDataReceived(byte side, string warning)
        {
            if (!string.IsNullOrEmpty(warning))
            {
                ShowMessage(warning);
            }
        }

        #endregion

        public void Start()
        {
            AxleDataReset();
            RightWheelInRollersArrow = RightWheelInRollers;
            LeftWheelInRollersArrow = LeftWheelInRollers;
            GetBlinkTimer().Start();
        }

        public void Stop()
        {
            GetBlinkTimer().Stop();
            RightWheelInRollersArrow = RightWheelInRollers;
            LeftWheelInRollersArrow = LeftWheelInRollers;
        }
    }
}
