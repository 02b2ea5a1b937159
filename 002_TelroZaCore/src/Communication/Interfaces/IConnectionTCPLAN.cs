/*
 * Adds a connect by server name and port to the Bluetooth contract.
 */
using System.Threading.Tasks;

namespace TelroZa.Core.Communication.Interfaces
{
    public interface IConnectionTCPLAN : IBluetooth
    {
        Task<bool> Connect(string server, int port);
    }
}
