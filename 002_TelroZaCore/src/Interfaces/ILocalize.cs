using System.Globalization;

namespace TelroZa.Core.Interfaces
{
    /// <summary>
    /// Supplies the culture currently in use, as a CultureInfo.
    /// </summary>
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
    }
}
