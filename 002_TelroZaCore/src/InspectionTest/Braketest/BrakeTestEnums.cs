namespace TelroZa.Core.InspectionTest.Braketest
{
    /// <summary>
    /// How incoming data is combined in a multitest: ignored, started, added to or closed.
    /// </summary>
    public enum DataAccretion { // Depends on multitest state
        Ignore = 0,
        /// <summary>
        /// Same value as Ignore: the data belongs to no multitest, so it is not passed on to the
        /// host.
        /// </summary>
        None = Ignore,
        /// <summary>
        /// The multitest state is not known; the data is not collected for the host.
        /// </summary>
        Undefined = -1,
        First = 1,
        Add = 2,
        Last = 3
    }

    /// <summary>
    /// The values follow the model numbers (X010 = 10, X200 = 200). NA is 0, the default.
    /// </summary>
    public enum BrakeSystemIdentifier
    {
        X010 = 10,
        X200 = 200,
        X210 = 210,
        X05 = 5,
        NA = 0
    }

    /// <summary>
    /// The values rise as a test moves on, so ordered comparisons are possible.
    /// </summary>
    public enum BrakeTestStatus
    {
        disconnected = 0,
        connected = 1,
        noDataYet = 2,
        hasData = 3,
        completed = 4
    }
}
