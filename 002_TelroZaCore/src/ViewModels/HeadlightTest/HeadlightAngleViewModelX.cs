/*
 * A headlight view model whose only behavior of its own is reporting a fixed page title.
 */
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Interfaces;
using TelroZa.Core.Services.Interfaces;

namespace TelroZa.Core.ViewModels.HeadlightTest
{
	public class HeadlightAngleViewModelX : HeadlightViewModel
	{
		protected override string GetPageTitle()
		{
			return "_Angle";
		}

		/// <summary>
		/// Adds no setup: all three services go unchanged to the base constructor.
		/// </summary>
		public HeadlightAngleViewModelX(IDataService dataService, ISettingsMenuHandler settingsMenuHandler, ICommunicationHost communicationHost)
			: base(dataService, settingsMenuHandler, communicationHost)
		{
		}
	}
}
