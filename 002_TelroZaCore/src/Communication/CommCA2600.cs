using System;
using System.Text;
using System.Threading;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Helpers;
using TelroZa.Core.InspectionTest;
using TelroZa.Core.ViewModels.Interfaces;

namespace TelroZa.Core.Communication
{
    /// <summary>
    /// Capelec CAP 2600 (and 2900) headlight tester. It prints its measurement report as text
    /// lines; the report is complete when the link has been quiet for ReportGap, and is then read
    /// by BM2600Data into the view model's light records. A report that does not parse is dropped.
    /// </summary>
    public class CommCA2600 : CommHeadlight
    {
        private static readonly TimeSpan ReportGap = TimeSpan.FromSeconds(1);

        private readonly StringBuilder report = new StringBuilder();
        private readonly Timer reportTimer;

        public CommCA2600(IConnectionBase connection, IHeadlightViewModel model) : base(connection, model)
        {
            reportTimer = new Timer(ReportComplete, null, Timeout.Infinite, Timeout.Infinite);
        }

        protected override void OnReceive(object sender, CommEventArg e, byte[] data)
        {
            lock (report)
            {
                foreach (byte b in data)
                {
                    // Line ends are read as "\n" alone.
                    if (b != '\r')
                    {
                        report.Append((char)b);
                    }
                }
                reportTimer.Change(ReportGap, Timeout.InfiniteTimeSpan);
            }
            e.MessageUnderstood = true;
        }

        private void ReportComplete(object state)
        {
            string text;
            lock (report)
            {
                text = report.ToString();
                report.Clear();
            }
            if (text.Trim().Length == 0)
            {
                return;
            }
            try
            {
                new BM2600Data(text, HeadlightViewModel);
                MyVar.DoneManuelAuto.Light = true;
            }
            catch (Exception ex)
            {
                MyDebug.Write("CA2600 report", ex.Message);
            }
        }

        public override void Dispose()
        {
            reportTimer.Dispose();
            base.Dispose();
        }
    }
}
