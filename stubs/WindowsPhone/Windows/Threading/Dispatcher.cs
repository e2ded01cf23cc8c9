// A stand-in for the Windows Phone platform (Silverlight's System.Windows.Threading).
// One UI dispatcher: BeginInvoke queues work from any thread; the host runs the queue on its own
// (UI) thread with RunPending / RunUntilIdle / RunFor. RunUntilIdle also waits for work still going
// on in other threads: queued thread-pool items, busy pool threads, HTTP requests in flight and
// timers the app just started.

using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace System.Windows.Threading
{
	/// <summary>
	/// The result of BeginInvoke.
	/// </summary>
	public class DispatcherOperation
	{
		internal DispatcherOperation(Delegate method, object[] args)
		{
			Method = method;
			Arguments = args;
		}

		internal Delegate Method { get; private set; }

		internal object[] Arguments { get; private set; }
	}

	/// <summary>
	/// The phone's UI-thread queue.
	/// </summary>
	public class Dispatcher
	{
		private static readonly object s_createLock = new object();
		private static Dispatcher s_current;

		/// <summary>
		/// How long RunUntilIdle waits for timers the app started (a progress indicator hidden 150 ms later ...).
		/// </summary>
		private static readonly TimeSpan TimerGrace = TimeSpan.FromSeconds(3);

		/// <summary>
		/// The number of timers that stay (the runtime's own, periodic ones); more means some are to fire.
		/// </summary>
		private static long s_timerBaseline = -1;

		private readonly object m_lock = new object();
		private readonly Queue<DispatcherOperation> m_queue = new Queue<DispatcherOperation>();
		private readonly AutoResetEvent m_signal = new AutoResetEvent(false);
		private Thread m_thread;
		private int m_idleBusy = -1;

		private Dispatcher()
		{
			m_thread = Thread.CurrentThread;
			HttpActivity.Start();
		}

		/// <summary>
		/// Stand-in: the one UI dispatcher of this process (also DependencyObject.Dispatcher and Deployment.Current.Dispatcher).
		/// </summary>
		public static Dispatcher Current
		{
			get
			{
				if (s_current == null)
				{
					lock (s_createLock)
					{
						if (s_current == null)
						{
							s_current = new Dispatcher();
						}
					}
				}
				return s_current;
			}
		}

		/// <summary>
		/// Stand-in: the thread the dispatcher runs on (the last thread that ran the queue, else its creator).
		/// </summary>
		public Thread Thread
		{
			get { return m_thread; }
		}

		/// <summary>
		/// Stand-in: the number of operations waiting in the queue.
		/// </summary>
		public int PendingCount
		{
			get
			{
				lock (m_lock)
				{
					return m_queue.Count;
				}
			}
		}

		public bool CheckAccess()
		{
			return Thread.CurrentThread == m_thread;
		}

		public DispatcherOperation BeginInvoke(Action a)
		{
			return Enqueue(new DispatcherOperation(a, null));
		}

		public DispatcherOperation BeginInvoke(Delegate d, params object[] args)
		{
			return Enqueue(new DispatcherOperation(d, args));
		}

		private DispatcherOperation Enqueue(DispatcherOperation operation)
		{
			lock (m_lock)
			{
				m_queue.Enqueue(operation);
			}
			m_signal.Set();
			return operation;
		}

		/// <summary>
		/// Stand-in for the host: makes the calling thread the UI thread and runs every queued operation,
		/// including those queued while running, until the queue is empty. Returns whether anything ran.
		/// An exception from an operation goes to Application.UnhandledException; unhandled there, it is rethrown.
		/// </summary>
		public bool RunPending()
		{
			m_thread = Thread.CurrentThread;
			bool ran = false;
			while (true)
			{
				DispatcherOperation operation;
				lock (m_lock)
				{
					if (m_queue.Count == 0)
					{
						return ran;
					}
					operation = m_queue.Dequeue();
				}
				ran = true;
				Invoke(operation);
			}
		}

		/// <summary>
		/// Stand-in for the host: runs the queue until the app is idle — nothing queued, no thread-pool work
		/// queued or running, no HTTP request in flight and no new timer still to fire, for a short settle
		/// time — or until the timeout. Timers still pending after TimerGrace count as long-lived (a
		/// periodic timer) and are not waited for again. Returns true when idle, false on timeout.
		/// </summary>
		public bool RunUntilIdle(TimeSpan timeout)
		{
			DateTime deadline = DateTime.UtcNow + timeout;
			DateTime lastActivity = DateTime.UtcNow;
			TimeSpan settle = TimeSpan.FromMilliseconds(60);
			// Threads already busy when the wait starts (a test runner's, a server's in the same
			// process) are not the app's; but those the command just set to work (a request being
			// sent) are, so no more are left out than were busy when the app was last idle.
			int busyBaseline = m_idleBusy >= 0 ? Math.Min(m_idleBusy, BusyThreads()) : BusyThreads();
			while (true)
			{
				busyBaseline = Math.Min(busyBaseline, BusyThreads());
				long timers = Timer.ActiveCount;
				if (s_timerBaseline < 0 || timers < s_timerBaseline)
				{
					s_timerBaseline = timers;
				}
				if (RunPending() || IsBackgroundBusy(busyBaseline))
				{
					lastActivity = DateTime.UtcNow;
				}
				else if (timers <= s_timerBaseline && DateTime.UtcNow - lastActivity >= settle)
				{
					m_idleBusy = busyBaseline;
					return true;
				}
				else if (timers > s_timerBaseline && DateTime.UtcNow - lastActivity >= TimerGrace)
				{
					s_timerBaseline = timers;
					m_idleBusy = busyBaseline;
					return true;
				}
				if (DateTime.UtcNow >= deadline)
				{
					return false;
				}
				m_signal.WaitOne(10);
			}
		}

		/// <summary>
		/// Stand-in for the host: runs the queue for the whole given time (timers and late replies included).
		/// </summary>
		public void RunFor(TimeSpan duration)
		{
			DateTime end = DateTime.UtcNow + duration;
			while (true)
			{
				RunPending();
				TimeSpan left = end - DateTime.UtcNow;
				if (left <= TimeSpan.Zero)
				{
					return;
				}
				m_signal.WaitOne(left < TimeSpan.FromMilliseconds(20) ? left : TimeSpan.FromMilliseconds(20));
			}
		}

		private static bool IsBackgroundBusy(int busyBaseline)
		{
			return ThreadPool.PendingWorkItemCount > 0 || HttpActivity.InFlight > 0 || BusyThreads() > busyBaseline;
		}

		private static int BusyThreads()
		{
			int available, availableIo, max, maxIo;
			ThreadPool.GetAvailableThreads(out available, out availableIo);
			ThreadPool.GetMaxThreads(out max, out maxIo);
			int busy = max - available;
			if (Thread.CurrentThread.IsThreadPoolThread)
			{
				busy--;
			}
			return busy;
		}

		private static void Invoke(DispatcherOperation operation)
		{
			try
			{
				Action action = operation.Method as Action;
				if (action != null && operation.Arguments == null)
				{
					action();
				}
				else
				{
					operation.Method.DynamicInvoke(operation.Arguments ?? new object[0]);
				}
			}
			catch (Exception ex)
			{
				Exception inner = ex is System.Reflection.TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
				if (!Application.RaiseUnhandledException(inner))
				{
					ExceptionDispatchInfo.Capture(inner).Throw();
				}
			}
		}

		/// <summary>
		/// Counts HTTP requests in flight from the runtime's System.Net.Http events.
		/// </summary>
		private sealed class HttpActivity : EventListener
		{
			private static HttpActivity s_listener;
			private static int s_inFlight;

			public static int InFlight
			{
				get { return Volatile.Read(ref s_inFlight); }
			}

			public static void Start()
			{
				if (s_listener == null)
				{
					s_listener = new HttpActivity();
				}
			}

			protected override void OnEventSourceCreated(EventSource eventSource)
			{
				if (eventSource.Name == "System.Net.Http")
				{
					EnableEvents(eventSource, EventLevel.Informational);
				}
			}

			protected override void OnEventWritten(EventWrittenEventArgs eventData)
			{
				if (eventData.EventName == "RequestStart")
				{
					Interlocked.Increment(ref s_inFlight);
				}
				else if (eventData.EventName == "RequestStop")
				{
					Interlocked.Decrement(ref s_inFlight);
				}
			}
		}
	}
}
