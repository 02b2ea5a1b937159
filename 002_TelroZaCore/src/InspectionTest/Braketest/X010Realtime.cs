using System;
using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.Helpers;

namespace TelroZa.Core.InspectionTest.Braketest
{
    /// <summary>
    /// The realtime object of X010Braketest. Its blink timer, running between Start and Stop,
    /// drives the arrow, roller and brake-force-difference blinking of X010RealtimeBase, and the
    /// unit texts follow the tester config.
    /// </summary>
    public class X010Realtime : X010RealtimeBase
    {
        private static readonly TimeSpan BlinkInterval = TimeSpan.FromMilliseconds(250);
        private readonly ThreadPoolTimerWrapper blinkTimer;

        public X010Realtime(BraketestConfig config, BraketesterUnits units, ICoreDispatcher coreDispatcher)
            : base(config, units, coreDispatcher)
        {
            blinkTimer = new ThreadPoolTimerWrapper(new TimerCallback(Blink), BlinkInterval);
            if (config != null)
            {
                config.OnUnitsUpdated += UpdateUnits;
                UpdateUnits();
            }
        }

        protected override IThreadPoolTimerWrapper GetBlinkTimer()
        {
            return blinkTimer;
        }

        private void Blink(object state)
        {
            UpdateArrow();
            UpdateRollers();
            UpdateDisplay();
        }
    }
}
