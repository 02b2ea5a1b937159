using System;
using SQLite;
using TelroZa.Core.Communication;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// One entry of the communication log: when, which equipment, over which connection, in which
    /// direction, the packet's command number and raw bytes, and a text (an error, or the version
    /// of an app version entry). Entries older than a cut-off time are deleted by LogTime.
    /// </summary>
    [Table("COMMUNICATIONLOG")]
    public class CommLogEntry : ILog
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [Column("LogTime")]
        public DateTime LogDateTime { get; set; }

        /// <summary>
        /// -1 marks an app version entry, whose Text holds the version; 0 is a packet.
        /// </summary>
        public int LogType { get; set; }

        /// <summary>
        /// The equipment or system the packet went to or came from, e.g. "X010" or a tester's
        /// Bluetooth name.
        /// </summary>
        public string Equipment { get; set; }

        public ConnectionProtocol Protocol { get; set; }

        public CommunicationDirection Direction { get; set; }

        /// <summary>
        /// The packet type (message or command number).
        /// </summary>
        public int Command { get; set; }

        public byte[] RawData { get; set; }

        public string Text { get; set; }

        [Ignore]
        public bool IsDirectionOut => Direction == CommunicationDirection.Out;

        [Ignore]
        public string LogTimeOnly => LogDateTime.ToString("HH:mm:ss.fff");

        [Ignore]
        public string LogDateOnly => LogDateTime.ToString("yyyy-MM-dd");

        /// <summary>
        /// The time for an entry of today, the date for an older one.
        /// </summary>
        [Ignore]
        public string LogDateOrTime => LogDateTime.Date == DateTime.Today ? LogTimeOnly : LogDateOnly;

        /// <summary>
        /// The bytes as hex pairs joined by '-', e.g. "10-02-01".
        /// </summary>
        [Ignore]
        public string AsHex => RawData == null ? string.Empty : BitConverter.ToString(RawData);

        /// <summary>
        /// Each byte as the character of the same code (0-255), as the packets are built.
        /// </summary>
        [Ignore]
        public string RawDataAsString => RawData == null ? string.Empty : RawData.ByteArrayToString();

        [Ignore]
        public int DataSize => RawData == null ? 0 : RawData.Length;
    }
}
