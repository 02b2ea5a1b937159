namespace TelroZa.Core.Services.Interfaces
{
    /// <summary>
    /// Notifies when the software keyboard is shown or hidden.
    /// </summary>
    public interface ISoftwareKeyboardService
    {
        /// <summary>
        /// Both events use the same handler signature; SoftwareKeyboardEventArgs carries the
        /// details.
        /// </summary>
        event SoftwareKeyboardEventHandler Hide;
        event SoftwareKeyboardEventHandler Show;
    }
}
