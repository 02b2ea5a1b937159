/*
 * Exposes label texts for a headlight test view, one LightRecord per lamp for each side of the
 * low, high, fog and second high beams, and halogen flags and height selections per beam type. It
 * also offers start, stop, save, clear and send-preparation operations, with HasChanges reporting
 * unsaved edits.
 */
#region --- Using ---
using TelroZa.Core.Communication;
using TelroZa.Core.Models;
using TelroZa.Core.Services;
using TelroZa.Core.Services.Interfaces;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
#endregion
namespace TelroZa.Core.ViewModels.Interfaces
{
    public interface IHeadlightViewModel : ITestViewModel, IViewModelBase, IViewModel, INotifyPropertyChanged
    {
        string AngleText { get; }
        ICommand CancelCommand { get; }
        string CancelText { get; }
        string FailText { get; }
        string FogBeamText { get; }
        bool HasChanges { get; }
        string HeightText { get; }
        string HighBeamText { get; }
        string IntensityText { get; }
        string LeftText { get; }
        string LowBeamText { get; }
        string OrdinaryHalogen { get; }
        string PassText { get; }
        string ResultText { get; }
        string RightText { get; }
        ICommand SaveAndExitCommand { get; }
        string SaveText { get; }
        string SecondaryBeamText { get; }

        Task<string> PrepareForSending();

        // Used to show/hide Height column
        bool IsHeightVisible { get; }

        /// <summary>
        /// Eight records in total, a left and a right for each of the four beam types.
        /// </summary>
        LightRecord LowBeamLeft { get; }
        LightRecord LowBeamRight { get; }
        LightRecord HighBeamRight { get; }
        LightRecord HighBeamLeft { get; }
        LightRecord FogLeft { get; }
        LightRecord FogRight { get; }
        LightRecord SecondHighLeft { get; }
        LightRecord SecondHighRight { get; }

        /// <summary>
        /// One halogen flag per beam type, so the left and right records of a beam share it.
        /// </summary>
        bool IsHalogenFog { get; }

        bool IsHalogenHigh { get; }

        bool IsHalogenLow { get; }

        bool IsHalogenSecondHigh { get; }

        /// <summary>
        /// One height index per beam type, likewise shared by both sides.
        /// </summary>
        int SelectedIndexHeightFog { get; }

        int SelectedIndexHeightHigh { get; }

        int SelectedIndexHeightLow { get; }

        int SelectedIndexHeightSecondHigh { get; }

        /// <summary>
        /// StartTest, StopTest and SaveHeadlightTest are async, while Clear runs synchronously.
        /// </summary>
        Task StartTest();
        Task StopTest();
        Task SaveHeadlightTest();
        void Clear();
    }
}
