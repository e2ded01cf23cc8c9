// A stand-in for the Windows Phone platform: BackgroundAgent, the base of the app's background
// agent.

using System;

namespace Microsoft.Phone
{
	/// <summary>
	/// Code the phone runs in a process of its own while the app is not in the foreground. The
	/// agent tells the phone it is done with NotifyComplete, possibly from another thread.
	/// </summary>
	public abstract class BackgroundAgent
	{
		private volatile bool m_isCompleted;

		internal BackgroundAgent()
		{
		}

		/// <summary>
		/// True once the agent called NotifyComplete for the current run. The host, having started
		/// a run, runs the dispatcher queue until this turns true (or its time limit passes).
		/// </summary>
		public bool IsCompleted
		{
			get { return m_isCompleted; }
		}

		protected void NotifyComplete()
		{
			m_isCompleted = true;
		}

		/// <summary>
		/// Marks the start of a new run.
		/// </summary>
		internal void BeginRun()
		{
			m_isCompleted = false;
		}
	}
}
