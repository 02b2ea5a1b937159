using SQLite;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// One piece of test equipment of the station, received with the Equipment message. GUIDType
    /// refers to its EquipmentType; EquipmentNo is the number after the '-' in its Bluetooth name.
    /// </summary>
    public class Equipment : ITransferable
    {
        [PrimaryKey]
        public string GUID { get; set; }

        public string GUIDType { get; set; }

        public short EquipmentNo { get; set; }

        public string SerialNo { get; set; }

        public void Load(FieldValueExtractor oExtractor)
        {
            // Record layout, in stream order: GUID and type GUID as strings with a one-byte length,
            // the equipment number as a two-byte integer, then the serial number as a string.
            GUID = oExtractor.ExtractString(false);
            GUIDType = oExtractor.ExtractString(false);
            EquipmentNo = (short)oExtractor.ExtractInt(2);
            SerialNo = oExtractor.ExtractString(false);
        }
    }
}
