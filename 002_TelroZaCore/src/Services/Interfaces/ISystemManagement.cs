/*
 * Declares app-level platform operations: closing the app, choosing a colour theme, and checking
 * permissions and whether Bluetooth is enabled.
 */
namespace TelroZa.Core.Services.Interfaces
{
    public enum ColorThemeChoice
    {
        System,
        Light, 
        Dark
    }
    public interface ISystemManagement
    {
        void CloseApp();
        /// <summary>
        /// With no argument the theme choice is System.
        /// </summary>
        void SetAppTheme(ColorThemeChoice themeChoice = ColorThemeChoice.System);
        void CheckAppPermissions();
        bool BluetoothPermissionsGranted();
        bool BluetoothResourceEnabled();
    }
}
