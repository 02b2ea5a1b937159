using SQLite;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// The picture taken for a visual inspection fault; one per fault GUID. It is kept while its
    /// test is still in the queue.
    /// </summary>
    public class Photo
    {
        [PrimaryKey]
        public string FaultGuid { get; set; }

        public string TestGuid { get; set; }

        public byte[] FaultImage { get; set; }
    }
}
