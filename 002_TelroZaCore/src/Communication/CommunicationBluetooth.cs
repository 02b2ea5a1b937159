/*
 * A communication channel over a Bluetooth connection, which is handed to the base class and
 * exposed again as IBluetooth by casting Connection.
 */
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.ViewModels.Interfaces;

namespace TelroZa.Core.Communication
{
    public class CommunicationBluetooth : CommunicationBase
    {
        public CommunicationBluetooth(IBluetooth _connection, IViewModelBase model) : base(_connection, model)
        {
        }

        public IBluetooth BluetoothConnection => (IBluetooth) Connection;
    }
}
