using System.Collections.Generic;
using TelroZa.Core.InspectionTest.Braketest;

namespace TelroZa.Core.PrintTemplates
{
    /// <summary>
    /// The rows of one print-out, together with the brake tester that printed them.
    /// </summary>
    public class PrintModel<T> : List<T>
    {
        public BrakeSystemIdentifier Braketester { get; set; }
    }

    /// <summary>
    /// One line of a print-out. LineOfText may hold inline markup (bold, underline) and ends with
    /// its own line break; Metadata holds the number of the packet the line came in.
    /// </summary>
    public class RowModel
    {
        public string LineOfText { get; set; }
        public string Metadata { get; set; }
    }

    /// <summary>
    /// A row of a print-out shown as a table.
    /// </summary>
    public class TablePrintModel
    {
    }
}
