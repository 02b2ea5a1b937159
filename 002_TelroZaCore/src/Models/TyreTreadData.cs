/*
 * Groups four tyre tread state colours as 32-bit constants; being const, their values are compiled
 * into every caller.
 */
using System;

namespace TelroZa.Core.Models
{
    public static class TyreTreadData
    {
        public const UInt32 TireNeutralColor = 0xFF808080;
        public const UInt32 TireWarningColor = 0xFFFFFF00;
        public const UInt32 TireErrorColor = 0xFFFF2A2A;
        public const UInt32 TireOkColor = 0xFF008000;

    }
}
