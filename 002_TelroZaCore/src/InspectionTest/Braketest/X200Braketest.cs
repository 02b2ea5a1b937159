using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.Communication;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Helpers;

namespace TelroZa.Core.InspectionTest.Braketest
{
    /// <summary>
    /// The X200 brake test CoreControl creates for an X200 or X210 tester (CoreControl.X200). It
    /// makes the tester's brake system the current one.
    /// </summary>
    public class X200Braketest : X200BraketestBase
    {
        private X200Realtime realtime;

        public X200Braketest(CommunicationBrakeTester communication, ICommunicationHost communicationHost,
            ICoreDispatcher coreDispatcher, ITAppControl appControl)
            : base(communication, communicationHost, coreDispatcher, appControl)
        {
            MyVar.BrakeSystem = (byte)communication.BrakeSystem;
        }

        /// <summary>
        /// Created on first use, because the base constructor already asks for it.
        /// </summary>
        public override X200RealtimeBase GetRTX200()
        {
            if (realtime == null)
            {
                realtime = new X200Realtime(CoreDispatcher);
            }
            return realtime;
        }
    }
}
