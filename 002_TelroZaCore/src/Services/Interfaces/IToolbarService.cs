/*
 * Declares toolbar operations for setting left, centre and subtitle text, hiding and restoring the
 * subtitle, switching a custom view, and changing the icon.
 */
namespace TelroZa.Core.Services.Interfaces
{
    public interface IToolbarService
    {
        void HideSubtitle();
        void RestoreSubtitle();
        void SetCenterTitle(string centerTitle);
        void SetSubtitle(string subtitle);
        void SetLeftTitle(string leftTitle);
        void TurnOffCustomView();
        void TurnOnCustomView();
        void ChangeIcon();
    }
}
