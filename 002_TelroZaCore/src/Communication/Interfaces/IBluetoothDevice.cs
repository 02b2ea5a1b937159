/*
 * A Bluetooth device that can connect and write text or raw bytes.
 */
using System.Threading.Tasks;

namespace TelroZa.Core.Communication.Interfaces
{
    public interface IBluetoothDevice : IBaseBluetoothDevice
    {
        Task Connect();

        Task Write(string message);

        Task Write(byte[] bytes);
    }
}
