using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TelroZa.Core.Settings;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// The OBFCM adapter licence lock: the adapter's serial carries a lock number, and the adapter
    /// may be used only when one of the key pairs kept from the settings has that number as its key.
    /// </summary>
    public class LicenseValidation
    {
        private IEnumerable<SerialNoKeyPair> keys = new List<SerialNoKeyPair>();
        private int? lockNumber;

        /// <summary>
        /// The check is always on; no setting switches it off.
        /// </summary>
        public bool IsActive => true;

        /// <summary>
        /// Keeps the collection itself, so pairs the settings load later are seen too.
        /// </summary>
        public void SetKeys(ObservableCollection<SerialNoKeyPair> serialNoKeyPairs)
        {
            keys = serialNoKeyPairs ?? (IEnumerable<SerialNoKeyPair>)new List<SerialNoKeyPair>();
        }

        /// <summary>
        /// The lock number taken from the connected adapter's serial.
        /// </summary>
        public void SetLock(int lockKey)
        {
            lockNumber = lockKey;
        }

        /// <summary>
        /// True only when a lock has been set and a kept pair's key equals it.
        /// </summary>
        public bool IsValid()
        {
            if (lockNumber == null)
            {
                return false;
            }
            return keys.ToList().Any(pair => pair != null && pair.Key == lockNumber.Value);
        }
    }
}
