using TelroZa.Core.Services.Interfaces;

namespace TelroZa.Droid.Services
{
    /// <summary>
    /// The Android side of IPrintService, which declares nothing yet.
    /// </summary>
    public class PrintServiceDroid : IPrintService
    {
    }
}
