/*
 * Contract that exposes the current test as a read-only TCurrentTest.
 */
using TelroZa.Core.InspectionTest;

namespace TelroZa.Core.ViewModels.Interfaces
{
    public interface ITestViewModel : IViewModelBase
    {
        TCurrentTest Test { get; }
    }
}
