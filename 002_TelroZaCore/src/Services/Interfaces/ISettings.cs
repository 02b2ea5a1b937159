namespace TelroZa.Core.Services.Interfaces
{
    /// <summary>
    /// Interface for Settings. Used to define methods that exist on all supported platforms (Xamarin, Maui...).
    /// </summary>
    public interface ISettings
    {
        /// <summary>
        /// Gets or sets string value or the default if not found.
        /// </summary>
        string GetValueOrDefault(string key, string defaultValue = default);

        /// <summary>
        /// Adds or updates string value.
        /// </summary>
        bool AddOrUpdateValue(string key, string value);

        /// <summary>
        /// Removes a value from NSUserDefaults
        /// </summary>
        /// <param name="key">Key name to save</param>
        void Remove(string key);
    }
}
