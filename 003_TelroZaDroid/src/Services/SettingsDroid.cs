using Android.Content;
using TelroZa.Core.Services.Interfaces;
using AndroidApp = Android.App.Application;

namespace TelroZa.Droid.Services
{
    /// <summary>
    /// The settings store: string values in the app's default shared preferences
    /// (PACKAGE_preferences), written at once, so they outlive the app.
    /// </summary>
    public class SettingsDroid : ISettings
    {
        readonly ISharedPreferences preferences;

        public SettingsDroid()
        {
            preferences = AndroidApp.Context.GetSharedPreferences(AndroidApp.Context.PackageName + "_preferences", FileCreationMode.Private);
        }

        public string GetValueOrDefault(string key, string defaultValue = default)
        {
            return preferences.GetString(key, defaultValue);
        }

        /// <summary>
        /// False when the value could not be written.
        /// </summary>
        public bool AddOrUpdateValue(string key, string value)
        {
            return preferences.Edit().PutString(key, value).Commit();
        }

        public void Remove(string key)
        {
            preferences.Edit().Remove(key).Commit();
        }
    }
}
