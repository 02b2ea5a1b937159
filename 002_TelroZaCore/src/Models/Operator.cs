using SQLite;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// A user of the station, received with the Users message and stored in the TelroZa database.
    /// Shown by its initials.
    /// </summary>
    public class Operator : ITransferable
    {
        public Operator()
        {
        }

        /// <summary>
        /// An operator that exists only in the app (demo and stand-alone mode): it has no Guid.
        /// </summary>
        public Operator(string name)
        {
            Initials = name;
        }

        [PrimaryKey]
        public string Guid { get; set; }

        /// <summary>
        /// The user number as the station sends it (text).
        /// </summary>
        public string UserNo { get; set; }

        public string Initials { get; set; }

        public string UserPassword { get; set; }

        /// <summary>
        /// Set from the admin initials in the settings; saved with the user list.
        /// </summary>
        public bool IsAdm { get; set; }

        /// <summary>
        /// An operator without a password logs in without one.
        /// </summary>
        [Ignore]
        public bool HasPassword => !string.IsNullOrEmpty(UserPassword);

        /// <summary>
        /// The user number as a number for sorting; a user number that is no number gives 0.
        /// </summary>
        [Ignore]
        public int UserNoAsInt
        {
            get
            {
                int no;
                return int.TryParse(UserNo, out no) ? no : 0;
            }
        }

        public override string ToString()
        {
            return Initials;
        }

        public void Load(FieldValueExtractor oExtractor)
        {
            // Record layout, in stream order: Guid, user number, initials, password, each a string
            // with a one-byte length.
            Guid = oExtractor.ExtractString(false);
            UserNo = oExtractor.ExtractString(false);
            Initials = oExtractor.ExtractString(false);
            UserPassword = oExtractor.ExtractString(false);
        }
    }
}
