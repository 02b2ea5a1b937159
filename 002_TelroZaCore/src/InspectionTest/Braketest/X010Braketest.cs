using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.Communication;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Helpers;

namespace TelroZa.Core.InspectionTest.Braketest
{
    /// <summary>
    /// The X010 brake test CoreControl creates for an X010 or X210 tester (CoreControl.X010). It
    /// makes the tester's brake system the current one.
    /// </summary>
    public class X010Braketest : X010BraketestBase
    {
        private X010Realtime realtime;

        public X010Braketest(CommunicationBrakeTester communication, ICommunicationHost communicationHost,
            ICoreDispatcher coreDispatcher, ITAppControl appControl)
            : base(communication, communicationHost, coreDispatcher, appControl)
        {
            MyVar.BrakeSystem = (byte)communication.BrakeSystem;
        }

        /// <summary>
        /// Created on first use, because the base constructor already asks for it; by then the
        /// tester config, the units and the dispatcher are set.
        /// </summary>
        public override X010RealtimeBase GetRTX010()
        {
            if (realtime == null)
            {
                realtime = new X010Realtime(TesterConfig, Units, CoreDispatcher);
            }
            return realtime;
        }
    }
}
