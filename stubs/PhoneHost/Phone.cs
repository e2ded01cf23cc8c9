// A stand-in for the phone itself: the app's process. It runs each command on the UI thread, then
// the dispatcher queue until it is idle (network replies included), and prints the screen.

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.StandIn;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using ShakeGestures;
using Tomers.Phone.Controls;

namespace MelneRia.Host
{
	/// <summary>
	/// Commands: type NAME TEXT, tap NAME, check NAME, uncheck NAME, select NAME INDEX,
	/// date NAME yyyy-MM-dd, time NAME HH:mm, slide NAME VALUE, appbar N|TEXT, menu N|TEXT,
	/// choose N, back, open URI, shake, deactivate, activate, close, agent [resource], tiles,
	/// reminders, wait SECONDS, screen. NAME#K is the K-th shown element of that name (counted from
	/// 0), as the rows of a list repeat their template's names.
	/// </summary>
	public class Phone
	{
		private static readonly TimeSpan IDLE_TIMEOUT = TimeSpan.FromSeconds(30);
		private const string AGENT_NAME = "MelneRiaPeriodicAgent";

		private readonly TextWriter _output;
		private readonly Func<string> _readLine;
		private readonly Queue<string> _lines = new Queue<string>();
		private StringBuilder _shown;
		private int _launched;

		public Phone(TextWriter output, Func<string> readLine)
		{
			_output = output;
			_readLine = readLine;
			PhoneScreen.MessageBoxHandler = ShowMessageBox;
		}

		public bool HasEnded
		{
			get { return PhoneScreen.HasExited; }
		}

		/// <summary>
		/// Runs the lines, each command followed by the screen; lines a command asks for (a message
		/// box's answer) are taken from the same list. Returns what was shown.
		/// </summary>
		public string Execute(string[] lines)
		{
			_shown = new StringBuilder();
			foreach (string line in lines)
				_lines.Enqueue(line);
			while (_lines.Count > 0)
			{
				string line = _lines.Dequeue().Trim();
				if (line.Length == 0)
					continue;
				try
				{
					Run(line);
					Pump();
				}
				catch (Exception e)
				{
					Print("error: " + e.Message);
					Pump();
				}
				Print(Screen());
			}
			return _shown.ToString();
		}

		private void Print(string text)
		{
			_shown.AppendLine(text);
			_output.WriteLine(text);
			_output.Flush();
		}

		private static void Pump()
		{
			PhoneScreen.Dispatcher.RunUntilIdle(IDLE_TIMEOUT);
		}

		#region Commands

