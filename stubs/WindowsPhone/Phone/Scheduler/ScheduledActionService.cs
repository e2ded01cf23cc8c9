// A stand-in for the Windows Phone platform: ScheduledActionService, the phone's register of the
// app's scheduled actions, kept in the app's isolated store so that the agent's process sees it.

using System;
using System.Collections.Generic;
using System.Text.Json;
using Microsoft.Phone;

namespace Microsoft.Phone.Scheduler
{
	/// <summary>
	/// Adds, finds, replaces and removes the app's scheduled actions by name. Every call reads the
	/// register from the isolated store, and every change writes it back, so the app's and the
	/// agent's processes share it; the actions handed out are copies.
	/// </summary>
	public static class ScheduledActionService
	{
		private const string ACTIONS_FILE = "__ScheduledActions";

		public static void Add(ScheduledAction action)
		{
			if (action == null)
			{
				throw new ArgumentNullException("action");
			}
			Change(actions =>
			{
				if (IndexOf(actions, action.Name) >= 0)
				{
					throw new InvalidOperationException("An action named " + action.Name + " is already scheduled.");
				}
				actions.Add(ActionRecord.From(action));
			});
		}

		/// <summary>
		/// The action of that name, or null.
		/// </summary>
		public static ScheduledAction Find(string name)
		{
			List<ActionRecord> actions = PhoneStore.Locked(() => Read());
			int index = IndexOf(actions, name);
			return (index < 0) ? null : actions[index].ToAction();
		}

		/// <summary>
		/// Every action of type T, in the order they were added.
		/// </summary>
		public static IEnumerable<T> GetActions<T>() where T : ScheduledAction
		{
			List<T> result = new List<T>();
			foreach (ActionRecord record in PhoneStore.Locked(() => Read()))
			{
				T action = record.ToAction() as T;
				if (action != null)
				{
					result.Add(action);
				}
			}
			return result;
		}

		/// <summary>
		/// Puts the action in place of the scheduled one of the same name.
		/// </summary>
		public static void Replace(ScheduledAction action)
		{
			if (action == null)
			{
				throw new ArgumentNullException("action");
			}
			Change(actions =>
			{
				int index = IndexOf(actions, action.Name);
				if (index < 0)
				{
					throw new InvalidOperationException("No action named " + action.Name + " is scheduled.");
				}
				actions[index] = ActionRecord.From(action);
			});
		}

		public static void Remove(string name)
		{
			Change(actions =>
			{
				int index = IndexOf(actions, name);
				if (index < 0)
				{
					throw new InvalidOperationException("No action named " + name + " is scheduled.");
				}
				actions.RemoveAt(index);
			});
		}

		private static void Change(Action<List<ActionRecord>> change)
		{
			PhoneStore.Locked(() =>
			{
				List<ActionRecord> actions = Read();
				change(actions);
				PhoneStore.WriteBytes(ACTIONS_FILE, JsonSerializer.SerializeToUtf8Bytes(actions));
			});
		}

		private static List<ActionRecord> Read()
		{
			byte[] bytes = PhoneStore.ReadBytes(ACTIONS_FILE);
			return (bytes == null) ? new List<ActionRecord>() : JsonSerializer.Deserialize<List<ActionRecord>>(bytes);
		}

		private static int IndexOf(List<ActionRecord> actions, string name)
		{
			return actions.FindIndex(action => action.Name == name);
		}

		/// <summary>
		/// A scheduled action as the store keeps it. Times are kept as ticks and kind, so they
		/// come back exactly as set.
		/// </summary>
		private sealed class ActionRecord
		{
			public string Kind { get; set; }

			public string Name { get; set; }

			public long BeginTicks { get; set; }

			public DateTimeKind BeginKind { get; set; }

			public long ExpirationTicks { get; set; }

			public DateTimeKind ExpirationKind { get; set; }

			public string Title { get; set; }

			public string Content { get; set; }

			public RecurrenceInterval RecurrenceType { get; set; }

			public string NavigationUri { get; set; }

			public string Description { get; set; }

			public static ActionRecord From(ScheduledAction action)
			{
				ActionRecord record = new ActionRecord
				{
					Kind = action.GetType().Name,
					Name = action.Name,
					BeginTicks = action.BeginTime.Ticks,
					BeginKind = action.BeginTime.Kind,
					ExpirationTicks = action.ExpirationTime.Ticks,
					ExpirationKind = action.ExpirationTime.Kind
				};
				ScheduledNotification notification = action as ScheduledNotification;
				if (notification != null)
				{
					record.Title = notification.Title;
					record.Content = notification.Content;
					record.RecurrenceType = notification.RecurrenceType;
				}
				Reminder reminder = action as Reminder;
				if (reminder != null && reminder.NavigationUri != null)
				{
					record.NavigationUri = reminder.NavigationUri.OriginalString;
				}
				ScheduledTask task = action as ScheduledTask;
				if (task != null)
				{
					record.Description = task.Description;
				}
				return record;
			}

			public ScheduledAction ToAction()
			{
				ScheduledAction action;
				switch (Kind)
				{
					case "Reminder":
						action = new Reminder(Name)
						{
							Title = Title,
							Content = Content,
							RecurrenceType = RecurrenceType,
							NavigationUri = (NavigationUri == null) ? null : new Uri(NavigationUri, UriKind.RelativeOrAbsolute)
						};
						break;
					case "PeriodicTask":
						action = new PeriodicTask(Name) { Description = Description };
						break;
					case "ResourceIntensiveTask":
						action = new ResourceIntensiveTask(Name) { Description = Description };
						break;
					default:
						throw new InvalidOperationException("The store holds an unknown kind of scheduled action: " + Kind);
				}
				action.BeginTime = new DateTime(BeginTicks, BeginKind);
				action.ExpirationTime = new DateTime(ExpirationTicks, ExpirationKind);
				return action;
			}
		}
	}
}
