// A stand-in for the Windows Phone platform (Silverlight's System.Windows.Input): keys, mouse and
// manipulation event arguments, input scopes.

using System;
using System.Collections.Generic;

namespace System.Windows.Input
{
	public enum Key
	{
		None = 0,
		Back = 1,
		Tab = 2,
		Enter = 3,
		Shift = 4,
		Ctrl = 5,
		Alt = 6,
		Escape = 8,
		Space = 9,
		Unknown = 255
	}

	public class KeyEventArgs : RoutedEventArgs
	{
		public KeyEventArgs(Key key)
		{
			Key = key;
		}

		public Key Key { get; private set; }

		public int PlatformKeyCode { get; set; }

		public bool Handled { get; set; }
	}

	public delegate void KeyEventHandler(object sender, KeyEventArgs e);

	public class MouseEventArgs : RoutedEventArgs
	{
		public Point GetPosition(UIElement relativeTo)
		{
			// Always returns (0,0), whatever element is passed, unlike Silverlight, which gives
			// the pointer position relative to that element.
			return new Point();
		}
	}

	public delegate void MouseEventHandler(object sender, MouseEventArgs e);

	public class MouseButtonEventArgs : MouseEventArgs
	{
		public bool Handled { get; set; }
	}

	public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

	public class ManipulationStartedEventArgs : RoutedEventArgs
	{
		public bool Handled { get; set; }
	}

	public enum InputScopeNameValue
	{
		Default = 0,
		Url = 1,
		FullFilePath = 2,
		FileName = 3,
		EmailUserName = 4,
		EmailSmtpAddress = 5,
		TelephoneNumber = 32,
		Number = 29,
		Text = 49,
		Chat = 50,
		Search = 51,
		NameOrPhoneNumber = 52
	}

	public class InputScopeName
	{
		public InputScopeNameValue NameValue { get; set; }
	}

	/// <summary>
	/// The on-screen keyboard layout of a TextBox (InputScope="Number").
	/// </summary>
	public class InputScope
	{
		private readonly List<InputScopeName> m_names = new List<InputScopeName>();

		public IList<InputScopeName> Names
		{
			get { return m_names; }
		}

		public static InputScope Parse(string text)
		{
			InputScope scope = new InputScope();
			scope.m_names.Add(new InputScopeName() { NameValue = (InputScopeNameValue)Enum.Parse(typeof(InputScopeNameValue), text, true) });
			return scope;
		}
	}
}
