namespace TelroZa.Core.Helpers
{
    /// <summary>
    /// The languages the shipped language file has a column for; the names are the column
    /// headers and the values LanguageManager.GetLanguageName holds.
    /// </summary>
    public enum Language
    {
        Danish,
        English
    }
}
