// A stand-in for the Windows Phone platform (Silverlight's System.Windows.Controls): Control,
// ContentControl and UserControl. Plain: no templates are applied; focus is a single field.

using System;
using System.Collections.Generic;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
	public class Control : FrameworkElement
	{
		public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true, OnIsEnabledPropertyChanged));
		public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(Control), new PropertyMetadata(null));
		public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Control), new PropertyMetadata(null));

		private static Control s_focused;

		public event DependencyPropertyChangedEventHandler IsEnabledChanged;

		public bool IsEnabled
		{
			get { return (bool)GetValue(IsEnabledProperty); }
			set { SetValue(IsEnabledProperty, value); }
		}

		public Brush Foreground
		{
			get { return (Brush)GetValue(ForegroundProperty); }
			set { SetValue(ForegroundProperty, value); }
		}

		public Brush Background
		{
			get { return (Brush)GetValue(BackgroundProperty); }
			set { SetValue(BackgroundProperty, value); }
		}

		public FontFamily FontFamily { get; set; }

		public double FontSize { get; set; }

		public Thickness Padding { get; set; }

		/// <summary>
		/// Stand-in: the control that has the focus (the one Focus() was last called on).
		/// </summary>
		public static Control FocusedControl
		{
			get { return s_focused; }
		}

		/// <summary>
		/// Moves the focus here: the control that had it gets LostFocus, this one GotFocus.
		/// </summary>
		public bool Focus()
		{
			if (!IsEnabled || Visibility != Visibility.Visible)
			{
				return false;
			}
			Control previous = s_focused;
			if (previous == this)
			{
				return true;
			}
			s_focused = this;
			if (previous != null)
			{
				previous.RaiseLostFocus();
			}
			RaiseGotFocus();
			return true;
		}

		private static void OnIsEnabledPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			Control control = (Control)d;
			DependencyPropertyChangedEventHandler handler = control.IsEnabledChanged;
			if (handler != null)
			{
				handler(control, e);
			}
		}
	}

	/// <summary>
	/// A control showing one piece of content: an element, or any object (built with ContentTemplate when set).
	/// </summary>
	[ContentProperty("Content")]
	public class ContentControl : Control
	{
		public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentControl), new PropertyMetadata(null, OnContentPropertyChanged));

		private UIElement m_templateRoot;
		private DataTemplate m_contentTemplate;

		public object Content
		{
			get { return GetValue(ContentProperty); }
			set { SetValue(ContentProperty, value); }
		}

		public DataTemplate ContentTemplate
		{
			get { return m_contentTemplate; }
			set
			{
				m_contentTemplate = value;
				if (Content != null && !(Content is UIElement))
				{
					OnContentChanged(Content, Content);
				}
			}
		}

		public HorizontalAlignment HorizontalContentAlignment { get; set; }

		public VerticalAlignment VerticalContentAlignment { get; set; }

		/// <summary>
		/// The element shown: Content when it is an element, else the ContentTemplate built for it.
		/// </summary>
		internal UIElement ContentElement
		{
			get
			{
				UIElement element = Content as UIElement;
				return element ?? m_templateRoot;
			}
		}

		internal override IList<UIElement> GetVisualChildren()
		{
			UIElement element = ContentElement;
			return element == null ? base.GetVisualChildren() : new UIElement[] { element };
		}

		private static void OnContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ContentControl)d).OnContentChanged(e.OldValue, e.NewValue);
		}

		protected virtual void OnContentChanged(object oldContent, object newContent)
		{
			if (m_templateRoot != null)
			{
				DetachChild(m_templateRoot);
				m_templateRoot = null;
			}
			DetachChild(oldContent);
			if (newContent is UIElement)
			{
				AttachChild(newContent);
			}
			else if (newContent != null)
			{
				// As Silverlight's ContentPresenter: the template built for the content, else its text.
				if (ContentTemplate != null)
				{
					m_templateRoot = ContentTemplate.LoadContent() as UIElement;
				}
				else
				{
					m_templateRoot = new TextBlock() { Text = newContent.ToString() };
				}
				FrameworkElement root = m_templateRoot as FrameworkElement;
				if (root != null)
				{
					root.DataContext = newContent;
				}
				AttachChild(m_templateRoot);
			}
		}
	}

	/// <summary>
	/// A control made of XAML; its Content is the XAML's root element.
	/// </summary>
	[ContentProperty("Content")]
	public class UserControl : Control
	{
		private UIElement m_content;

		public UIElement Content
		{
			get { return m_content; }
			set
			{
				DetachChild(m_content);
				m_content = value;
				AttachChild(m_content);
			}
		}

		internal override IList<UIElement> GetVisualChildren()
		{
			return m_content == null ? base.GetVisualChildren() : new UIElement[] { m_content };
		}
	}
}
