namespace TelroZa.Core.ViewModels.Interfaces
{
    /// <summary>
    /// The screen on which a test of the selected vehicle is chosen. MainPageViewModel serves it.
    /// </summary>
    public interface ITestSelectionPageViewModel : IViewModel
    {
    }
}
