/*
 * Headlight side and kind, both with Unknown as the zero default.
 */
namespace TelroZa.Core.InspectionTest
{
    public enum HeadlightSide {
        Unknown,
        Left,
        Right,
        Diff
    }

    public enum HeadlightKind {
        Unknown,
        Low,
        High,
        Fog
    }
}
