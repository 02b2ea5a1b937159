/*
 * Base for gas analyser protocols. GasViewModel casts Model and is null when Model is not an
 * IGasViewModel.
 */
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.ViewModels.Interfaces;

namespace TelroZa.Core.Communication
{
    public class CommGas : CommunicationBase
    {
        public CommGas(IConnectionBase connection, IViewModelBase model) : base(connection, model) { }

        public IGasViewModel GasViewModel => Model as IGasViewModel;
    }
}
