/*
 * Holds a point-in-time copy of brake test realtime values. CopyFrom copies the live fields into
 * this object. The overridden getters then answer running state, axle number and suspension motor
 * state from the captured private fields instead of live sources. BeingWritten is true while a
 * copy is in progress.
 */
using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.Helpers;


namespace TelroZa.Core.InspectionTest.Braketest
{
    public class BrakeTestRealtimeClone : BraketestRealtime
    {
        private int axleNo;
        private bool running;
        /// <summary>
        /// CopyFrom sets only BeingWritten. BeingRead is never set inside this class.
        /// </summary>
        public bool BeingRead, BeingWritten;
        private bool suspensionMotorLeft;
        private bool suspensionMotorRight;

        public BrakeTestRealtimeClone(ICoreDispatcher coreDispatcher) : base(coreDispatcher)
        {
        }

        public BrakeTestRealtimeClone CopyFrom(BraketestRealtime braketestRealtime)
        {
            // Raised for the whole copy, so code checking the flag can avoid reading a half-filled
            // snapshot.
            BeingWritten = true;
            BrakeSystem = braketestRealtime.BrakeSystem;
            Status2 = braketestRealtime.Status2;
            // These four values are read through the source's getters and stored privately,
            // because the clone's own getters are overridden to return them.
            running = braketestRealtime.IsRunning();
            axleNo = braketestRealtime.AxleNo;
            BfL = braketestRealtime.BfL;
            BfR = braketestRealtime.BfR;
            BfL_NoScale = braketestRealtime.BfL_NoScale;
            BfR_NoScale = braketestRealtime.BfR_NoScale;
            Weight_left = braketestRealtime.Weight_left;
            Weight_right = braketestRealtime.Weight_right;
            P1_NoScale = braketestRealtime.P1_NoScale;
            P2_NoScale = braketestRealtime.P2_NoScale;
            P3_NoScale = braketestRealtime.P3_NoScale;
            Pedal_force_NoScale = braketestRealtime.Pedal_force_NoScale;
            Sus_right = braketestRealtime.Sus_right;
            Sus_left = braketestRealtime.Sus_left;
            Sus_static_left = braketestRealtime.Sus_static_left;
            Sus_static_right = braketestRealtime.Sus_static_right;
            Sus_time_tick = braketestRealtime.Sus_time_tick;
            suspensionMotorLeft = braketestRealtime.SuspensionMotorLeft;
            suspensionMotorRight = braketestRealtime.SuspensionMotorRight;
            Tick = braketestRealtime.Tick;
            BeingWritten = false;
            // Returns itself so a caller can create and fill a clone in one expression.
            return this;
        }

        protected override bool getSuspensionMotorLeft() => suspensionMotorLeft;

        protected override bool getSuspensionMotorRight() => suspensionMotorRight;

        protected override int getAxleNo() => axleNo;

        /// <summary>
        /// A snapshot has no blink timer.
        /// </summary>
        protected override IThreadPoolTimerWrapper GetBlinkTimer()
        {
            return null;
        }

        public override bool IsRunning() => running;
    }
}
