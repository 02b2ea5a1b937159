namespace TelroZa.Core.Settings
{
    /// <summary>
    /// Station identity values printed on reports.
    /// </summary>
    public interface IStationSettings
    {
        string StationCity { get; }
        string StationAddress { get; }
        string StationVAT { get; }
        /// <summary>
        /// Load data into the settings.
        /// </summary>
        void Load();
        /// <summary>
        /// Save settings.
        /// </summary>
        void Save();
    }
}
