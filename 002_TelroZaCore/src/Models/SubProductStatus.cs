namespace TelroZa.Core.Models
{
    /// <summary>
    /// Represents the subproduct status values used by tha telroza protocol.
    /// </summary>
    public enum SubProductStatus : int
    {
        /// <summary>
        /// Test is included in the database, but not possible for the vehicle, fx no pedal available.
        /// </summary>
        psNotPosible = 0,

        /// <summary>
        /// Test possible for the vehicle, but not required. For instance no pedal availability suspension test isn't required for a parking braketest only. Only clients located in Denmark uses this status.
        /// </summary>
        psPossible = 1,

        /// <summary>
        /// Test is required, it can not be completed or the vehicle will fail.
        /// </summary>
        psRequired = 2,

        /// <summary>
        /// Test is running, is not posible to finalize untill it is in a end state.
        /// </summary>
        psRunning = 3,

        /// <summary>
        /// Test have been completed with a success result.
        /// </summary>
        psDone = 4,

        /// <summary>
        /// Test have been completed with a unsuccessfull result, the unbrake speed does not go down to 0 km/h.
        /// </summary>
        psUnchanged = 5,

        /// <summary>
        /// Non proper status commend to client checking status
        /// </summary>
        psNoStatus = 0x80
    }
}
