/*
 * Brake test contract that adds X010 realtime data to IBrakeTestViewModel.
 */
using TelroZa.Core.InspectionTest.Braketest;

namespace TelroZa.Core.ViewModels.Interfaces
{
    public interface IX010BrakeTestViewModel : IBrakeTestViewModel
    {
        X010RealtimeBase X010RTBase { get; set; }
    }
}
