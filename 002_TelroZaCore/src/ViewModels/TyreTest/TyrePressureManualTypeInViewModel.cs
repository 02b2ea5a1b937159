/*
 * Supplies the tyre pressure manual-entry page with its translated header. OK and Cancel only call
 * the base class, which navigates back.
 */
namespace TelroZa.Core.ViewModels.TyreTest
{
    /// <summary>
    /// Manaul tpye in viewmodel for tyrepressures
    /// </summary>
    public class TyrePressureManualTypeInViewModel : TyreManualTypeInBaseViewModel
    {
        public string TyrePageHeader
        {
            get => Translate("_TyrePressures - _ManualTest", "");
        }

        protected override void OkPressed()
        {
            base.OkPressed();
        }

        protected override void CancelPressed()
        {
            base.CancelPressed();
        }
    }
}
