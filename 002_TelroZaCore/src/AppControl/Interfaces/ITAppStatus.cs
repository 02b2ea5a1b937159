/*
 * Extends IAppStatus with test-session status: RegNo, test type, user text, color theme and page
 * flags; RBTMode and VehicleSelected are get-only.
 */
using TelroZa.Core.Communication;
using TelroZa.Core.Communication.Interfaces;

namespace TelroZa.Core.AppControl.Interfaces
{
    public interface ITAppStatus : IAppStatus
    {
        int InfoHeight { get; set; }
        bool IRCommandSent { get; set; }

        string RegNo { get; set; }
        string TestType { get; set; }
        /// <summary>
        /// A string here, while ITAppControl.UserLoggedIn is a bool.
        /// </summary>
        string UserLoggedIn { get; set; }
        ITColorTheme ColorTheme { get; set; }
        bool IsRootPage { get; set; }
        bool RBTMode { get; }
        bool VehicleSelected { get; }
    }
}
