using System.ComponentModel;
using System.Threading.Tasks;

namespace TelroZa.Core.ViewModels.Interfaces
{
    public interface IEmissionViewModel : IViewModelBase, IViewModel, INotifyPropertyChanged
    {
        // Text in the guide box. This one may append several lines rf GuidetextRaw
        public string GuideText { get; set; }
        /// <summary>
        /// Plain guide text before the lines GuideText appends.
        /// </summary>
        public string GuideTextRaw { get; set; }
        public string Button1Text { get; set; }
        public string Button2Text { get; set; }
        public string Button3Text { get; set; }
        public string Button4Text { get; set; }
        // Panel for the emission testing shown when the test is running.
        public bool IsButtonPanelVisible { get; set; }

        /// <summary>
        /// Awaitable so the caller knows when the tester has started or stopped.
        /// </summary>
        public Task StartTest();
        public Task CancelTest();
        /// <summary>
        /// Synchronous, unlike StartTest and CancelTest.
        /// </summary>
        public void Save();
    }
}
