/*
 * Declares a timer callback that takes state, and a user-message callback.
 */
namespace TelroZa.Core.Helpers
{
    public delegate void TimerCallback(object state);

    public delegate void OnUserMessageEvent(UserControlAvailability ControlAccess, string Message);
}
