/*
 * Names the standard ASCII control-character byte values, such as STX, ETX and ACK.
 */
namespace TelroZa.Core.Enums
{
    // These are used in the smoketests...
    public enum CommASCII
    {
        STX = 0x02,
        ETX = 0x03,
        EOT = 0x04,
        ENQ = 0x05,
        ACK = 0x06,
        HT = 0x09,
        BM_DLE = 0x0A,
        CR = 0x0D,
        DLE = 0x10,
        DC2 = 0x12,
        NACK = 0x15,
        ETB = 0x17
    }
}
