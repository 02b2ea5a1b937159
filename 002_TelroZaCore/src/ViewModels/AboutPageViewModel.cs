namespace TelroZa.Core.ViewModels
{
    /// <summary>
    /// The about page.
    /// </summary>
    public class AboutPageViewModel : ViewModelBase
    {
        protected override string GetPageTitle() => "_About";
    }
}
