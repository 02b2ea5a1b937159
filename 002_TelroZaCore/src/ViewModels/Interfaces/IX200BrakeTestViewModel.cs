/*
 * Brake test contract that adds X200 realtime data and two display visibility flags.
 */
using TelroZa.Core.InspectionTest.Braketest;

namespace TelroZa.Core.ViewModels.Interfaces
{
    public interface IX200BrakeTestViewModel : IBrakeTestViewModel
    {
        X200RealtimeBase X200RTBase { get; set; }
        bool VisibleDisplay1 { get; }
        bool VisibleDisplay2 { get; }
    }
}
