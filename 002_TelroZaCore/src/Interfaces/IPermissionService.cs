using System.Threading.Tasks;

namespace TelroZa.Core.Interfaces
{
    /// <summary>
    /// Checks and requests permissions, and each async call reports its outcome as a bool.
    /// PermissionsAlert takes a resource name.
    /// </summary>
    public interface IPermissionService
    {
        Task<bool> CheckAndRequestPermissions();

        Task<bool> CheckAndRequestCameraPermissions();

        Task<bool> CheckAndRequestNearByPermissions();

        void PermissionsAlert(string resourceName);
    }
}
