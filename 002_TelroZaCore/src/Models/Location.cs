using SQLite;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// A location group (where on the vehicle) of the visual database. A group with SKABELONITEMS
    /// is offered through its LocationItems instead of by itself.
    /// </summary>
    [Table("LOCATION")]
    public class Location
    {
        [PrimaryKey]
        public int UNIQUEID { get; set; }

        public string DESCRIPTION { get; set; }

        public string SKABELONITEMS { get; set; }
    }

    /// <summary>
    /// A location inside a location group; the id counts within its group.
    /// </summary>
    [Table("LOCATIONITEM")]
    public class LocationItem
    {
        public int LocationGroupId { get; set; }

        public int LocationItemId { get; set; }

        public string Name { get; set; }
    }
}
