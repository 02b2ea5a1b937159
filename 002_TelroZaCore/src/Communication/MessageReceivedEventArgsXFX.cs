/*
 * Event arguments that carry a received Message plus the remote host name and port, both kept as
 * strings.
 */
using System;

namespace TelroZa.Core.Communication
{
    public class MessageReceivedEventArgsXFX : EventArgs
    {
        public Message Message { get; set; }
        public string RemoteHostName { get; set; }
        public string RemotePort { get; set; }
        public MessageReceivedEventArgsXFX()
        {

        }
    }
}
