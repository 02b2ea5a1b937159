namespace TelroZa.Core.Communication.Interfaces
{
    /// <summary>
    /// The station frame protocol over UDP directly to a brake tester on the LAN.
    /// </summary>
    public interface IConnectionUDPLAN : IConnectionUDP
    {
    }
}
