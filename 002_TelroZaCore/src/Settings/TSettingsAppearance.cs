namespace TelroZa.Core.Settings
{
    /// <summary>
    /// The appearance part of the settings that ITColorTheme.LoadColorTheme is given.
    /// </summary>
    public class TSettingsAppearance
    {
    }
}
