namespace TelroZa.Core.Communication
{
    /// <summary>
    /// A brake tester that answered a LAN scan: its address and serial number.
    /// </summary>
    public class TesterIdentification
    {
        public string IP { get; set; }

        public uint SRNo { get; set; }

        public TesterIdentification()
        {
        }

        public TesterIdentification(TesterIdentification other)
        {
            Update(other);
        }

        /// <summary>
        /// Takes over the values of a newer answer from the same tester.
        /// </summary>
        public void Update(TesterIdentification other)
        {
            IP = other.IP;
            SRNo = other.SRNo;
        }

        public override string ToString()
        {
            return $"{SRNo} ({IP})";
        }
    }
}
