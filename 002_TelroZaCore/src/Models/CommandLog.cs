/*
 * Maps one row of the COMMANDLOG SQLite table; none of its properties is marked as a primary key.
 */
using SQLite;
using System;

namespace TelroZa.Core.Models
{
    [Table("COMMANDLOG")]
    public class CommandLog
    {
        public DateTime TIME { get; set; }
        public string USER { get; set; }
        public string REQNO { get; set; }
        public int COMMAND { get; set; }
        public string NOTE { get; set; }
    }
}
