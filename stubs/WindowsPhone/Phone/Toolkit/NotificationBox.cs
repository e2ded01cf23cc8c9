// A stand-in for the Windows Phone platform: Tomer Shamam's NotificationBox and NotificationList,
// modal choices shown over the page.

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Tomers.Phone.Controls
{
	/// <summary>
	/// A modal box with a title, a message and a button per command. The open box is Current,
	/// for the host to show; the host answers it with Choose (the user tapped a command) or Close
	/// (the back key closed it, without running a command). Opening a box or list closes any
	/// other one open.
	/// </summary>
	public class NotificationBox : Control
	{
		private NotificationBox(string title, string message, NotificationBoxCommand[] commands)
		{
			Title = title;
			Message = message;
			Commands = new ReadOnlyCollection<NotificationBoxCommand>(commands);
		}

		/// <summary>
		/// The box open now, or null.
		/// </summary>
		public static NotificationBox Current { get; private set; }

		public string Title { get; private set; }

		public string Message { get; private set; }

		public IList<NotificationBoxCommand> Commands { get; private set; }

		public static void Show(string title, string message, params NotificationBoxCommand[] commands)
		{
			NotificationList.CloseCurrent();
			Current = new NotificationBox(title, message, (NotificationBoxCommand[])commands.Clone());
		}

		/// <summary>
		/// Closes the box and runs the action of the command at that index (from 0).
		/// </summary>
		public void Choose(int index)
		{
			NotificationBoxCommand command = Commands[index];
			Close();
			command.Action();
		}

		public void Close()
		{
			if (Current == this)
			{
				Current = null;
			}
		}

		internal static void CloseCurrent()
		{
			Current = null;
		}
	}

	public class NotificationBoxCommand
	{
		public NotificationBoxCommand(string content, Action action)
		{
			Content = content;
			Action = action;
		}

		public string Content { get; private set; }

		public Action Action { get; private set; }
	}

	/// <summary>
	/// A modal list of commands. The open list is Current, for the host to show; the host answers
	/// it with Choose (the user tapped a command) or Close (the back key closed it, without
	/// running a command). Opening a box or list closes any other one open.
	/// </summary>
	public class NotificationList : Control
	{
		private NotificationList(NotificationListCommand[] commands)
		{
			Commands = new ReadOnlyCollection<NotificationListCommand>(commands);
		}

		/// <summary>
		/// The list open now, or null.
		/// </summary>
		public static NotificationList Current { get; private set; }

		public IList<NotificationListCommand> Commands { get; private set; }

		public static void Show(params NotificationListCommand[] commands)
		{
			NotificationBox.CloseCurrent();
			Current = new NotificationList((NotificationListCommand[])commands.Clone());
		}

		/// <summary>
		/// Closes the list and runs the action of the command at that index (from 0).
		/// </summary>
		public void Choose(int index)
		{
			NotificationListCommand command = Commands[index];
			Close();
			command.Action();
		}

		public void Close()
		{
			if (Current == this)
			{
				Current = null;
			}
		}

		internal static void CloseCurrent()
		{
			Current = null;
		}
	}

	public class NotificationListCommand
	{
		public NotificationListCommand(string content, bool isChecked, Action action)
		{
			Content = content;
			IsChecked = isChecked;
			Action = action;
		}

		public string Content { get; private set; }

		/// <summary>
		/// Shown as a check mark beside the command.
		/// </summary>
		public bool IsChecked { get; private set; }

		public Action Action { get; private set; }
	}
}
