namespace TelroZa.Core.Models
{
    /// <summary>
    /// One recorded packet of a tester, stored in the log database so that demo mode can replay it.
    /// The packets of one equipment and packet type are read in PacketNo order.
    /// </summary>
    public class DemoCommPacket
    {
        public string EquipmentName { get; set; }

        public int PacketTypeID { get; set; }

        public byte PacketNo { get; set; }

        public byte[] PacketBody { get; set; }
    }
}
