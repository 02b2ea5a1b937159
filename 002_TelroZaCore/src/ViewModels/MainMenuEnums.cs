/*
 * Defines enums for line and text layout (alignment, length, thickness, style, heading level), the
 * print packet mode and the report type. Only PrintPacketModus and ReportType are public.
 */
namespace TelroZa.Core.ViewModels
{


    internal enum LineAligment
    {
        left,
        center,
        right
    }

    internal enum LineLength
    {
        pct60,
        pct90
    }

    internal enum LineThickness
    {
        thin,
        thick
    }

    internal enum LineType
    {
        solid,
        dashed,
        dotted
    }

    public enum PrintPacketModus
    {
        normal,
        writedemo,
        readdemo
    }


    /// <summary>
    /// enumeration of possible report types
    /// </summary>
    public enum ReportType
    {
        /// <summary>
        /// Member zero, so a default ReportType value is Undefined.
        /// </summary>
        Undefined,
        BrakeTest,
        SpeedTest
    }

    internal enum TextStyle
    {
        h1,
        h2,
        h3
    }
}