		private void Run(string line)
		{
			string[] words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
			string command = words[0];
			string name = words.Length > 1 ? words[1] : null;
			string rest = words.Length > 2 ? words[2] : null;
			switch (command)
			{
				case "start":
					if (_launched++ == 0)
					{
						new MelneRiaApp.App();
						PhoneApplicationService.Current.RaiseLaunching();
					}
					break;
				case "type":
					FrameworkElement box = Find(name);
					// The whole text is set in one step and then a single KeyUp with Key.Unknown
					// is raised. This differs from the phone, where each typed key raises its own
					// KeyUp carrying that key.
					if (box is PasswordBox)
						((PasswordBox)box).Password = rest ?? string.Empty;
					else
						((TextBox)box).Text = rest ?? string.Empty;
					// The keyboard's last key comes up, as after each key typed on the phone.
					box.RaiseKeyUp(System.Windows.Input.Key.Unknown);
					break;
				case "tap":
					FrameworkElement target = Find(name);
					if (target is ButtonBase)
						((ButtonBase)target).PerformClick();
					else
						target.PerformTap();
					break;
				case "check":
				case "uncheck":
					SetChecked(Find(name), command == "check");
					break;
				case "select":
					((Selector)Find(name)).SelectedIndex = int.Parse(rest);
					break;
				case "date":
					((DateTimePickerBase)Find(name)).Value = DateTime.ParseExact(rest, "yyyy-MM-dd", CultureInfo.InvariantCulture);
					break;
				case "time":
					TimeSpan time = TimeSpan.ParseExact(rest, "h\\:mm", CultureInfo.InvariantCulture);
					((DateTimePickerBase)Find(name)).Value = DateTime.Today + time;
					break;
				case "slide":
					((RangeBase)Find(name)).Value = double.Parse(rest, CultureInfo.InvariantCulture);
					break;
				case "appbar":
					ClickBarItem(PhoneScreen.Page.ApplicationBar.Buttons, line.Substring(7));
					break;
				case "menu":
					ClickBarItem(PhoneScreen.Page.ApplicationBar.MenuItems, line.Substring(5));
					break;
				case "choose":
					Choose(int.Parse(name));
					break;
				case "back":
					PhoneScreen.PressBackKey();
					break;
				case "open":
					PhoneScreen.Frame.Navigate(new Uri(name, UriKind.Relative));
					break;
				case "shake":
					ShakeGesturesHelper.Instance.Shake();
					break;
				case "deactivate":
					PhoneApplicationService.Current.RaiseDeactivated();
					break;
				case "activate":
					PhoneApplicationService.Current.RaiseActivated();
					break;
				case "close":
					PhoneApplicationService.Current.RaiseClosing();
					break;
				case "agent":
					RunAgentProcess(name == "resource");
					break;
				case "tiles":
					foreach (ShellTile tile in ShellTile.ActiveTiles)
					{
						StandardTileData data = tile.CurrentData;
						Print(string.Format("tile {0}: title \"{1}\", count {2}, back title \"{3}\", back \"{4}\", background {5}",
							tile.NavigationUri, data.Title, data.Count, data.BackTitle, data.BackContent, data.BackgroundImage));
					}
					break;
				case "reminders":
					foreach (ScheduledAction action in ScheduledActionService.GetActions<ScheduledAction>())
					{
						Reminder reminder = action as Reminder;
						Print(reminder == null
							? string.Format("scheduled task {0}", action.Name)
							: string.Format("reminder {0}: \"{1}\" at {2:yyyy-MM-dd HH:mm}, opens {3}", reminder.Name, reminder.Title, reminder.BeginTime, reminder.NavigationUri));
					}
					break;
				case "wait":
					PhoneScreen.Dispatcher.RunFor(TimeSpan.FromSeconds(double.Parse(name, CultureInfo.InvariantCulture)));
					break;
				case "screen":
					break;
				default:
					throw new ArgumentException("unknown command: " + command);
			}
		}

		private static void SetChecked(FrameworkElement element, bool isChecked)
		{
			if (element is ToggleSwitch)
				((ToggleSwitch)element).IsChecked = isChecked;
			else
				((ToggleButton)element).IsChecked = isChecked;
		}

		private static void ClickBarItem(System.Collections.IList items, string which)
		{
			int index;
			foreach (IApplicationBarMenuItem item in items)
			{
				if (item.Text == which || (int.TryParse(which, out index) && items.IndexOf(item) == index))
				{
					if (item is ApplicationBarIconButton)
						((ApplicationBarIconButton)item).PerformClick();
					else
						((ApplicationBarMenuItem)item).PerformClick();
					return;
				}
			}
			throw new ArgumentException("no such item: " + which);
		}

		private static void Choose(int index)
		{
			if (NotificationList.Current != null)
				NotificationList.Current.Choose(index);
			else if (NotificationBox.Current != null)
				NotificationBox.Current.Choose(index);
			else
				throw new InvalidOperationException("nothing to choose from");
		}

		/// <summary>
		/// The shown element with the name (NAME#K: the K-th of them) on the page.
		/// </summary>
		private static FrameworkElement Find(string name)
		{
			int k = 0;
			int hash = name.IndexOf('#');
			if (hash > 0)
			{
				k = int.Parse(name.Substring(hash + 1));
				name = name.Substring(0, hash);
			}
			FrameworkElement found = PhoneScreen.Descendants(PhoneScreen.Page).OfType<FrameworkElement>()
				.Where(item => item.Name == name && PhoneScreen.IsShown(item)).Skip(k).FirstOrDefault();
			if (found == null)
				throw new ArgumentException("nothing shown is named " + name);
			return found;
		}

