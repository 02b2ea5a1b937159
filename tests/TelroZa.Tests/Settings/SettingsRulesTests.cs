/*
 * Tests TSettings over an in-memory store: how backups are named, listed and restored, what
 * ClearSettings resets and keeps, and how LanguageManager translates keys.
 */
using System;
using System.Globalization;
using System.Linq;
using TelroZa.Core.Enums;
using TelroZa.Core.Helpers;
using TelroZa.Core.Settings;
using Xunit;

namespace TelroZa.Tests.Settings
{
    public class SettingsRulesTests
    {
        [Fact]
        public void ABackupIsNamedByTheSecondItWasMadeAndAnUnknownNameRestoresNothing()
        {
            var store = new MemorySettings();
            var settings = new TSettings(store);
            settings.LaneName = "Lane A";
            // Taken one second early because the backup name keeps only whole seconds. At
            // 10:00:00.700 the name reads 10:00:00, which is earlier than now but still after
            // 09:59:59.700.
            DateTime before = DateTime.Now.AddSeconds(-1);

            settings.CreateBackup();

            string name = settings.BackupItem.BackupName;
            DateTime made = DateTime.ParseExact(name, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            Assert.InRange(made, before, DateTime.Now);
            Assert.Equal(new[] { name }, settings.BackupList());
            // The backup is stored in the same store under "SettingsBackup:" followed by its name.
            Assert.Contains("Lane A", store.GetValueOrDefault("SettingsBackup:" + name));
            // A new start selects the newest backup for Restore.
            Assert.Equal(name, new TSettings(store).BackupItem.BackupName);

            settings.LaneName = "Lane B";
            // An unknown name and a null name both return false and leave the current value
            // untouched.
            Assert.False(settings.RestoreSettingsFromBackup("1999-01-01 00:00:00"));
            Assert.False(settings.RestoreSettingsFromBackup(null));
            Assert.Equal("Lane B", settings.LaneName);
        }

        [Fact]
        public void ClearingPutsTheDefaultsBackAndKeepsTheBackups()
        {
            var settings = new TSettings(new MemorySettings());
            settings.SetupFromPC = false;
            settings.UDPSendNum = 7;
            settings.LaneIP = "lane-pc";
            settings.VIShowComments = false;
            settings.ScannerType = TyreScannerType.InGround;
            settings.SerialNoKeyPairs.Add(new SerialNoKeyPair { SerialNo = "TEST-1", Key = 1 });
            settings.SaveOBD();
            // Saved by key; after the clear, LoadSetting leaves the default passed in, which shows
            // the key was removed.
            settings.SaveSetting(new TSetting("SharePdfTo", "someone@example.org"));
            settings.Save();
            settings.CreateBackup();

            settings.ClearSettings();

            // The reset asks the station for the set-up; run 0 is for Done packets; no address is built in.
            Assert.True(settings.SetupFromPC);
            Assert.Equal(1u, settings.UDPSendNum);
            Assert.Equal(string.Empty, settings.LaneIP);
            Assert.True(settings.VIShowComments);
            Assert.Equal(TyreScannerType.ManualEntry, settings.ScannerType);
            Assert.Empty(settings.SerialNoKeyPairs);
            var share = new TSetting("SharePdfTo", "default");
            settings.LoadSetting(share);
            Assert.Equal("default", share.Value);
            // Clearing keeps the backup made before it.
            Assert.Single(settings.BackupList());
        }

        [Fact]
        public void KeysAreTranslatedWordByWord_AndAnUnknownKeyComesBackWithoutItsUnderscore()
        {
            // Each underscored word is translated on its own; an unknown key comes back without
            // its underscore, or as the default when one is given.
            Assert.Equal("Gem", LanguageManager.Translate("_Save"));
            Assert.Equal("Afslut Fejl!", LanguageManager.Translate("_Exit _Fault!"));
            Assert.Equal("NoSuchKey", LanguageManager.Translate("_NoSuchKey"));
            Assert.Equal("Standard", LanguageManager.Translate("_NoSuchKey", "Standard"));
        }
    }
}
