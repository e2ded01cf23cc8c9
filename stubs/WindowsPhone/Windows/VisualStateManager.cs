// A stand-in for the Windows Phone platform (Silverlight's System.Windows.VisualStateManager).
// GoToState finds the groups attached to the control (or to the root element of a UserControl/page,
// as Silverlight does), stops the group's current storyboard and begins the new state's storyboard
// (which completes at once, see Storyboard.Begin).

using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace System.Windows
{
	[ContentProperty("States")]
	public class VisualStateGroup : DependencyObject
	{
		private readonly List<VisualState> m_states = new List<VisualState>();

		public event EventHandler<VisualStateChangedEventArgs> CurrentStateChanged;

		public string Name { get; set; }

		public IList States
		{
			get { return m_states; }
		}

		public VisualState CurrentState { get; internal set; }

		internal void RaiseCurrentStateChanged(VisualState oldState, VisualState newState, Control control)
		{
			EventHandler<VisualStateChangedEventArgs> handler = CurrentStateChanged;
			if (handler != null)
			{
				handler(this, new VisualStateChangedEventArgs(oldState, newState, control));
			}
		}
	}

	[ContentProperty("Storyboard")]
	public class VisualState : DependencyObject
	{
		public string Name { get; set; }

		public Storyboard Storyboard { get; set; }
	}

	public class VisualStateChangedEventArgs : EventArgs
	{
		internal VisualStateChangedEventArgs(VisualState oldState, VisualState newState, Control control)
		{
			OldState = oldState;
			NewState = newState;
			Control = control;
		}

		public VisualState OldState { get; private set; }

		public VisualState NewState { get; private set; }

		public Control Control { get; private set; }
	}

	public static class VisualStateManager
	{
		public static readonly DependencyProperty VisualStateGroupsProperty = DependencyProperty.RegisterAttached("VisualStateGroups", typeof(IList), typeof(VisualStateManager), new PropertyMetadata(null));

		/// <summary>
		/// The groups attached to an element (XAML adds to this list).
		/// </summary>
		public static IList GetVisualStateGroups(FrameworkElement obj)
		{
			IList groups = (IList)obj.GetValue(VisualStateGroupsProperty);
			if (groups == null)
			{
				groups = new List<VisualStateGroup>();
				obj.SetValue(VisualStateGroupsProperty, groups);
			}
			return groups;
		}

		/// <summary>
		/// Moves the control to the named state; false when no group has it.
		/// </summary>
		public static bool GoToState(Control control, string stateName, bool useTransitions)
		{
			if (control == null)
			{
				throw new ArgumentNullException("control");
			}
			foreach (FrameworkElement holder in GroupHolders(control))
			{
				IList groups = (IList)holder.GetValue(VisualStateGroupsProperty);
				if (groups == null)
				{
					continue;
				}
				foreach (VisualStateGroup group in groups)
				{
					foreach (VisualState state in group.States)
					{
						if (state.Name != stateName)
						{
							continue;
						}
						VisualState old = group.CurrentState;
						if (old == state)
						{
							return true;
						}
						if (old != null && old.Storyboard != null)
						{
							old.Storyboard.Stop();
						}
						group.CurrentState = state;
						if (state.Storyboard != null)
						{
							state.Storyboard.Begin();
						}
						group.RaiseCurrentStateChanged(old, state, control);
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Where a control's groups may be attached: the control itself and the root of its content.
		/// </summary>
		private static IEnumerable<FrameworkElement> GroupHolders(Control control)
		{
			yield return control;
			UserControl userControl = control as UserControl;
			if (userControl != null && userControl.Content is FrameworkElement)
			{
				yield return (FrameworkElement)userControl.Content;
			}
			ContentControl contentControl = control as ContentControl;
			if (contentControl != null && contentControl.ContentElement is FrameworkElement)
			{
				yield return (FrameworkElement)contentControl.ContentElement;
			}
		}
	}
}
