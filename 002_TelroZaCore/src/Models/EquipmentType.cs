using SQLite;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// A kind of test equipment, received with the Equipment_Types message. BluetoothID is the part
    /// of a tester's Bluetooth name that identifies the kind.
    /// </summary>
    public class EquipmentType : ITransferable
    {
        [PrimaryKey]
        public string GUID { get; set; }

        public string BluetoothID { get; set; }

        public void Load(FieldValueExtractor oExtractor)
        {
            // Record layout, in stream order: GUID, then the Bluetooth ID, each a string with a
            // one-byte length.
            GUID = oExtractor.ExtractString(false);
            BluetoothID = oExtractor.ExtractString(false);
        }
    }
}
