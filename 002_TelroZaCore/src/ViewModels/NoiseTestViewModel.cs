using TelroZa.Core.AppControl;
using TelroZa.Core.Communication;
using TelroZa.Core.Models;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.ViewModels.Interfaces;
using System;
using System.Text;
using System.Threading.Tasks;

namespace TelroZa.Core.ViewModels
{
    /// <summary>
    /// Noise test: records that the current vehicle's noise test was done, stores it and sends it
    /// to the station as a noise log.
    /// </summary>
    public class NoiseTestViewModel : ViewModelBase, INoiseViewModel
    {
        private readonly IDataService dataService;
        private DateTime startTime = DateTime.Now;

        public NoiseTestViewModel(IDataService dataService)
        {
            this.dataService = dataService;
            PageTitle = "_NoiseTest";
        }

        public bool HasChanges => IsChanged;

        /// <summary>
        /// The test starts when its page is opened.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();
            if (LastAction == NavigatorAction.push)
            {
                startTime = DateTime.Now;
            }
        }

        /// <summary>
        /// The header the other test results carry: test GUID, user GUID, unit GUID (none), then
        /// start, end and elapsed time as Delphi times.
        /// </summary>
        public Task<string> PrepareForSending()
        {
            var now = DateTime.Now;
            var sb = new StringBuilder();
            sb.Append(CoreControl.appControl.CurrentTest.GUID);
            sb.Append(MyVar.UserGuid);
            sb.Append(MyVar.EmptyGuid);
            sb.Append(StringLib.ConvertToDelphiTime(startTime));
            sb.Append(StringLib.ConvertToDelphiTime(now));
            sb.Append(StringLib.ConvertToDelphiTime(now.Subtract(startTime)));
            return Task.FromResult(sb.ToString());
        }

        public async Task SaveNoisesTest()
        {
            await dataService.AddNoiseAsync(new Noise { TestGUID = CoreControl.appControl.CurrentTest.GUID });

            var data = await PrepareForSending();
            var udp = CoreControl.appControl.UDP;
            if (udp != null)
            {
                await udp.Send(1, CommSend.NOISE_LOG, data, true);
            }
            IsChanged = false;
            OnPropertyChanged(nameof(HasChanges));
        }
    }
}
