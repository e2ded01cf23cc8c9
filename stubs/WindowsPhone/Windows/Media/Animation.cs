// A stand-in for the Windows Phone platform (Silverlight's System.Windows.Media.Animation).
// Plain: no animation time. Begin runs a storyboard to its end at the UI dispatcher's next turn —
// its state becomes Filling (held at the end, Silverlight's default FillBehavior) and Completed is
// raised — and Stop makes it Stopped again. Animated values are not applied (nothing is drawn).

using System;
using System.Collections.Generic;
using System.Windows.Markup;
using System.Windows.Threading;

namespace System.Windows.Media.Animation
{
	public enum ClockState
	{
		Active = 0,
		Filling = 1,
		Stopped = 2
	}

	public enum FillBehavior
	{
		HoldEnd = 0,
		Stop = 1
	}

	/// <summary>
	/// Something that runs over time; here it ends as soon as it starts.
	/// </summary>
	public abstract class Timeline : DependencyObject
	{
		internal Timeline()
		{
			FillBehavior = FillBehavior.HoldEnd;
			SpeedRatio = 1;
		}

		public event EventHandler Completed;

		public Duration Duration { get; set; }

		public TimeSpan? BeginTime { get; set; }

		public bool AutoReverse { get; set; }

		public FillBehavior FillBehavior { get; set; }

		public double SpeedRatio { get; set; }

		internal void RaiseCompleted()
		{
			EventHandler handler = Completed;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
	}

	/// <summary>
	/// Runs its child animations; Begin completes at once.
	/// </summary>
	[ContentProperty("Children")]
	public sealed class Storyboard : Timeline
	{
		public static readonly DependencyProperty TargetNameProperty = DependencyProperty.RegisterAttached("TargetName", typeof(string), typeof(Storyboard), new PropertyMetadata(null));
		public static readonly DependencyProperty TargetPropertyProperty = DependencyProperty.RegisterAttached("TargetProperty", typeof(string), typeof(Storyboard), new PropertyMetadata(null));
		private static readonly DependencyProperty TargetObjectProperty = DependencyProperty.RegisterAttached("TargetObject", typeof(DependencyObject), typeof(Storyboard), new PropertyMetadata(null));

		private readonly List<Timeline> m_children = new List<Timeline>();
		private ClockState m_state = ClockState.Stopped;
		private int m_run;

		public IList<Timeline> Children
		{
			get { return m_children; }
		}

		/// <summary>
		/// Plays the storyboard. With no animation time it is at its end as soon as the UI thread next
		/// runs its queue: then it holds (Filling) and raises Completed on its children and itself.
		/// Stop or another Begin before that cancels this run.
		/// </summary>
		public void Begin()
		{
			m_state = ClockState.Active;
			int run = ++m_run;
			Dispatcher.Current.BeginInvoke(() =>
			{
				if (run != m_run || m_state != ClockState.Active)
				{
					return;
				}
				m_state = FillBehavior == FillBehavior.HoldEnd ? ClockState.Filling : ClockState.Stopped;
				foreach (Timeline child in m_children.ToArray())
				{
					child.RaiseCompleted();
				}
				RaiseCompleted();
			});
		}

		public void Stop()
		{
			m_state = ClockState.Stopped;
			m_run++;
		}

		public void Pause()
		{
		}

		public void Resume()
		{
		}

		public void SkipToFill()
		{
			if (m_state == ClockState.Active)
			{
				m_state = ClockState.Filling;
			}
		}

		public ClockState GetCurrentState()
		{
			return m_state;
		}

		public static void SetTarget(Timeline timeline, DependencyObject value)
		{
			if (timeline == null)
			{
				throw new ArgumentNullException("timeline");
			}
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}
			timeline.SetValue(TargetObjectProperty, value);
		}

		public static string GetTargetName(Timeline element)
		{
			return (string)element.GetValue(TargetNameProperty);
		}

		public static void SetTargetName(Timeline element, string name)
		{
			element.SetValue(TargetNameProperty, name);
		}

		public static PropertyPath GetTargetProperty(Timeline element)
		{
			string path = (string)element.GetValue(TargetPropertyProperty);
			return path == null ? null : new PropertyPath(path);
		}

		public static void SetTargetProperty(Timeline element, PropertyPath path)
		{
			element.SetValue(TargetPropertyProperty, path == null ? null : path.Path);
		}
	}

	/// <summary>
	/// Animates a double property From/To/By over Duration (kept, not applied).
	/// </summary>
	public sealed class DoubleAnimation : Timeline
	{
		public double? From { get; set; }

		public double? To { get; set; }

		public double? By { get; set; }
	}
}

namespace System.Windows
{
	/// <summary>
	/// A property path (Storyboard.TargetProperty="RotationY").
	/// </summary>
	public sealed class PropertyPath
	{
		public PropertyPath(string path)
		{
			Path = path ?? string.Empty;
		}

		public string Path { get; private set; }
	}
}
