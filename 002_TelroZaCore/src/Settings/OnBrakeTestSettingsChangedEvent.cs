/*
 * Declares a settings-change callback whose flag tells whether the selected tester changed too.
 */
namespace TelroZa.Core.Settings
{
    public delegate void OnBrakeTestSettingsChangedEvent(bool selectedTesterChanged);
}
