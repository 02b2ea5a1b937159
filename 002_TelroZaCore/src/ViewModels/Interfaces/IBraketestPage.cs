namespace TelroZa.Core.ViewModels.Interfaces
{
    /// <summary>
    /// Types of views on the brake test main window.
    /// </summary>
    public enum BraketestPanelType
    {
        /// <summary>
        /// Members are lowercase and their order sets the underlying values; renaming or reordering
        /// them changes the stored or compared numbers.
        /// </summary>
        remote,
        input,
        display,
        chart,
        sideslip,
        suspension,
        quick,
        weightdisplay,
        /// <summary>
        /// Placeholder used when no active view(For example if the user is entering text).
        /// </summary>
        NA
    }

    public interface IBraketestPage
    {
        BraketestPanelType PageType { get; }
    }
}
