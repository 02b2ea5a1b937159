/*
 * A headlight view model that only supplies its own fixed page title; everything else comes from
 * the base class.
 */
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Interfaces;
using TelroZa.Core.Services.Interfaces;

namespace TelroZa.Core.ViewModels.HeadlightTest
{
	public class HeadlightIntensityViewModel : HeadlightViewModel
    {
		protected override string GetPageTitle()
		{
			return "_Intensity";
		}

		/// <summary>
		/// Forwards the three services to the base unchanged and keeps no state of its own.
		/// </summary>
		public HeadlightIntensityViewModel(IDataService dataService, ISettingsMenuHandler settingsMenuHandler, ICommunicationHost communicationHost)
			: base(dataService, settingsMenuHandler, communicationHost)
		{
		}
    }
}
