namespace TelroZa.Core.Models
{
    /// <summary>
    /// Tread depth limits of one vehicle class, as the station sends them with the tyre scan
    /// settings. A depth above the warning limit is good, above the legal limit a warning, and
    /// at or below the legal limit a fail; the winter limits apply only to winter tyres where the
    /// class allows them.
    /// </summary>
    public class TyreTreadWearClass
    {
        public bool WinterTirePossible { get; set; }
        public double SummerLegalLimit { get; set; }
        public double SummerWarningLimit { get; set; }
        public double WinterLegalLimit { get; set; }
        public double WinterWarningLimit { get; set; }
    }
}
