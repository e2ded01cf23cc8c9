// A stand-in for the phone itself (the host of the app): it starts MelneRiaApp.App, shows its
// screen as text, takes one typed command a line and runs the background agent in a process of
// its own. Each PhoneHost is a phone process of its own: the app and the platform stand-in are
// loaded anew for it, so their static state starts empty, as in a new process on the phone.

using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;

namespace MelneRia.Host
{
	/// <summary>
	/// The phone. Console: one command a line from standard input (see Phone for the commands);
	/// `--agent` runs the background agent once. Tests drive it through Start and Do.
	/// </summary>
	public sealed class PhoneHost
	{
		private readonly object _phone;
		private readonly MethodInfo _execute;
		private readonly PropertyInfo _hasEnded;

		private PhoneHost(TextWriter output, Func<string> readLine)
		{
			string path = typeof(PhoneHost).Assembly.Location;
			PhoneLoadContext context = new PhoneLoadContext(Path.GetDirectoryName(path));
			Type type = context.LoadFromAssemblyPath(path).GetType(typeof(Phone).FullName);
			_phone = Activator.CreateInstance(type, output, readLine);
			_execute = type.GetMethod("Execute");
			_hasEnded = type.GetProperty("HasEnded");
		}

		/// <summary>
		/// Starts the app on a new phone process and returns what its screen shows.
		/// </summary>
		public static PhoneHost Start(out string screen, TextWriter output = null, Func<string> readLine = null)
		{
			PhoneHost host = new PhoneHost(output ?? TextWriter.Null, readLine);
			screen = host.Do("start");
			return host;
		}

		/// <summary>
		/// Runs the lines: a command, then what it asks for (the answer to a message box, for
		/// example). Returns all that was shown meanwhile.
		/// </summary>
		public string Do(params string[] lines)
		{
			try
			{
				return (string)_execute.Invoke(_phone, new object[] { lines });
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		public bool HasEnded
		{
			get { return (bool)_hasEnded.GetValue(_phone); }
		}

		public static int Main(string[] args)
		{
			if (args.Length > 0 && args[0] == "--agent")
			{
				return Phone.RunAgent(args.Length > 1 && args[1] == "resource");
			}
			string screen;
			PhoneHost host = Start(out screen, Console.Out, Console.ReadLine);
			string line;
			// After the app has ended the phone still takes its own commands (reminders, tiles,
			// agent), until quit or the end of the input.
			while ((line = Console.ReadLine()) != null)
			{
				if (line.Trim() == "quit")
				{
					break;
				}
				try
				{
					host.Do(line);
				}
				catch (Exception e)
				{
					Console.WriteLine("error: " + e.Message);
				}
			}
			return 0;
		}

		/// <summary>
		/// Loads the app, the agent, the library and the platform stand-in from the host's folder
		/// anew; everything else comes from the runtime.
		/// </summary>
		private sealed class PhoneLoadContext : AssemblyLoadContext
		{
			private readonly string _folder;

			public PhoneLoadContext(string folder)
			{
				_folder = folder;
			}

			protected override Assembly Load(AssemblyName name)
			{
				string path = Path.Combine(_folder, name.Name + ".dll");
				string[] own = { "MelneRiaApp", "MelneRiaAgent", "LanvoNia", "WindowsPhone", "PhoneHost" };
				return Array.IndexOf(own, name.Name) >= 0 && File.Exists(path) ? LoadFromAssemblyPath(path) : null;
			}
		}
	}
}
