using TelroZa.Core.Helpers;

namespace TelroZa.Core.InspectionTest.Braketest
{
    /// <summary>
    /// The display side of an X200 brake test: the realtime object shown, the units its values
    /// are scaled to and the dispatcher its changes are shown through. The brake test keeps it
    /// next to the realtime object it shares with the guide handler.
    /// </summary>
    public class X200RealtimeDisplay
    {
        private readonly X200RealtimeBase realtime;
        private readonly BraketesterUnits units;
        private readonly ICoreDispatcher coreDispatcher;

        public X200RealtimeDisplay(X200RealtimeBase rt, BraketesterUnits u, ICoreDispatcher d)
        {
            realtime = rt;
            units = u;
            coreDispatcher = d;
        }
    }
}
