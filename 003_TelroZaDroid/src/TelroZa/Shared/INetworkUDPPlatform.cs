/*
 * Combines the LAN and general UDP contracts with a received-message event and a four-argument
 * Connect; both UDP interface classes implement it.
 */
using TelroZa.Core.Communication;
using System;
using System.Threading.Tasks;


namespace TelroZa.Shared
{
    public interface INetworkUDPPlatform: INetworkUDPLAN, INetworkUDP
    {
        event EventHandler<MessageReceivedEventArgs> MessageReceived;

        Task Connect(string localHostName, int localServiceNameOrPort, string remoteHostName, int remoteServiceNameOrPort);
    }
}
