/*
 * Wraps a connection and view model via CommunicationBase for OBD communication, adding no
 * behaviour.
 */
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.ViewModels.Interfaces;

namespace TelroZa.Core.Communication.OBD
{
    public class CommOBD : Communication.CommunicationBase
    {
        public CommOBD(IConnectionBase connection, IViewModelBase model)
            : base(connection, model)
        {
        }
    }
}
