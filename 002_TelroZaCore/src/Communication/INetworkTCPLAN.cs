namespace TelroZa.Core.Communication
{
    /// <summary>
    /// The TCP link to a brake tester on the LAN; the same contract as the station's INetworkTCP,
    /// kept apart so the container hands the LAN tester its own instance.
    /// </summary>
    public interface INetworkTCPLAN : INetworkTCP
    {
    }
}
