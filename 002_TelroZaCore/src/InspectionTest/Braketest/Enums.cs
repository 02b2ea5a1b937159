/*
 * Arrow image kinds, and three blinking modes with Fast as the zero default.
 */
namespace TelroZa.Core.InspectionTest.Braketest
{
    public enum TArrowImage
    {
        ArrowUp,
        ArrowDn,
        Up,
        Dn,
        Line,
        Left,
        Right,
        Box,
        Blank
    }

    public enum TBlinkingMode
    {
        Fast,
        Slow,
        Off
    }
}
