// A stand-in for the Windows Phone platform: ScheduledTaskAgent, the agent that runs the app's
// periodic and resource-intensive tasks.

using System;

namespace Microsoft.Phone.Scheduler
{
	/// <summary>
	/// The background agent of a ScheduledTask. The phone (here the host, in the agent's own
	/// process sharing the app's isolated store) creates it and calls Invoke with the task.
	/// </summary>
	public abstract class ScheduledTaskAgent : BackgroundAgent
	{
		protected ScheduledTaskAgent()
		{
		}

		/// <summary>
		/// Starts one run of the agent for the task. The run is over when IsCompleted turns true;
		/// the agent may finish from callbacks queued on the dispatcher or from other threads.
		/// </summary>
		public void Invoke(ScheduledTask task)
		{
			if (task == null)
			{
				throw new ArgumentNullException("task");
			}
			BeginRun();
			OnInvoke(task);
		}

		protected internal abstract void OnInvoke(ScheduledTask task);
	}
}
