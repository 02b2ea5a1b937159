/*
 * Core result, side and test status codes; PassFailResultValue starts at 1, so a default value of
 * 0 matches no member.
 */
namespace TelroZa.Core
{
    public enum PassFailResultValue
    {
        none = 1,
        passed = 2,
        warning = 3,
        failed = 4,
        dangerous = 5,
        incomplete = 6
    }

    public enum Sides
    {
        LeftSide = 0,
        RightSide = 1,
        BothSides = 2
    }

    public enum TestStatusChange : byte
    {
        Nothing = 0,
        Started = 1,
        Canceled = 2,
        Done = 4
    }
}
