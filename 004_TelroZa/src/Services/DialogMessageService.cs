/*
 * Shows alerts and action sheets through the current main page, always moving the dialog call onto
 * the UI thread with Device.BeginInvokeOnMainThread. Results come back to the caller in one of
 * three ways: a TaskCompletionSource that the caller awaits, a blocking poll loop for the
 * synchronous Alert overloads, or no result at all for the fire-and-forget ShowAsync. The button
 * overloads translate their keys and show them as an action sheet. The tapped label is then mapped
 * back to a synchronous Action or an awaited Func<Task>.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TelroZa.Core.Helpers;
using TelroZa.Core.ViewModels.Interfaces;
using Xamarin.Forms;

namespace TelroZa.Services
{
    public class DialogMessageService : IDialogMessageService
    {

        /// <summary>
        /// Returns as soon as the alert is queued on the main thread, without waiting for it to be
        /// closed, so the returned task does not track the dialog.
        /// </summary>
        public async Task ShowAsync(string title, string message) {
            InternalShowAlert(title, message);
        }

        private string Translate(string sentence) {
            return LanguageManager.Translate(sentence, "");
        }

        /// <summary>
        /// Every button is mapped to a null action, so a tap only closes the sheet. Passing the
        /// same label twice makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public async Task ShowAsync(string title, string message, params string[] buttons) {
            Dictionary<string, Action> commands = new Dictionary<string, Action>();
            foreach (var item in buttons) {
                commands.Add(item, null);
            }
            await InternalShowAsync(message, commands, false);
        }

        public async Task ShowAsync(string title, string message, Dictionary<string, Action> commands) {
            await InternalShowAsync(message, commands, false);
        }

        public async Task ShowAsync(string title, string message, Dictionary<string, Func<Task>> commands) {
            await InternalShowAsync(message, commands, false);
        }

        public async Task<bool> ShowAlertAsync(string title, string message, string accept, string cancel) {
            // The completion source carries DisplayAlert's answer from the main-thread lambda back
            // to this awaiting caller.
            var tcs = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(async () => {
                var result = await Application.Current.MainPage.DisplayAlert(title, 
                                                        message, 
                                                        accept, 
                                                        cancel);
                tcs.SetResult(result);
            });
            return await tcs.Task;
        }


        public bool Alert(string title, string message, string accept, string cancel) {
            return InternalShowAlert(title, message, accept, cancel);
        }

        public bool Alert(string title, string message) {
            return InternalShowAlert(title, message, Translate("_OK"), Translate("_Cancel"));
        }

        /// <summary>
        /// Passes an empty title and translated OK and Cancel labels.
        /// </summary>
        public bool Alert(string message) {
            return InternalShowAlert("", message, Translate("_OK"), Translate("_Cancel"));
        }




        /// <summary>
        /// The title is upper-cased before display, and the only button is the translated "_OK"
        /// label.
        /// </summary>
        private void InternalShowAlert(string title, string message) {
            Device.BeginInvokeOnMainThread(async () => {
                await Application.Current.MainPage.DisplayAlert(title.ToUpper(), message, Translate("_OK"));
            });
        }

        /// <summary>
        /// Blocks the calling thread until the user answers, and returns true for accept and false
        /// for cancel. The calling thread must not be the main thread, because that thread has to
        /// stay free to run the queued dialog.
        /// </summary>
        private bool InternalShowAlert(string title,
                                             string message,
                                             string accept,
                                             string cancel)
        {
            bool result = false;
            bool response = false;
            Device.BeginInvokeOnMainThread(async () => {
                 result = await Application.Current.MainPage.DisplayAlert(title, message, accept, cancel);
                 response = true;
            });

            // The loop checks the flag every 200 ms. It ends only after the main-thread callback
            // has stored the result and then set response.
            while (!response) {
                Task.Delay(200).Wait();
            }
            return result;
        }

        private async Task InternalShowAsync(string message, Dictionary<string, Action> commands, bool okButton) {
            // Keys are translated before display, so the label the sheet returns matches a key
            // here. If two keys translate to the same text, Add throws.
            Dictionary<string, Action> translatedCommands = new Dictionary<string, Action>();
            foreach(var item in commands) {
                translatedCommands.Add(Translate(item.Key), item.Value);
            }
            string[] buttons = new string[translatedCommands.Keys.Count];
            translatedCommands.Keys.CopyTo(buttons, 0);

            // The OK text becomes the sheet's cancel button. Every caller here passes false, so no
            // cancel button is shown.
            string okButtonText = (okButton) ? Translate("_OK") : null;

            string result = null;
            // Only UWP and Android show the sheet. Any other platform throws
            // NotImplementedException before anything is displayed.
            switch (Device.RuntimePlatform) {
                case Device.UWP:
                case Device.Android:
                    var tcs = new TaskCompletionSource<string>();
                    Device.BeginInvokeOnMainThread(async () => {
                        var _result = await Application.Current.MainPage.DisplayActionSheet(
                          Translate(message),
                          okButtonText,
                          null,
                          buttons);
                        tcs.SetResult(_result);
                    });
                    result = await tcs.Task;
                    break;
                default:
                    throw new NotImplementedException("Only implemented/tested for Android and Windows (Phone)");
            }
            // A null result means the sheet was dismissed without a choice, so no command runs.
            if (result == null) {
                return;
            }
            // A label with a null action, such as those from the params overload, leaves command
            // null and nothing is invoked.
            translatedCommands.TryGetValue(result, out var command);
            if (command != null) {
                command();
            }
        }

        /// <summary>
        /// Works the same way as the Action overload. The difference is that the chosen
        /// Func&lt;Task&gt; is awaited, so the returned task completes only after that command has
        /// finished.
        /// </summary>
        private async Task InternalShowAsync(string message, Dictionary<string, Func<Task>> commands, bool okButton) {
            Dictionary<string, Func<Task>> translatedCommands = new Dictionary<string, Func<Task>>();
            foreach (var item in commands) {
                translatedCommands.Add(Translate(item.Key), item.Value);
            }
            string[] buttons = new string[translatedCommands.Keys.Count];
            translatedCommands.Keys.CopyTo(buttons, 0);
            string result = null;
            string okButtonText = (okButton) ? Translate("_OK") : null;

            switch (Device.RuntimePlatform) {
                case Device.UWP:
                case Device.Android:
                    var tcs = new TaskCompletionSource<string>();
                    Device.BeginInvokeOnMainThread(async () => {
                        var _result = await Application.Current.MainPage.DisplayActionSheet(
                          Translate(message),
                          okButtonText,
                          null,
                          buttons);
                        tcs.SetResult(_result);
                    });
                    result = await tcs.Task;
                    break;
                default:
                    throw new NotImplementedException("Only implemented/tested for Android and Windows (Phone)");
            }
            if (result == null) {
                return;
            }
            translatedCommands.TryGetValue(result, out var command);
            if (command != null) {
                await command();
            }
        }
    }
}