		/// <summary>
		/// The phone's modal message box: shown, then answered by the next line (choose N, or back
		/// for no answer).
		/// </summary>
		private MessageBoxResult ShowMessageBox(string text, string caption, MessageBoxButton button)
		{
			Print(string.Format("message box \"{0}\": {1}\n  0: ok{2}", caption, text, button == MessageBoxButton.OKCancel ? "\n  1: cancel" : string.Empty));
			// Unlike the phone's MessageBox.Show, which waits for the user's tap, the answer here
			// is the next queued line, or a line read from input. Any line other than choose 0 or
			// choose 1 gives None and is used up without being run as a command.
			string answer = _lines.Count > 0 ? _lines.Dequeue() : (_readLine != null ? _readLine() : null);
			if (answer == null)
				throw new InvalidOperationException("the message box was not answered");
			answer = answer.Trim();
			if (answer == "choose 0")
				return MessageBoxResult.OK;
			return answer == "choose 1" ? MessageBoxResult.Cancel : MessageBoxResult.None;
		}

		#endregion

		#region Screen

		private static string Screen()
		{
			StringBuilder sb = new StringBuilder();
			if (PhoneScreen.HasExited)
				return "(the app has ended)";
			PhoneApplicationPage page = PhoneScreen.Page;
			if (page == null)
				return "(no page)";
			sb.AppendLine("== " + PhoneScreen.Frame.CurrentSource + " ==");
			Describe(page, sb);
			IApplicationBar bar = page.ApplicationBar;
			if (bar != null && bar.IsVisible)
			{
				AppendBar(sb, "appbar", bar.Buttons);
				AppendBar(sb, "menu", bar.MenuItems);
			}
			ProgressIndicator progress = SystemTray.GetProgressIndicator(page);
			if (progress != null && progress.IsVisible)
				sb.AppendLine("progress: " + progress.Text);
			if (NotificationBox.Current != null)
			{
				sb.AppendLine(string.Format("notification \"{0}\": {1}", NotificationBox.Current.Title, NotificationBox.Current.Message));
				AppendCommands(sb, NotificationBox.Current.Commands.Select(item => item.Content));
			}
			if (NotificationList.Current != null)
			{
				sb.AppendLine("command list:");
				AppendCommands(sb, NotificationList.Current.Commands.Select(item => item.Content));
			}
			foreach (object task in LaunchedTasks.Shown)
				sb.AppendLine("launched: " + task);
			LaunchedTasks.Shown.Clear();
			return sb.ToString().TrimEnd();
		}

		private static void AppendBar(StringBuilder sb, string kind, System.Collections.IList items)
		{
			int i = 0;
			foreach (IApplicationBarMenuItem item in items)
				sb.AppendLine(string.Format("{0} {1}: {2}{3}", kind, i++, item.Text, item.IsEnabled ? string.Empty : " (disabled)"));
		}

		private static void AppendCommands(StringBuilder sb, IEnumerable<string> commands)
		{
			int i = 0;
			foreach (string command in commands)
				sb.AppendLine(string.Format("  {0}: {1}", i++, command));
		}

		/// <summary>
		/// Every shown named element with what a user sees of it; a list's rows as the texts of
		/// their template.
		/// </summary>
		private static void Describe(DependencyObject node, StringBuilder sb)
		{
			UIElement element = node as UIElement;
			if (element != null && !PhoneScreen.IsShown(element))
				return;
			FrameworkElement named = node as FrameworkElement;
			string value = named != null && !string.IsNullOrEmpty(named.Name) ? ValueOf(named) : null;
			if (node is Microsoft.Advertising.Mobile.UI.AdControl)
				sb.AppendLine("ad");
			else if (node is TextBlock && value == null && !string.IsNullOrEmpty(((TextBlock)node).Text))
				sb.AppendLine(Quote(((TextBlock)node).Text));
			if (value != null)
				sb.AppendLine(string.Format("{0}: {1}{2}", named.Name, value, named is Control && !((Control)named).IsEnabled ? " (disabled)" : string.Empty));
			// A named button's text is already shown with its name.
			if (value != null && node is ButtonBase && ((ButtonBase)node).Content is string)
				return;

			ItemsControl list = node as ItemsControl;
			if (list != null && !(list is Pivot) && !(list is ListPicker))
			{
				int i = 0;
				foreach (DependencyObject row in PhoneScreen.Rows(list))
				{
					Selector selector = list as Selector;
					string mark = selector != null && selector.SelectedIndex == i ? "*" : " ";
					sb.AppendLine(string.Format("  {0}{1}: {2}", mark, i++, string.Join(" | ", PhoneScreen.Texts(row))));
				}
				return;
			}
			int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(node);
			for (int i = 0; i < count; i++)
				Describe(System.Windows.Media.VisualTreeHelper.GetChild(node, i), sb);
		}

