// A stand-in for the Windows Phone platform (Silverlight's System.Windows.Media): brushes, colors,
// geometries, transforms, projections and VisualTreeHelper. Plain: nothing is drawn.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace System.Windows.Media
{
	/// <summary>
	/// An ARGB color.
	/// </summary>
	public struct Color
	{
		public byte A { get; set; }

		public byte R { get; set; }

		public byte G { get; set; }

		public byte B { get; set; }

		public static Color FromArgb(byte a, byte r, byte g, byte b)
		{
			return new Color() { A = a, R = r, G = g, B = b };
		}

		/// <summary>
		/// "#AARRGGBB", "#RRGGBB" or a name of Colors ("Transparent", "White" ...).
		/// </summary>
		public static Color Parse(string text)
		{
			text = text.Trim();
			if (text.StartsWith("#", StringComparison.Ordinal))
			{
				uint value = uint.Parse(text.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
				if (text.Length <= 7)
				{
					value |= 0xFF000000;
				}
				return FromArgb((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
			}
			PropertyInfo named = typeof(Colors).GetProperty(text, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
			if (named == null)
			{
				throw new FormatException("Unknown color: " + text);
			}
			return (Color)named.GetValue(null);
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
		}
	}

	/// <summary>
	/// The named colors XAML uses.
	/// </summary>
	public static class Colors
	{
		public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }

		public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }

		public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }

		public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }

		public static Color DarkGray { get { return Color.FromArgb(255, 169, 169, 169); } }

		public static Color LightGray { get { return Color.FromArgb(255, 211, 211, 211); } }

		public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }

		public static Color Green { get { return Color.FromArgb(255, 0, 128, 0); } }

		public static Color Blue { get { return Color.FromArgb(255, 0, 0, 255); } }

		public static Color Yellow { get { return Color.FromArgb(255, 255, 255, 0); } }

		public static Color Orange { get { return Color.FromArgb(255, 255, 165, 0); } }

		public static Color Purple { get { return Color.FromArgb(255, 128, 0, 128); } }

		public static Color Brown { get { return Color.FromArgb(255, 165, 42, 42); } }

		public static Color Magenta { get { return Color.FromArgb(255, 255, 0, 255); } }

		public static Color Cyan { get { return Color.FromArgb(255, 0, 255, 255); } }
	}

	public class Brush : DependencyObject
	{
		/// <summary>
		/// Opacity is a plain property here, not a dependency property, so a Brush not built as a
		/// SolidColorBrush starts at 0; in Silverlight every brush's Opacity defaults to 1.
		/// </summary>
		public double Opacity { get; set; }

		/// <summary>
		/// Brush="Transparent" / "#FF1BA1E2": a SolidColorBrush.
		/// </summary>
		public static Brush Parse(string text)
		{
			return new SolidColorBrush(Color.Parse(text));
		}
	}

	public class SolidColorBrush : Brush
	{
		public SolidColorBrush()
		{
			Opacity = 1;
		}

		public SolidColorBrush(Color color)
			: this()
		{
			Color = color;
		}

		public Color Color { get; set; }

		public override string ToString()
		{
			return Color.ToString();
		}
	}

	/// <summary>
	/// A font name (FontFamily="Segoe WP").
	/// </summary>
	public class FontFamily
	{
		public FontFamily(string familyName)
		{
			Source = familyName;
		}

		public string Source { get; private set; }

		public override string ToString()
		{
			return Source;
		}
	}

	public class Geometry : DependencyObject
	{
	}

	public class RectangleGeometry : Geometry
	{
		public Rect Rect { get; set; }
	}

	public class GeneralTransform : DependencyObject
	{
	}

	public class Transform : GeneralTransform
	{
	}

	public class Projection : DependencyObject
	{
	}

	/// <summary>
	/// A 3-D turn of an element; the page open/close animations change its rotations.
	/// </summary>
	public class PlaneProjection : Projection
	{
		public double RotationX { get; set; }

		public double RotationY { get; set; }

		public double RotationZ { get; set; }

		/// <summary>
		/// CenterOfRotationX and CenterOfRotationY start at 0 in this stub, while Silverlight
		/// defaults both to 0.5, the element's middle; the values are only kept, nothing is
		/// projected.
		/// </summary>
		public double CenterOfRotationX { get; set; }

		public double CenterOfRotationY { get; set; }
	}

	/// <summary>
	/// Walks the element tree: panels' children, a content control's content, an items control's item
	/// containers, a container's built item template ...
	/// </summary>
	public static class VisualTreeHelper
	{
		public static int GetChildrenCount(DependencyObject reference)
		{
			UIElement element = reference as UIElement;
			return element == null ? 0 : element.GetVisualChildren().Count;
		}

		public static DependencyObject GetChild(DependencyObject reference, int childIndex)
		{
			UIElement element = reference as UIElement;
			if (element == null)
			{
				throw new ArgumentOutOfRangeException("childIndex");
			}
			return element.GetVisualChildren()[childIndex];
		}

		public static DependencyObject GetParent(DependencyObject reference)
		{
			UIElement element = reference as UIElement;
			return element == null ? null : element.VisualParent;
		}
	}
}
