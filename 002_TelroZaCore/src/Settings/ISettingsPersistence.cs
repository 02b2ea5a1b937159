/*
 * Declares storage for TSetting objects: saving, loading and removing single settings, writing
 * everything with Save, and creating, listing and restoring named backups.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TelroZa.Core.Settings
{
    public interface ISettingsPersistence
    {
        void SaveSetting(TSetting aSetting);
        void RemoveSetting(string key);
        IEnumerable<string> BackupList();
        Task Save();
        void LoadSetting(TSetting aSetting);
        bool RestoreSettingsFromBackup(string settingsName);
        void CreateBackup();
    }

}
