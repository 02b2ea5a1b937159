using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace TelroZa.Core.Helpers
{
    /// <summary>
    /// Translates the app's text keys ("_Save", "_Exit _Fault") into the current language. The texts
    /// come from the language file shipped inside TelroZa.Core (Resources/Language.txt): one line
    /// per key, tab-separated, with a header line naming the language of each column. The members
    /// are static; the class is also registered so it can be injected.
    /// </summary>
    public class LanguageManager
    {
        private const string ResourceName = "TelroZa.Core.Resources.Language.txt";

        /// <summary>
        /// A key is an underscore followed by a letter, then letters, digits or dashes
        /// ("_Bf-BrakeForce"), not preceded by a letter, digit or underscore.
        /// </summary>
        private static readonly Regex KeyPattern = new Regex(@"(?<![A-Za-z0-9_])_[A-Za-z][A-Za-z0-9\-]*", RegexOptions.Compiled);

        private static readonly Lazy<Dictionary<string, Dictionary<string, string>>> Texts =
            new Lazy<Dictionary<string, Dictionary<string, string>>>(LoadTexts);

        /// <summary>
        /// The name of the current language, one of the Language names; Danish unless set.
        /// </summary>
        public static string GetLanguageName { get; set; } = nameof(Language.Danish);

        public static bool LanguageIs(string language)
        {
            return string.Equals(GetLanguageName, language, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A text that is itself a key gets that key's text. Otherwise every key inside the text
        /// is replaced by its translation and the rest is kept, so "_Exit _Fault" and
        /// "_InvalidPassword!" translate word by word and plain text comes back unchanged. A key
        /// the file does not hold comes back without its underscore; a text the file does not
        /// hold as a whole comes back as defaultTranslation when one is given. Never throws for an
        /// unknown key.
        /// </summary>
        public static string Translate(string key, string defaultTranslation = null)
        {
            if (string.IsNullOrEmpty(key))
            {
                return key ?? string.Empty;
            }

            var texts = CurrentTexts();
            if (texts.TryGetValue(key, out string text))
            {
                return text;
            }

            if (!string.IsNullOrEmpty(defaultTranslation))
            {
                return defaultTranslation;
            }

            return KeyPattern.Replace(key, match => texts.TryGetValue(match.Value, out string word) ? word : match.Value.Substring(1));
        }

        private static Dictionary<string, string> CurrentTexts()
        {
            if (Texts.Value.TryGetValue(GetLanguageName ?? string.Empty, out var texts))
            {
                return texts;
            }
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Lines starting with '#' and empty lines are skipped; an empty cell leaves the key out
        /// of that language, so it comes back readable instead.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> LoadTexts()
        {
            var result = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            using (Stream stream = typeof(LanguageManager).GetTypeInfo().Assembly.GetManifestResourceStream(ResourceName))
            {
                if (stream == null)
                {
                    return result;
                }

                using (var reader = new StreamReader(stream))
                {
                    string[] languages = null;
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Length == 0 || line.StartsWith("#"))
                        {
                            continue;
                        }

                        string[] cells = line.Split('\t');
                        if (languages == null)
                        {
                            // The header: "Key", then one language name per column.
                            languages = cells;
                            for (int column = 1; column < languages.Length; column++)
                            {
                                result[languages[column]] = new Dictionary<string, string>();
                            }
                            continue;
                        }

                        for (int column = 1; column < cells.Length && column < languages.Length; column++)
                        {
                            if (cells[column].Length > 0)
                            {
                                result[languages[column]][cells[0]] = cells[column];
                            }
                        }
                    }
                }
            }
            return result;
        }
    }
}
