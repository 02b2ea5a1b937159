/*
 * Quick-button settings contract: a KeyPadButton list, adding and removing buttons by integer
 * command, and back-button handling.
 */
using TelroZa.Core.InspectionTest.Braketest;
using System.Collections.Generic;

namespace TelroZa.Core.ViewModels.Interfaces
{
    public interface IQuickButtonsSettingsViewModel
    {
        List<KeyPadButton> Buttons { get; }
        void AddButtonToGuide(int command);
        void RemoveButtonFromGuide(int command);
        bool OnBackButtonPressed();
    }
}
