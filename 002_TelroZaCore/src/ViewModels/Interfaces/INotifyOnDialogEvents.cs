/*
 * Two argument-free callbacks for the dialog OK and close events.
 */
namespace TelroZa.Core.ViewModels.Interfaces
{
    public interface INotifyOnDialogEvents
    {
        void OnDialogOK();
        void OnDialogClose();
    }
}
