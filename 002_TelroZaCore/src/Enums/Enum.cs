/*
 * Colour codes 0 to 3, with Neutral as the default zero.
 */
namespace TelroZa.Core.Enums
{
    public enum ColorId
    {
        Neutral = 0,
        Green = 1,
        Yellow = 2,
        Red = 3
    }
}
