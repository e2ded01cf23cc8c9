// A stand-in for the Windows Phone platform (Silverlight's System.Windows.Controls): TextBlock,
// TextBox and PasswordBox. Setting Text (from code, a binding or the host's typing) raises TextChanged.

using System;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
	public class TextChangedEventArgs : RoutedEventArgs
	{
	}

	public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

	/// <summary>
	/// Read-only text.
	/// </summary>
	[ContentProperty("Text")]
	public sealed class TextBlock : FrameworkElement
	{
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata(string.Empty));
		public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(TextBlock), new PropertyMetadata(null));

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value ?? string.Empty); }
		}

		public Brush Foreground
		{
			get { return (Brush)GetValue(ForegroundProperty); }
			set { SetValue(ForegroundProperty, value); }
		}

		public FontFamily FontFamily { get; set; }

		public double FontSize { get; set; }

		public TextWrapping TextWrapping { get; set; }

		public TextAlignment TextAlignment { get; set; }

		public Thickness Padding { get; set; }
	}

	/// <summary>
	/// Editable text. Stand-in for the host: typing is setting Text.
	/// </summary>
	[ContentProperty("Text")]
	public class TextBox : Control
	{
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBox), new PropertyMetadata(string.Empty, OnTextPropertyChanged));

		public event TextChangedEventHandler TextChanged;

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value ?? string.Empty); }
		}

		public bool AcceptsReturn { get; set; }

		public bool IsReadOnly { get; set; }

		/// <summary>
		/// Kept, not applied: the platform limits the user's typing to MaxLength, but here typing
		/// is setting Text, so longer text is stored whole.
		/// </summary>
		public int MaxLength { get; set; }

		public TextWrapping TextWrapping { get; set; }

		public TextAlignment TextAlignment { get; set; }

		public InputScope InputScope { get; set; }

		public int SelectionStart { get; set; }

		public int SelectionLength { get; set; }

		/// <summary>
		/// No argument checks: the platform throws on a negative start or length, while this stub
		/// stores any values.
		/// </summary>
		public void Select(int start, int length)
		{
			SelectionStart = start;
			SelectionLength = length;
		}

		public void SelectAll()
		{
			Select(0, Text.Length);
		}

		private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			TextBox textBox = (TextBox)d;
			TextChangedEventHandler handler = textBox.TextChanged;
			if (handler != null)
			{
				handler(textBox, new TextChangedEventArgs() { OriginalSource = textBox });
			}
		}
	}

	/// <summary>
	/// Hidden text. Stand-in for the host: typing is setting Password.
	/// </summary>
	public sealed class PasswordBox : Control
	{
		public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register("Password", typeof(string), typeof(PasswordBox), new PropertyMetadata(string.Empty, OnPasswordPropertyChanged));

		public event RoutedEventHandler PasswordChanged;

		public string Password
		{
			get { return (string)GetValue(PasswordProperty); }
			set { SetValue(PasswordProperty, value ?? string.Empty); }
		}

		/// <summary>
		/// Defaults to '\0' here; the platform's PasswordBox starts with a bullet character.
		/// </summary>
		public char PasswordChar { get; set; }

		public int MaxLength { get; set; }

		private static void OnPasswordPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			PasswordBox box = (PasswordBox)d;
			RoutedEventHandler handler = box.PasswordChanged;
			if (handler != null)
			{
				handler(box, new RoutedEventArgs() { OriginalSource = box });
			}
		}
	}
}
