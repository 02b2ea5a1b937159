namespace TelroZa.Core.ViewModels.Interfaces
{
    /// <summary>
    /// The headlight test steps. Each is resolved to the one shared HeadlightViewModel, so a step
    /// adds nothing to IHeadlightViewModel; the separate names let a page ask for its own step.
    /// </summary>
    public interface IHeadlightSpecViewModel : IHeadlightViewModel
    {
    }

    public interface IHeadlightAngleViewModel : IHeadlightViewModel
    {
    }

    public interface IHeadlightIntensityViewModel : IHeadlightViewModel
    {
    }

    public interface IHeadlightResultViewModel : IHeadlightViewModel
    {
    }
}
