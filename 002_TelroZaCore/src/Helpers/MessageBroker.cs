/*
 * Passes a user message and a control-availability setting to one handler, raised on the UI main
 * thread.
 */
using Xamarin.Forms;

namespace TelroZa.Core.Helpers;

public class MessageBroker {

	public void MessageToUser(string message, UserControlAvailability controlAccess = UserControlAvailability.Unchange) {
		Device.BeginInvokeOnMainThread(() => {
			OnUserMessage?.Invoke(controlAccess, message);
		});
	}

	public void MessageToUser(UserControlAvailability controlAccess = UserControlAvailability.Unchange, string message = "") {
		Device.BeginInvokeOnMainThread(() => {
			OnUserMessage?.Invoke(controlAccess, message);
		});
	}

	/// <summary>
	/// Holds a single delegate, so setting it replaces any earlier handler, and while it is null
	/// messages are dropped.
	/// </summary>
	public OnUserMessageEvent OnUserMessage {
		set;
		get;
	}

}
