/*
 * Converts bytes and 16-bit halves into integers in a chosen byte order and tests doubles for
 * finite values; the offset-based overloads build on the two-byte helpers.
 */
using System;
namespace TelroZa.Core.Helpers;
public static class MathLib {
    /// <summary>
    /// Reads the first four bytes in the machine's own byte order, as BitConverter does.
    /// </summary>
    public static int FourByteToInt(byte[] byteArray) {
        return BitConverter.ToInt32(byteArray, 0);

    }

    public static int TwoUShortToInt(ushort highShort, ushort lowShort) {
        // The ushort is promoted to int before shifting, so a high half of 0x8000 or more gives a
        // negative result.
        return (highShort<<16) | lowShort;
    }

    public static uint FourByteToInt(byte[] data, int pos, bool littleEndian) {
        ushort high, low;
        if (littleEndian) {
            high = TwoByteToUShort(data[pos + 1], data[pos]);
            low = low = TwoByteToUShort(data[pos + 3], data[pos + 2]);
        }
        else {
            low = TwoByteToUShort(data[pos], data[pos + 1]);
            high = TwoByteToUShort(data[pos + 2], data[pos + 3]);
        }

        // The variable named low lands in the upper 16 bits, so bytes 01 02 03 04 give 0x04030201
        // when littleEndian and 0x01020304 otherwise.
        return (uint) TwoUShortToInt(low, high);
    }

    public static short TwoByteToShort(byte HighByte, byte LowByte) {
        // Example: bytes FF FE make 0xFFFE, inverted to 1, plus 1 is 2, so the result is -2.
        var value = (HighByte << 8) | LowByte;
        if (HighByte >> 7 == 1) {
            // 'Two's Complement' = Invert the bits and add 1
            value = -1 * ((value ^ 0xFFFF) + 1);
        }

        return (short) value;
    }

    public static short TwoByteToShort(byte[] data, int pos, bool littleEndian) {
        if (littleEndian) {
            return TwoByteToShort(data[pos + 1], data[pos]);
        }

        return TwoByteToShort(data[pos], data[pos + 1]);
    }

    public static ushort TwoByteToUShort(byte HighByte, byte LowByte) {
        var value = (ushort) ((HighByte << 8) | LowByte);

        return value;
    }

    public static ushort TwoByteToUShort(byte[] data, int pos, bool littleEndian) {
        if (littleEndian) {
            return TwoByteToUShort(data[pos + 1], data[pos]);
        }

        return TwoByteToUShort(data[pos], data[pos + 1]);

    }

    public static bool HasValue(this double value) {
        return !double.IsNaN(value) && !double.IsInfinity(value);
    }
}