		private static string ValueOf(FrameworkElement element)
		{
			if (element is TextBlock)
				return Quote(((TextBlock)element).Text);
			if (element is TextBox)
				return "box " + Quote(((TextBox)element).Text);
			if (element is PasswordBox)
				return "password " + Quote(new string('*', ((PasswordBox)element).Password.Length));
			if (element is ToggleSwitch)
				return string.Format("switch {0} {1}", ((ToggleSwitch)element).Header, ((ToggleSwitch)element).IsChecked == true ? "on" : "off");
			if (element is ToggleButton)
				return string.Format("{0} {1}", ((ToggleButton)element).IsChecked == true ? "[x]" : "[ ]", ((ToggleButton)element).Content);
			if (element is ButtonBase)
				return "button " + Quote(Convert.ToString(((ButtonBase)element).Content));
			if (element is RangeBase)
				return "slider " + ((RangeBase)element).Value.ToString(CultureInfo.InvariantCulture);
			if (element is DateTimePickerBase)
				return string.Format("picker {0} {1}", ((DateTimePickerBase)element).Header, Quote(((DateTimePickerBase)element).ValueString));
			if (element is ListPicker)
			{
				ListPicker picker = (ListPicker)element;
				return string.Format("picker {0} {1} of {2}", picker.Header, Quote(Convert.ToString(picker.SelectedItem)), string.Join(", ", picker.Items.Cast<object>()));
			}
			if (element is Pivot)
			{
				Pivot pivot = (Pivot)element;
				return string.Format("pivot {0} of {1}", pivot.SelectedIndex, string.Join(", ", pivot.Items.OfType<PivotItem>().Select(item => item.Header)));
			}
			if (element is ItemsControl)
				return "list";
			if (element is Microsoft.Phone.Controls.WebBrowser)
				return "browser " + ((Microsoft.Phone.Controls.WebBrowser)element).Source;
			if (element is Border && element.Parent is Canvas)
				return "mark at top " + Canvas.GetTop(element).ToString(CultureInfo.InvariantCulture);
			return null;
		}

		private static string Quote(string text)
		{
			return "\"" + text + "\"";
		}

		#endregion

		#region Agent

		/// <summary>
		/// Runs the background agent as the phone's scheduler does: in a process of its own, this
		/// host started with --agent, sharing the app's isolated store.
		/// </summary>
		private void RunAgentProcess(bool resourceIntensive)
		{
			string dll = typeof(Phone).Assembly.Location;
			ProcessStartInfo info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet");
			info.ArgumentList.Add(dll);
			info.ArgumentList.Add("--agent");
			if (resourceIntensive)
				info.ArgumentList.Add("resource");
			info.RedirectStandardOutput = true;
			info.UseShellExecute = false;
			using (Process process = Process.Start(info))
			{
				Print(process.StandardOutput.ReadToEnd().TrimEnd());
				process.WaitForExit();
			}
			// The agent wrote the settings in its own process.
			System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Reload();
		}

		/// <summary>
		/// The agent's process: runs MelneRiaAgent.ScheduledAgent once, until it reports completion.
		/// </summary>
		public static int RunAgent(bool resourceIntensive)
		{
			ScheduledTask task = resourceIntensive ? (ScheduledTask)new ResourceIntensiveTask(AGENT_NAME) : new PeriodicTask(AGENT_NAME);
			MelneRiaAgent.ScheduledAgent agent = new MelneRiaAgent.ScheduledAgent();
			Dispatcher dispatcher = Deployment.Current.Dispatcher;
			dispatcher.BeginInvoke(() => agent.Invoke(task));
			// Periodic and resource-intensive tasks both get the same 30 seconds here. The phone
			// gives a periodic task about 25 seconds and a resource-intensive one up to 10
			// minutes.
			DateTime end = DateTime.UtcNow + IDLE_TIMEOUT;
			while (!agent.IsCompleted && DateTime.UtcNow < end)
				dispatcher.RunUntilIdle(TimeSpan.FromSeconds(1));
			Console.WriteLine(agent.IsCompleted ? "agent: completed" : "agent: did not complete");
			return agent.IsCompleted ? 0 : 1;
		}

		#endregion
	}
}
