/*
 * Byte-sized test activity codes with the same values as TestStatusChange.
 */
namespace TelroZa.Core.AppControl
{
    public enum TestActivity : byte
    {
        Nothing = 0,
        Started = 1,
        Canceled = 2,
        Done = 4
    }
}
