using System;
using System.Threading.Tasks;
using TelroZa.Core.Models;
using TelroZa.Core.Services.Interfaces;

namespace TelroZa.Core.Communication
{
    /// <summary>
    /// Writes every packet sent or received to the communication log table.
    /// </summary>
    public class CommunicationLog
    {
        private readonly IDataService dataService;

        public CommunicationLog(IDataService dataService)
        {
            this.dataService = dataService;
        }

        /// <summary>
        /// One entry: the system (station system number or device name), the packet type, the
        /// link, the direction, the raw bytes and an error text.
        /// </summary>
        public async Task Add(string systemType, int typeOfPack, ConnectionProtocol protocol, CommunicationDirection direction, byte[] data, string errorMessage = null)
        {
            CommLogEntry entry = new CommLogEntry
            {
                LogDateTime = DateTime.Now,
                LogType = 0,
                Equipment = systemType,
                Protocol = protocol,
                Direction = direction,
                Command = typeOfPack,
                RawData = data,
                Text = errorMessage
            };
            await dataService.AddCommLogEntry(entry);
        }
    }
}
