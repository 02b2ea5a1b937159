/*
 * Has the same members as IX200BrakeTestViewModel but is declared as a separate interface type.
 */
using TelroZa.Core.InspectionTest.Braketest;

namespace TelroZa.Core.ViewModels.Interfaces
{
    public interface IX200BrakeTestViewModel2 : IBrakeTestViewModel
    {
        X200RealtimeBase X200RTBase { get; set; }
        bool VisibleDisplay1 { get; }
        bool VisibleDisplay2 { get; }
    }
}
