using System.Globalization;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.ViewModels.Interfaces;

namespace TelroZa.Core.Communication
{
    /// <summary>
    /// Bosch BEA 3 emission analyser. It prints each report as text to the serial port and ends
    /// it with a form feed (12); every complete report goes to OnBEA3Receive without the form
    /// feed.
    /// </summary>
    public class CommBoschBEA3 : CommunicationBase
    {
        private const byte FormFeed = 12;

        public CommBoschBEA3(IConnectionBase connection, IViewModelBase model) : base(connection, model)
        {
        }

        /// <summary>
        /// Gathers the report across chunks in Public_RXBuffer; a report longer than the buffer
        /// is dropped.
        /// </summary>
        protected override void OnReceive(object sender, CommEventArg e, byte[] data)
        {
            for (WorkCount = 0; WorkCount < data.Length; WorkCount++)
            {
                byte b = data[WorkCount];
                if (b == FormFeed)
                {
                    if (DoneCount > 0)
                    {
                        OnBEA3Receive(Public_RXBuffer, DoneCount);
                        e.MessageUnderstood = true;
                    }
                    DoneCount = 0;
                }
                else if (DoneCount < MAXLength)
                {
                    Public_RXBuffer[DoneCount++] = b;
                }
                else
                {
                    DoneCount = 0;
                }
            }
        }

        /// <summary>
        /// One complete report of length bytes.
        /// </summary>
        protected virtual void OnBEA3Receive(byte[] data, int length)
        {
        }

        /// <summary>
        /// A value field of the report; a comma is read as the decimal point, and a field that is
        /// not a number gives 0.
        /// </summary>
        protected float GetFloat(string text)
        {
            float value;
            if (float.TryParse(text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            return 0;
        }
    }
}
