// A stand-in for the Windows Phone platform (Silverlight's System.Windows templates).
// A DataTemplate keeps its XAML unbuilt; LoadContent builds a fresh element tree each time.

using System;
using System.Windows.Markup;

namespace System.Windows
{
	public abstract class FrameworkTemplate : DependencyObject
	{
		/// <summary>
		/// The template's XAML and where it was defined (set by the XAML reader).
		/// </summary>
		internal XamlLoader.TemplateContent Content { get; set; }
	}

	/// <summary>
	/// The look of one data item (ListBox.ItemTemplate ...).
	/// </summary>
	public class DataTemplate : FrameworkTemplate
	{
		/// <summary>
		/// Builds a new copy of the template's elements (null for an empty template).
		/// </summary>
		public DependencyObject LoadContent()
		{
			return Content == null ? null : XamlLoader.LoadTemplate(Content);
		}
	}
}
