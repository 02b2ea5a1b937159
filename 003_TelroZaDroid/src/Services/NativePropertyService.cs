using TelroZa.Core.Services.Interfaces;

namespace TelroZa.Droid.Services
{
    /// <summary>
    /// The Android side of INativePropertyService, which declares nothing yet.
    /// </summary>
    public class NativePropertyService : INativePropertyService
    {
    }
}
