/*
 * Holds one message's byte payload together with a Size value.
 */
using System;

namespace TelroZa.Core.Communication
{
    public class Message
    {
        public Int32 Size { get; set; }
        public byte[] Data { get; set; }
        public Message()
        { }
    }
}
