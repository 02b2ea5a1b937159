/*
 * Tyre slots 0 to 3. Each slot's value modulo 2 gives its TyreIndexPosition.
 */
namespace TelroZa.Core.Enums
{
    public enum TyreIndex
    {
        LeftOuter = 0,
        LeftInner = 1,
        RightOuter = 2,
        RightInner = 3
    }

    public enum TyreIndexPosition
    {
        Outer = 0,
        Inner = 1,
    }
}
