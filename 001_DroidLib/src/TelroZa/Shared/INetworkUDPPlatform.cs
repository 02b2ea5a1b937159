/*
 * Combines the core LAN and general UDP interfaces, adding a message-received event and a connect
 * that takes local and remote endpoints.
 */
using System;
using System.Threading.Tasks;

namespace TelroZa.Shared
{
    public interface INetworkUDPPlatform : TelroZa.Core.Communication.INetworkUDPLAN, TelroZa.Core.Communication.INetworkUDP
    {
        event EventHandler<MessageReceivedEventArgs> MessageReceived;
        Task Connect(string localHostName, int localServiceNameOrPort, string remoteHostName, int remoteServiceNameOrPort);
    }
}
