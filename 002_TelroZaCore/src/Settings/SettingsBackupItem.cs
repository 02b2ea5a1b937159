namespace TelroZa.Core.Settings
{
    /// <summary>
    /// Names one settings backup made by TSettings.CreateBackup.
    /// </summary>
    public class SettingsBackupItem
    {
        public string BackupName { get; set; }
    }
}
