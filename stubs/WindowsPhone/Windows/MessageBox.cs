// A stand-in for the Windows Phone platform (Silverlight's System.Windows.MessageBox). On the phone
// the box is modal: Show returns the user's answer. Here Show asks the host through
// System.Windows.StandIn.PhoneScreen.MessageBoxHandler; with no host attached it answers OK.

using System;
using System.Windows.StandIn;

namespace System.Windows
{
	public enum MessageBoxButton
	{
		OK = 0,
		OKCancel = 1
	}

	public enum MessageBoxResult
	{
		None = 0,
		OK = 1,
		Cancel = 2,
		Yes = 6,
		No = 7
	}

	public static class MessageBox
	{
		public static MessageBoxResult Show(string messageBoxText)
		{
			return Show(messageBoxText, string.Empty, MessageBoxButton.OK);
		}

		public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
		{
			Func<string, string, MessageBoxButton, MessageBoxResult> handler = PhoneScreen.MessageBoxHandler;
			return handler == null ? MessageBoxResult.OK : handler(messageBoxText ?? string.Empty, caption ?? string.Empty, button);
		}
	}
}
