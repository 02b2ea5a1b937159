using System.Collections.Generic;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.ViewModels.Interfaces;

namespace TelroZa.Core.Communication
{
    /// <summary>
    /// Bosch BEA 150/250/350 emission analyser. It sends two kinds of text: live readings, one
    /// line each ending with a line feed, with quoted keys ("CO", "HC", ...), and the test report
    /// as XML, which ends with the RESULTS element. A line is handed to
    /// OnBEAx50Receive(byte[], int), a report to OnBEAx50Receive(string).
    /// </summary>
    public class CommBoschBEAx50 : CommunicationBase
    {
        private const string ReportEnd = "</RESULTS>";

        private readonly List<byte> received = new List<byte>();

        public CommBoschBEAx50(IConnectionBase connection, IViewModelBase model) : base(connection, model)
        {
        }

        /// <summary>
        /// Text that has a '<' before its first line end is (the start of) a report and is held
        /// until the report is complete; other text is cut into lines.
        /// </summary>
        protected override void OnReceive(object sender, CommEventArg e, byte[] data)
        {
            lock (received)
            {
                received.AddRange(data);
                while (received.Count > 0)
                {
                    int lineEnd = received.IndexOf((byte)'\n');
                    int tag = received.IndexOf((byte)'<');
                    if (tag >= 0 && (lineEnd < 0 || tag < lineEnd))
                    {
                        string text = StringLib.ByteArrayToString(received.ToArray());
                        int end = text.IndexOf(ReportEnd);
                        if (end < 0)
                        {
                            // A report that never ends is dropped once it is far longer than any
                            // report.
                            if (received.Count > 4 * MAXLength)
                            {
                                received.Clear();
                            }
                            break;
                        }
                        end += ReportEnd.Length;
                        received.RemoveRange(0, end);
                        OnBEAx50Receive(text.Substring(0, end));
                        e.MessageUnderstood = true;
                    }
                    else if (lineEnd >= 0)
                    {
                        byte[] line = received.GetRange(0, lineEnd).ToArray();
                        received.RemoveRange(0, lineEnd + 1);
                        if (line.Length > 0)
                        {
                            OnBEAx50Receive(line, line.Length);
                            e.MessageUnderstood = true;
                        }
                    }
                    else
                    {
                        if (received.Count > MAXLength)
                        {
                            received.Clear();
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// One line of live readings.
        /// </summary>
        protected virtual void OnBEAx50Receive(byte[] data, int length)
        {
        }

        /// <summary>
        /// One complete XML report.
        /// </summary>
        protected virtual void OnBEAx50Receive(string data)
        {
        }
    }
}
