using TelroZa.Core.Models;

namespace TelroZa.Core.AppControl
{
    /// <summary>
    /// This is a list of CORE callbacks available to PDAx60 and RBT 
    /// </summary>
    public interface ICoreControl
    {
        #region Properties
        /// <summary>
        /// Read-only here; ITAppControl exposes a settable CurrentOperator.
        /// </summary>
        Operator Operator { get; }
        bool RBTMode { get; }
        #endregion
    }
}
