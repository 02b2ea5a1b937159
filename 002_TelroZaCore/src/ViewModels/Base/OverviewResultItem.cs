namespace TelroZa.Core.ViewModels.Base
{
    /// <summary>
    /// One line of the results overview.
    /// </summary>
    public class OverviewResultItem
    {
    }
}
