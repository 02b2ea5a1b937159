/*
 * Event data for a received message: the message itself plus the remote host name and port.
 */
using TelroZa.Core.Communication;
using System;

namespace TelroZa.Shared
{
    public class MessageReceivedEventArgs : EventArgs
    {
        public Message Message { get; set; }
        public string RemoteHostName { get; set; }
        public string RemotePort { get; set; }
    }
}
