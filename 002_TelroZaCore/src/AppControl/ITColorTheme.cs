/*
 * Color theme contract whose implementer loads its theme from TSettingsAppearance settings.
 */
using TelroZa.Core.Settings;

namespace TelroZa.Core.AppControl
{
    public interface ITColorTheme
    {

        void LoadColorTheme(TSettingsAppearance settings);

    }
}
