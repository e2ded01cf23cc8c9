// A stand-in for the Windows Phone platform (Silverlight's System.Windows): plain value types,
// enums, routed event arguments and delegates.

using System;
using System.Globalization;

namespace System.Windows
{
	public enum Visibility
	{
		Visible = 0,
		Collapsed = 1
	}

	public enum HorizontalAlignment
	{
		Left = 0,
		Center = 1,
		Right = 2,
		Stretch = 3
	}

	public enum VerticalAlignment
	{
		Top = 0,
		Center = 1,
		Bottom = 2,
		Stretch = 3
	}

	public enum TextWrapping
	{
		Wrap = 1,
		NoWrap = 2
	}

	public enum TextAlignment
	{
		Center = 0,
		Left = 1,
		Right = 2,
		Justify = 3
	}

	public enum GridUnitType
	{
		Auto = 0,
		Pixel = 1,
		Star = 2
	}

	/// <summary>
	/// Four edge lengths (Margin="12,17,0,28").
	/// </summary>
	public struct Thickness
	{
		public Thickness(double uniformLength)
			: this(uniformLength, uniformLength, uniformLength, uniformLength)
		{
		}

		public Thickness(double left, double top, double right, double bottom)
			: this()
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public double Left { get; set; }

		public double Top { get; set; }

		public double Right { get; set; }

		public double Bottom { get; set; }

		public static Thickness Parse(string text)
		{
			string[] parts = text.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
			double[] v = new double[parts.Length];
			for (int i = 0; i < parts.Length; i++)
			{
				v[i] = double.Parse(parts[i], CultureInfo.InvariantCulture);
			}
			switch (v.Length)
			{
				case 1:
					return new Thickness(v[0]);
				case 2:
					return new Thickness(v[0], v[1], v[0], v[1]);
				case 4:
					return new Thickness(v[0], v[1], v[2], v[3]);
				default:
					throw new FormatException("Bad Thickness: " + text);
			}
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", Left, Top, Right, Bottom);
		}
	}

	/// <summary>
	/// A row or column size: Auto, pixels or a star share.
	/// </summary>
	public struct GridLength
	{
		public GridLength(double pixels)
			: this(pixels, GridUnitType.Pixel)
		{
		}

		public GridLength(double value, GridUnitType type)
			: this()
		{
			Value = value;
			GridUnitType = type;
		}

		public static GridLength Auto
		{
			get { return new GridLength(1, GridUnitType.Auto); }
		}

		public double Value { get; private set; }

		public GridUnitType GridUnitType { get; private set; }

		public bool IsAuto
		{
			get { return GridUnitType == GridUnitType.Auto; }
		}

		public bool IsStar
		{
			get { return GridUnitType == GridUnitType.Star; }
		}

		public static GridLength Parse(string text)
		{
			text = text.Trim();
			if (string.Equals(text, "Auto", StringComparison.OrdinalIgnoreCase))
			{
				return Auto;
			}
			if (text.EndsWith("*", StringComparison.Ordinal))
			{
				string number = text.Substring(0, text.Length - 1);
				return new GridLength(number.Length == 0 ? 1 : double.Parse(number, CultureInfo.InvariantCulture), GridUnitType.Star);
			}
			return new GridLength(double.Parse(text, CultureInfo.InvariantCulture));
		}

		public override string ToString()
		{
			return IsAuto ? "Auto" : IsStar ? Value.ToString(CultureInfo.InvariantCulture) + "*" : Value.ToString(CultureInfo.InvariantCulture);
		}
	}

	public struct Size
	{
		/// <summary>
		/// A negative width or height is kept as given in this stub, unlike Silverlight, whose Size
		/// throws ArgumentException for either.
		/// </summary>
		public Size(double width, double height)
			: this()
		{
			Width = width;
			Height = height;
		}

		public double Width { get; set; }

		public double Height { get; set; }
	}

	public struct Point
	{
		public Point(double x, double y)
			: this()
		{
			X = x;
			Y = y;
		}

		public double X { get; set; }

		public double Y { get; set; }
	}

	public struct Rect
	{
		public Rect(double x, double y, double width, double height)
			: this()
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public double X { get; set; }

		public double Y { get; set; }

		public double Width { get; set; }

		public double Height { get; set; }
	}

	/// <summary>
	/// A length of time (Duration="0:0:0.3").
	/// </summary>
	public struct Duration
	{
		public Duration(TimeSpan timeSpan)
			: this()
		{
			TimeSpan = timeSpan;
			HasTimeSpan = true;
		}

		public TimeSpan TimeSpan { get; private set; }

		public bool HasTimeSpan { get; private set; }

		public static Duration Automatic
		{
			get { return new Duration(); }
		}

		public static Duration Parse(string text)
		{
			// "Forever" gives Automatic in this stub, so the two can't be told apart and
			// HasTimeSpan is false for both, unlike Silverlight, where Duration.Forever is a value
			// of its own.
			if (string.Equals(text, "Automatic", StringComparison.OrdinalIgnoreCase) || string.Equals(text, "Forever", StringComparison.OrdinalIgnoreCase))
			{
				return Automatic;
			}
			return new Duration(TimeSpan.Parse(text, CultureInfo.InvariantCulture));
		}
	}

	/// <summary>
	/// Arguments of routed events; Source is the element the event started on.
	/// </summary>
	public class RoutedEventArgs : EventArgs
	{
		public object OriginalSource { get; set; }
	}

	public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

	public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
	{
		public RoutedPropertyChangedEventArgs(T oldValue, T newValue)
		{
			OldValue = oldValue;
			NewValue = newValue;
		}

		public T OldValue { get; private set; }

		public T NewValue { get; private set; }
	}

	public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

	public class SizeChangedEventArgs : RoutedEventArgs
	{
		public SizeChangedEventArgs(Size previousSize, Size newSize)
		{
			PreviousSize = previousSize;
			NewSize = newSize;
		}

		public Size PreviousSize { get; private set; }

		public Size NewSize { get; private set; }
	}

	public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

	public class ApplicationUnhandledExceptionEventArgs : EventArgs
	{
		public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
		{
			ExceptionObject = ex;
			Handled = handled;
		}

		public Exception ExceptionObject { get; set; }

		public bool Handled { get; set; }
	}
}
