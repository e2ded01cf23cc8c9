// A stand-in for the Windows Phone platform: the type converters XAML uses, turning attribute text
// (and bound values) into property values: enums, numbers, bool, Thickness, GridLength, Duration,
// Color, Brush, FontFamily, Uri, InputScope, PropertyPath ...

using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows.Markup
{
	internal static class XamlValues
	{
		/// <summary>
		/// Converts a value (attribute text or a bound value) to a property's type.
		/// </summary>
		public static bool TryConvert(object value, Type type, out object result)
		{
			result = value;
			if (value == null)
			{
				return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
			}
			if (type.IsInstanceOfType(value))
			{
				return true;
			}
			Type underlying = Nullable.GetUnderlyingType(type);
			if (underlying != null)
			{
				return TryConvert(value, underlying, out result);
			}
			try
			{
				string text = value as string;
				if (text != null)
				{
					result = FromString(text, type);
					return true;
				}
				if (type == typeof(string))
				{
					result = Convert.ToString(value, CultureInfo.CurrentCulture);
					return true;
				}
				if (type.IsEnum && value is IConvertible)
				{
					result = Enum.ToObject(type, value);
					return true;
				}
				if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
				{
					result = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
					return true;
				}
			}
			catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException)
			{
			}
			result = null;
			return false;
		}

		/// <summary>
		/// Converts attribute text to a property's type; throws FormatException when it cannot.
		/// </summary>
		public static object FromString(string text, Type type)
		{
			Type underlying = Nullable.GetUnderlyingType(type);
			if (underlying != null)
			{
				return text.Length == 0 ? null : FromString(text, underlying);
			}
			if (type == typeof(string) || type == typeof(object))
			{
				return text;
			}
			if (type.IsEnum)
			{
				return Enum.Parse(type, text.Trim(), true);
			}
			if (type == typeof(double) || type == typeof(float))
			{
				string trimmed = text.Trim();
				double number = string.Equals(trimmed, "Auto", StringComparison.OrdinalIgnoreCase) || string.Equals(trimmed, "NaN", StringComparison.Ordinal) ? double.NaN
					: string.Equals(trimmed, "Infinity", StringComparison.Ordinal) ? double.PositiveInfinity
					: double.Parse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture);
				return type == typeof(float) ? (object)(float)number : number;
			}
			if (type == typeof(bool))
			{
				return bool.Parse(text.Trim());
			}
			if (type.IsPrimitive || type == typeof(decimal))
			{
				return Convert.ChangeType(text.Trim(), type, CultureInfo.InvariantCulture);
			}
			if (type == typeof(Thickness))
			{
				return Thickness.Parse(text);
			}
			if (type == typeof(GridLength))
			{
				return GridLength.Parse(text);
			}
			if (type == typeof(Duration))
			{
				return Duration.Parse(text);
			}
			if (type == typeof(Color))
			{
				return Color.Parse(text);
			}
			if (type == typeof(Brush) || type == typeof(SolidColorBrush))
			{
				return Brush.Parse(text);
			}
			if (type == typeof(FontFamily))
			{
				return new FontFamily(text);
			}
			if (type == typeof(Uri))
			{
				return new Uri(text, UriKind.RelativeOrAbsolute);
			}
			if (type == typeof(InputScope))
			{
				return InputScope.Parse(text.Trim());
			}
			if (type == typeof(PropertyPath))
			{
				return new PropertyPath(text);
			}
			if (type == typeof(TimeSpan))
			{
				return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
			}
			if (type == typeof(DateTime))
			{
				// a date the app formatted itself (a picker's ValueString) reads back in the current culture
				DateTime date;
				return DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out date) ? date : DateTime.Parse(text, CultureInfo.InvariantCulture);
			}
			if (type == typeof(Guid))
			{
				return Guid.Parse(text);
			}
			MethodInfo parse = type.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(string) }, null);
			if (parse != null && type.IsAssignableFrom(parse.ReturnType))
			{
				return parse.Invoke(null, new object[] { text });
			}
			throw new FormatException("Cannot convert '" + text + "' to " + type.FullName);
		}
	}
}
