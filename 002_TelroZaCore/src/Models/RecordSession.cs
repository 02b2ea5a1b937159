using System;
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// A recorded brake tester session of the test recorder: its start time and name, and the
    /// packets (Data) received during it. The packets are stored as RecordedData rows that point
    /// back at the session; they are read with the session's children.
    /// </summary>
    public class RecordSession
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string Name { get; set; }

        public DateTime StartTime { get; set; }

        [OneToMany]
        public List<RecordedData> Data { get; set; } = new List<RecordedData>();

        /// <summary>
        /// True while the session is being renamed on screen; not stored.
        /// </summary>
        [Ignore]
        public bool EditMode { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// One packet of a recorded session, numbered from 0 in the order it was received.
    /// </summary>
    public class RecordedData
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [ForeignKey(typeof(RecordSession)), Indexed]
        public int RecordSessionId { get; set; }

        public int SequenceNo { get; set; }

        public byte[] Data { get; set; }
    }
}
