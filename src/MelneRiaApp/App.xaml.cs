/*
 * Keeps the app-wide state of the phone app: one shared AppData and AppSettings created in the
 * constructor, exposed through static properties, and a main view model created on first request.
 * Launch and activation remove the background periodic agent and load data from storage. On
 * activation the data is reloaded when the agent has synced newer data, and deactivation and
 * closing register the agent again. Sync results flow from AppData through OnSyncDataComplete,
 * which saves the returned sync times before raising SyncDataCompleted for pages. Reminders are
 * kept in step with tasks through the scheduled action service, each one named by its task id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using LanvoNia;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Marketplace;

namespace MelneRiaApp
{
	public partial class App : Application
	{
		/// <summary>
		/// Signature of SyncDataCompleted; it carries only the success flag, because
		/// OnSyncDataComplete has already saved the sync times.
		/// </summary>
		public delegate void SyncDataCompletedHandler(bool succeeded);

		private const string APP_CHANNEL_NAME = "MelneRiaChannel";
		private const string APP_PERIODIC_TASK_NAME = "MelneRiaPeriodicAgent";
		private const string APP_TICKET = "App.AppSettings.Ticket";

		/// <summary>
		/// Raised after each sync that AppData reports, once settings hold the new times;
		/// FolderListPage subscribes before a sync and unsubscribes when it is called.
		/// </summary>
		public static event SyncDataCompletedHandler SyncDataCompleted;

		/// <summary>
		/// Created on the first call with that caller's page and reused afterwards, so pages passed
		/// on later calls are not used; Application_Activated checks whether it exists to choose
		/// between comparing agent sync times and a plain reload.
		/// </summary>
		public static MainViewModel GetMainViewModel(Page page)
		{
			if (_mainViewModel == null)
			{
				_mainViewModel = new MainViewModel(page);
			}
			return _mainViewModel;
		}

		public static AppSettings AppSettings
		{
			get;
			private set;
		}

		public static AppData AppData
		{
			get;
			private set;
		}

		/// <summary>
		/// These pass-through properties read AppData, which the constructor assigns, so they only
		/// work once App has been constructed.
		/// </summary>
		public static DateTime Date
		{
			get
			{
				return AppData.Date;
			}
		}

		public static FolderCollection FolderCollection
		{
			get
			{
				return AppData.FolderCollection;
			}
		}

		public static GoalCollection GoalCollection
		{
			get
			{
				return AppData.GoalCollection;
			}
		}

		public static TaskCollection TaskCollection
		{
			get
			{
				return AppData.TaskCollection;
			}
		}

		public static TaskCategoryCollection TaskCategoryCollection
		{
			get
			{
				return AppData.TaskCategoryCollection;
			}
		}

		public static TodayTasks TodayTasks
		{
			get
			{
				return AppData.TodayTasks;
			}
		}

		public static Balance Balance
		{
			get
			{
				return AppData.Balance;
			}
		}

		public static int FolderDataVersion
		{
			get
			{
				return AppData.FolderDataVersion;
			}
		}

		public static int TaskDataVersion
		{
			get
			{
				return AppData.TaskDataVersion;
			}
		}

		public static bool IsTrial { get; private set; }

		public static string ChannelName
		{
			get { return APP_CHANNEL_NAME; }
		}

		/// <summary>
		/// Runs on both launch and activation, so IsTrial is read again each time the app comes
		/// back to the foreground.
		/// </summary>
		private static void CheckLicense()
		{
			var my_license = new LicenseInformation();
			IsTrial = my_license.IsTrial();
		}

		public static void Clear()
		{
			_mainViewModel.Clear();
			AppSettings.Clear();
			AppData.Clear();
		}

		public static List<ModificationInfo<object>> GetModifiedObjects()
		{
			return AppData.GetModifiedObjects(-1);
		}

		public static Task GetModifiedTask(Task task)
		{
			return AppData.GetModifiedTask(task);
		}

		public static TodayTasks GetTodayTasks(DateTime date)
		{
			return AppData.GetTodayTasks(date);
		}

		/// <summary>
		/// Answers false when the stored data could not be loaded and was reset.
		/// </summary>
		public static bool InitializeFromStorage(bool isDataLoaded)
		{
			bool loaded = AppData.Initialize(isDataLoaded);
            if (!loaded)
			{
				// Zero sync times make the next sync start from nothing rather than from times
				// that belonged to the discarded data.
				AppSettings.FoldersSyncTime = AppSettings.TasksSyncTime = 0;
			}
			// The app calls this on launch and on each activation: the handler is subscribed once.
			AppData.SyncDataCompleted -= OnSyncDataComplete;
			AppData.SyncDataCompleted += OnSyncDataComplete;
			return loaded;
		}

		public static bool SyncDataAsync()
		{
			// The stored folder and task sync times are passed so the sync starts from them; the
			// result says whether a sync was started, which FolderListPage uses to decide whether
			// to wait for SyncDataCompleted.
			return AppData.SyncDataAsync(AppSettings.Ticket, AppSettings.FoldersSyncTime, AppSettings.TasksSyncTime);
		}

		/// <summary>
		/// A negative time means that part was not synced, so its stored value is kept. For
		/// example, folders 500 and tasks -1 store only the folder time and save once. Settings are
		/// written before listeners run, so they see the new times. A failed sync changes nothing
		/// but is still reported.
		/// </summary>
		private static void OnSyncDataComplete(bool success, long foldersSyncTime, long tasksSyncTime)
		{
			if (success)
			{
				if (foldersSyncTime >= 0)
				{
					AppSettings.FoldersSyncTime = foldersSyncTime;
				}
				if (tasksSyncTime >= 0)
				{
					AppSettings.TasksSyncTime = tasksSyncTime;
				}
				if (foldersSyncTime >= 0 || tasksSyncTime >= 0)
				{
					AppSettings.Save();
				}
			}
			if (SyncDataCompleted != null)
			{
				SyncDataCompleted(success);
			}
		}

		public static void InvalidateData(bool doDeltaSync)
		{
			AppData.InvalidateData(doDeltaSync);
		}

		public static void SetReminder(Task task)
		{
			string task_id = task.Id.ToString();
			Reminder reminder = ScheduledActionService.Find(task_id) as Reminder;
			SetReminder(task, reminder);
		}

		/// <summary>
		/// When the task has a reminder, the registered one is updated or a new one is created;
		/// when it has none, any registered reminder is removed.
		/// </summary>
		private static void SetReminder(Task task, Reminder reminder)
		{
			string task_id = task.Id.ToString();
			if (task.HasReminder)
			{
				bool is_old = true;
				if (reminder == null)
				{
					reminder = new Reminder(task_id);
					is_old = false;
				}
				string desc = task.Description;
				// Converted to local time both for the comparison with the stored BeginTime and
				// for the new value.
				DateTime reminder_time = task.ReminderDateTime.ToLocalTime();
				// A reminder is only written when its time, title or content changed; when all
				// three match, reminder becomes null, so neither Replace nor Add runs.
				if (reminder.BeginTime != reminder_time || reminder.Title != task.Subject ||
					reminder.Content != desc)
				{
					reminder.Title = task.Subject;
					reminder.Content = desc;
					reminder.BeginTime = reminder_time;
					// The reminder expires an hour after it fires, so a 09:00 start expires at
					// 10:00; it never repeats.
					reminder.ExpirationTime = reminder_time.AddHours(1);
					reminder.RecurrenceType = RecurrenceInterval.None;
					// Tapping the reminder opens TaskPage for this task id.
					reminder.NavigationUri = new Uri("/TaskPage.xaml?tile=true&id=" + task_id, UriKind.Relative);
				}
				else
				{
					// Reminder is unchanged
					reminder = null;
				}

				if (reminder != null)
				{
					// Replace is used for a reminder found in the scheduler and Add for a new one,
					// because Add rejects a name that is already registered.
					if (is_old)
					{
						ScheduledActionService.Replace(reminder);
					}
					else
					{
						ScheduledActionService.Add(reminder);
					}
				}
			}
			else
			{
				// remove reminder
				if (reminder != null)
				{
					ScheduledActionService.Remove(task_id);
				}
			}
		}

		/// <summary>
		/// Removes every reminder the app has registered, whatever task it belongs to.
		/// </summary>
		public static void ClearReminders()
		{
			IEnumerable<Reminder> reminders = ScheduledActionService.GetActions<Reminder>();
			foreach (Reminder reminder in reminders)
			{
				ScheduledActionService.Remove(reminder.Name);
			}
		}

		/// <summary>
		/// Brings the scheduler's reminders in line with TaskCollection. Each registered reminder
		/// whose name matches a task id is updated or removed by SetReminder. Tasks that need a
		/// reminder but have none get one. Whatever is left in the dictionary afterwards matches no
		/// task and is removed.
		/// </summary>
		private static void SyncReminders()
		{
			var old_reminders = new Dictionary<string, Reminder>();
			IEnumerable<Reminder> reminders = ScheduledActionService.GetActions<Reminder>();
			foreach (var reminder in reminders)
			{
				old_reminders.Add(reminder.Name, reminder);
			}

			foreach (var pair in AppData.TaskCollection)
			{
				string name = pair.Key.ToString();
				if (old_reminders.ContainsKey(name))
				{
					// update the reminder
					SetReminder(pair.Value, old_reminders[name]);
					// Dropping the matched name leaves only stale entries for the final loop.
					old_reminders.Remove(name);
				}
				else
				{
					// add new reminder
					if (pair.Value.HasReminder)
					{
						SetReminder(pair.Value, null);
					}
				}
			}

			// remove stale reminders
			foreach (var pair in old_reminders)
			{
				ScheduledActionService.Remove(pair.Key);
			}
		}

		/// <summary>
		/// The start time is midnight at the start of tomorrow. LastTileUpdate holds the last
		/// scheduled time, so only the first call on a given day starts a schedule, because a
		/// second call computes the same date.
		/// </summary>
		private static void ScheduleTileUpdate()
		{
			DateTime update_time = DateTime.Today.AddDays(1);
			if (AppSettings.LastTileUpdate != update_time)
			{
				var schedule = new ShellTileSchedule()
				{
					Recurrence = UpdateRecurrence.Onetime,
					Interval = UpdateInterval.EveryDay,
					MaxUpdateCount = 3,
					StartTime = update_time,
					RemoteImageUri = new Uri(LanvoNia.TimeRecorderService.GetBackgroundImage(AppSettings.UserName))
				};
				schedule.Start();

				AppSettings.LastTileUpdate = update_time;
				AppSettings.Save();
			}
		}

		public PhoneApplicationFrame RootFrame
		{
			get; private set;
		}

		/// <summary>
		/// The unhandled-exception handler is attached before anything else can throw, and AppData
		/// and AppSettings exist before Launching or Activated use them.
		/// </summary>
		public App()
		{
			UnhandledException += Application_UnhandledException;
			InitializeComponent();
			InitializePhoneApplication();

            // AppData is bound to the date on which the app was constructed.
            AppData = new AppData(DateTime.Today);
            AppSettings = new AppSettings();
		}

		private void OverrideColors()
		{
			OverrideColor("PhoneAccentBrush", "AccentColorKey");
		}

		/// <summary>
		/// Changes the colour of the shared theme brush in place, so every element already using
		/// PhoneAccentBrush shows the new colour without rebinding.
		/// </summary>
		private void OverrideColor(string resName, string newResName)
		{
			((SolidColorBrush)Application.Current.Resources[resName]).Color = (Color)Application.Current.Resources[newResName];
		}

		private void Application_Launching(object sender, LaunchingEventArgs e)
		{
			OverrideColors();
			CheckLicense();
			// The agent is registered only while the app is out of the foreground: launch and
			// activation remove it, and deactivation and closing add it.
			RemovePeriodicAgent();
			InitializeFromStorage(!AppSettings.SyncOnLogin);
			string login_or_main_page = LoginRequest.IsLoginRequired() ? "/LoginPage.xaml?openMainPage=true" : "/MainPage.xaml";
			RootFrame.Navigate(new Uri(login_or_main_page, UriKind.Relative));
		}

		private void Application_Activated(object sender, ActivatedEventArgs e)
		{
			OverrideColors();
			CheckLicense();
			RemovePeriodicAgent();
			// With the view model still present, data is reloaded only when the agent has synced
			// newer data; otherwise it is loaded from storage as on launch.
			if (_mainViewModel != null)
			{
				long folders_sync_time, tasks_sync_time;
				// For example, a stored folder time of 100 and an agent time of 150 trigger a
				// reload, after which the stored time becomes 150; an agent time of 100 or less
				// changes nothing.
				AppData.ReadBackgroundAgentInfo(out folders_sync_time, out tasks_sync_time, true);
				if ((folders_sync_time > AppSettings.FoldersSyncTime) ||
					(tasks_sync_time > AppSettings.TasksSyncTime))
				{
					bool loaded = InitializeFromStorage(true);
					InvalidateData(false);
					// update settings; after a failed load the reset times stay, for a full sync
					if (loaded && folders_sync_time > AppSettings.FoldersSyncTime)
					{
						AppSettings.FoldersSyncTime = folders_sync_time;
					}
					if (loaded && tasks_sync_time > AppSettings.TasksSyncTime)
					{
						AppSettings.TasksSyncTime = tasks_sync_time;
					}
					AppSettings.Save();
					// Reminders are rebuilt because the reloaded tasks can differ from those the
					// current reminders were made for.
					SyncReminders();
				}
			}
			else
			{
				InitializeFromStorage(true);
			}
		}

		private void Application_Deactivated(object sender, DeactivatedEventArgs e)
		{
			// Closing reuses this handler with null arguments, which it does not read.
			StartPeriodicAgent();
		}

		private void Application_Closing(object sender, ClosingEventArgs e)
		{
			Application_Deactivated(sender, null);
		}

		private static void RemovePeriodicAgent()
		{
			// Removal only happens when a PeriodicTask is registered under the agent name.
			PeriodicTask task = ScheduledActionService.Find(APP_PERIODIC_TASK_NAME) as PeriodicTask;
			if (task != null)
			{
				RemoveAgent(APP_PERIODIC_TASK_NAME);
			}
		}

		public static void StartPeriodicAgent()
		{
			// Remove any existing task
			RemovePeriodicAgent();
			// Create the task
			var task = new PeriodicTask(APP_PERIODIC_TASK_NAME);
			task.Description = AppResources.PeriodicTaskDescription;
			// The agent expires one day after the app last left the foreground unless it is
			// registered again.
			task.ExpirationTime = DateTime.Now.AddDays(1);

			// Start the task
			try
			{
				// Add throws InvalidOperationException when the system refuses the agent; the
				// exception is swallowed so deactivation goes on without an agent.
				ScheduledActionService.Add(task);
			}
			catch (InvalidOperationException)
			{
			}
		}

		private static void RemoveAgent(string name)
		{
			try
			{
				// Any failure to remove is ignored, so callers carry on as if the agent were gone.
				ScheduledActionService.Remove(name);
			}
			catch (Exception)
			{
			}
		}

		private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
		{
			// Both failure handlers only break into an attached debugger and do not mark the event
			// as handled.
			if (Debugger.IsAttached)
			{
				Debugger.Break();
			}
		}

		private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
		{
			if (Debugger.IsAttached)
			{
				Debugger.Break();
			}
		}

		#region Phone application initialization

		private static MainViewModel _mainViewModel;
		private bool phoneApplicationInitialized = false;

		/// <summary>
		/// The flag stops a second frame from being created; the frame only becomes visible after
		/// its first navigation completes.
		/// </summary>
		private void InitializePhoneApplication()
		{
			if (phoneApplicationInitialized)
				return;

			RootFrame = new PhoneApplicationFrame();
			RootFrame.Navigated += CompleteInitializePhoneApplication;

			RootFrame.NavigationFailed += RootFrame_NavigationFailed;

			phoneApplicationInitialized = true;
		}

		private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
		{
			// Showing the frame once its first page has loaded means it never appears empty; the
			// handler then detaches so this runs only once.
			if (RootVisual != RootFrame)
				RootVisual = RootFrame;

			RootFrame.Navigated -= CompleteInitializePhoneApplication;
		}

		#endregion
	}
}
