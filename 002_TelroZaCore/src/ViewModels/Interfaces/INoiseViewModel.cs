/*
 * Noise test contract with change tracking, a send preparation that yields a string, and saving.
 */
using System.Threading.Tasks;

namespace TelroZa.Core.ViewModels.Interfaces
{
    public interface INoiseViewModel : IViewModelBase
    {
        bool HasChanges { get; }
        Task<string> PrepareForSending();
        Task SaveNoisesTest();
    }
}
