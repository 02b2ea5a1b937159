using System;

namespace TelroZa.Core
{
    public static class GuidExtensions
    {
        public static bool IsGuid(this string value)
        {
            return Guid.TryParse(value, out _);
        }

        /// <summary>
        /// Returns a substring with a fixed length.
        /// </summary>
        /// <returns>
        /// If value is shorter than length, substring is taken from padded value.
        /// </returns>
        public static string SetToLength(this string value, int length)
        {
            // Pads with spaces then cuts, so "ab" with length 4 gives "ab  " and "abcdef" gives
            // "abcd"; a null value throws.
            return value.PadRight(length).Substring(0, length);
        }
    }
}
