namespace TelroZa.Core.Communication
{
    /// <summary>
    /// States of the byte parsers kept in CommunicationBase.State, which is a string.
    /// </summary>
    public static class CommState
    {
        public const string IDLE = "IDLE";
        public const string WDATA = "WDATA";
        public const string WESC = "WESC";
        public const string LENGTH_LSB = "LENGTH_LSB";
        public const string LENGTH_MSB = "LENGTH_MSB";
    }
}
