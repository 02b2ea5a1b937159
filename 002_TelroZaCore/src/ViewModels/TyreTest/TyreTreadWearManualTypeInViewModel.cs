namespace TelroZa.Core.ViewModels.TyreTest
{
    /// <summary>
    /// Manual tread depth entry, with the same per-axle models as the pressure and load index
    /// screens.
    /// </summary>
    public class TyreTreadWearManualTypeInViewModel : TyreManualTypeInBaseViewModel
    {
        public string TyrePageHeader
        {
            get => Translate("_TreadWear - _ManualTest", "");
        }
    }
}
