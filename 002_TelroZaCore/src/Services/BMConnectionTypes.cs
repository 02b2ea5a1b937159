using System.Diagnostics.CodeAnalysis;

namespace TelroZa.Core.Services
{

    /// <summary>
    /// Enumeration static variable containing the types of Bluetooth connections
    /// that are available.
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles")]
    public enum BMConnectionTypes
    {
        /// <summary>
        /// First member, so TelroZa is the default value and matches the default connectionType
        /// of IDataService.Table.
        /// </summary>
        TelroZa,
        Visual
    };
}
