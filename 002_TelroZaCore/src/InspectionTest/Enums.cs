/*
 * Lists the inspection test kinds, the status a test can have and a status-change delegate that
 * takes no arguments.
 */
namespace TelroZa.Core.InspectionTest
{
    public enum TestType
    {
        Brake,
        Suspension,
        Sideslip,
        Headlight,
        Emission,
        Smoke,
        Gas,
        Noise,
        Speed,
        OBD,
        TyreLoadIndex,
        TyrePressure,
        TyreWear,
        Visual,
        RPM,
        Tint,
        Tacho,
        /// <summary>
        /// Brake through Tacho take 0 to 16 implicitly, so NA = 17 is also the next implicit value
        /// and the count of real test kinds.
        /// </summary>
        NA = 17,
    }


    public enum TestStatus
    {
        NA = 0,
        possible = 1,
        required = 2,
        /// <summary>
        /// Waiting to be done; the same value as required.
        /// </summary>
        Pending = required,
        running = 3,
        done = 4
    }

    public delegate void OnStatusChangeEvent();
}
