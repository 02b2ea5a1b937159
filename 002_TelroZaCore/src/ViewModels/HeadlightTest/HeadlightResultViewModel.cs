/*
 * A headlight view model whose sole difference from its base is the fixed page title it returns.
 */
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Interfaces;
using TelroZa.Core.Services.Interfaces;

namespace TelroZa.Core.ViewModels.HeadlightTest
{
    public class HeadlightResultViewModel : HeadlightViewModel
    {
		protected override string GetPageTitle()
		{
			return "_Result";
		}

		/// <summary>
		/// Holds no state of its own; its dependencies pass straight to the base.
		/// </summary>
		public HeadlightResultViewModel(IDataService dataService, ISettingsMenuHandler settingsMenuHandler, ICommunicationHost communicationHost)
			: base(dataService, settingsMenuHandler, communicationHost)
		{
		}
    }
}
