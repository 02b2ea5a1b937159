using System;

namespace TelroZa.Core.Communication
{
    /// <summary>
    /// Passed with every received chunk. The handlers fill it in: the message code and data of
    /// the frame they decoded, whether they understood it, and an error text.
    /// </summary>
    public class CommEventArg : EventArgs
    {
        /// <summary>
        /// A field, not a property, because handlers resize it in place with Array.Resize(ref ...).
        /// It starts as null.
        /// </summary>
        public byte[] MessageData;

        public byte MessageCode { get; set; }

        public bool MessageUnderstood { get; set; }

        public string ErrorMessage { get; set; }
    }
}
