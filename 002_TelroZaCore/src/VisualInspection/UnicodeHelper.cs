using System.Globalization;
using System.Text;

namespace TelroZa.Core.VisualInspection
{
    /// <summary>
    /// Text for the station goes one byte per character.
    /// </summary>
    public static class UnicodeHelper
    {
        /// <summary>
        /// Keeps every character that fits in one byte and replaces each other one by one
        /// character: its base letter when it is an accented letter that fits (for example
        /// 'ő' becomes 'o'), otherwise '?'. The length never changes, since the callers send the
        /// length of the original text. Null gives an empty string.
        /// </summary>
        public static string UnicodeToAscii(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            var result = new StringBuilder(text.Length);
            foreach (var c in text)
            {
                if (c <= 0xFF)
                {
                    result.Append(c);
                    continue;
                }

                var decomposed = c.ToString().Normalize(NormalizationForm.FormD);
                var baseChar = decomposed.Length > 0 ? decomposed[0] : '?';
                result.Append(baseChar <= 0xFF && CharUnicodeInfo.GetUnicodeCategory(baseChar) != UnicodeCategory.NonSpacingMark ? baseChar : '?');
            }
            return result.ToString();
        }
    }
}
