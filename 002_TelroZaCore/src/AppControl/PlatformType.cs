/*
 * Platform the core runs on, read through ITAppControl.Platform.
 */
namespace TelroZa.Core.AppControl
{
    public enum PlatformType
    {
        Portable,
        WinTablet,
        WinPhone,
        Windows,
        Android,
        iOS
    }
}
