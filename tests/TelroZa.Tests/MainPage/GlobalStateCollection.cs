using Xunit;

namespace TelroZa.Tests.MainPage
{
    /// <summary>
    /// These tests set the process-wide CoreControl.appControl and service locator, so they run
    /// on their own, after the parallel collections.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class GlobalStateCollection
    {
        public const string Name = "MainPage global state";
    }
}
