/*
 * Extends the station settings with read-only OBFCM options: save and share button visibility,
 * mail recipients, test or live endpoint choice, an authorization key and a debug flag.
 */
using System.Collections.ObjectModel;

namespace TelroZa.Core.Settings
{
    public interface IOBFCMSettings: IStationSettings
    {
        bool ShowObfcmSaveButton { get; }
        bool ShowObfcmShareButton { get; }
        string ObfcmEMailTo { get; }
        string ObfcmEMailCC { get; }
        string OBDAuthorizationKey { get; }
        bool DebugModeActive { get; }
        bool UseTestEndpoint { get; }
        bool DisplaySaveWarning { get; }
        string SynsdataTestEndpoint { get; }
        string SynsdataEndpoint { get; }

        /// <summary>
        /// An ObservableCollection, so bound views are notified when pairs are added or removed.
        /// </summary>
        ObservableCollection<SerialNoKeyPair> SerialNoKeyPairs { get; }
    }
}
