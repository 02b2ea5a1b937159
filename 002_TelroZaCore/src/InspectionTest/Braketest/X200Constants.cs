/*
 * Holds a single byte constant, SERVICE, equal to 8.
 */
namespace TelroZa.Core.InspectionTest.Braketest
{
    public static class X200Library
    {
        public const byte SERVICE = 8;
    }
}
