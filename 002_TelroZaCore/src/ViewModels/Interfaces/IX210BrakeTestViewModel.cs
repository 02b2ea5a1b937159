/*
 * Brake test contract that carries both X010 and X200 realtime data.
 */
using TelroZa.Core.InspectionTest.Braketest;

namespace TelroZa.Core.ViewModels.Interfaces
{
    public interface IX210BrakeTestViewModel : IBrakeTestViewModel
    {
        X010RealtimeBase X010RTBase { get; set; }
        X200RealtimeBase X200RTBase { get; set; }
    }
}
