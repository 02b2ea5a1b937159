using System;
using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.Helpers;

namespace TelroZa.Core.InspectionTest.Braketest
{
    /// <summary>
    /// The realtime object of X200Braketest. Its blink timer, running between Start and Stop,
    /// makes the two wheel arrows blink together while both wheels are in the rollers.
    /// </summary>
    public class X200Realtime : X200RealtimeBase
    {
        private static readonly TimeSpan BlinkInterval = TimeSpan.FromMilliseconds(250);
        private readonly ThreadPoolTimerWrapper blinkTimer;

        public X200Realtime(ICoreDispatcher coreDispatcher) : base(coreDispatcher)
        {
            blinkTimer = new ThreadPoolTimerWrapper(new TimerCallback(Blink), BlinkInterval);
        }

        protected override IThreadPoolTimerWrapper GetBlinkTimer()
        {
            return blinkTimer;
        }

        private void Blink(object state)
        {
            if (LeftWheelInRollers && RightWheelInRollers)
            {
                RightWheelInRollersArrow = LeftWheelInRollersArrow = !LeftWheelInRollersArrow;
            }
        }
    }
}
