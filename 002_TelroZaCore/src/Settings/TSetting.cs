namespace TelroZa.Core.Settings
{
    /// <summary>
    /// One free key/value setting handed to ISettingsPersistence.SaveSetting and LoadSetting.
    /// </summary>
    public class TSetting
    {
        public string Key { get; }

        /// <summary>
        /// LoadSetting leaves the value as it is when the key has never been saved, so the value
        /// given to the constructor acts as the default.
        /// </summary>
        public string Value { get; set; }

        public TSetting(string key, string value = null)
        {
            Key = key;
            Value = value;
        }
    }
}
