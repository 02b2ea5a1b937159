/*
 * Declares message dialogs in both async and blocking forms. The ShowAsync overloads take plain
 * button labels or map each label to a synchronous action or an async function. ShowAlertAsync and
 * the Alert overloads return a bool for the user's choice.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TelroZa.Core.ViewModels.Interfaces
{
    public interface IDialogMessageService
    {
        Task ShowAsync(string title, string message);
        Task ShowAsync(string title, string message, params string[] buttons);
        Task ShowAsync(string title, string message, Dictionary<string, Func<Task>> commands);
        Task ShowAsync(string title, string message, Dictionary<string, Action> commands);
        Task<bool> ShowAlertAsync(string title, string message, string accept, string cancel);
        bool Alert(string title, string message, string accept, string cancel);
        bool Alert(string title, string message);
        bool Alert(string message);
    }
}
