/*
 * Supplies the tyre load index manual-entry page with a translated header. OK and Cancel defer to
 * the base, which navigates back.
 */
namespace TelroZa.Core.ViewModels.TyreTest
{
   public class TyreloadManualTypeInViewModel : TyreManualTypeInBaseViewModel
    {
        public string TyrePageHeader
        {
            get => Translate("_TyreLoadIndex - _ManualTest", "");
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
