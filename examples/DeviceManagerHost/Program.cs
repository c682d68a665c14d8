// Does Visual Studio's part for the package in DeviceManager.Vsix, and no more: loads DeviceManagerPackage
// with a shell whose install directory is the argument, shows its Tools menu item and runs that
// command for each line typed.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

using DeviceManager.Vsix;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Threading;

namespace DeviceManager.Host
{
	/// <summary>
	/// The host program.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Starts the host; the optional argument is the install directory (Common7/IDE).
		/// </summary>
		public static void Main(string[] args)
		{
			var installDir = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine("stubs", "VisualStudio", "Common7", "IDE"));
			var services = new ServiceContainer();
			services.AddService(typeof(SVsShell), new InstallDirectoryShell(installDir));
			var package = new DeviceManagerPackage();

			MainThread.Run(async delegate
			{
				await package.LoadAsync(services);
				var (text, command) = ReadToolsButton(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Menus.vsct"));
				Console.WriteLine($"Tools > {text}  (command {command.Guid}, {command.ID})");
				Console.WriteLine($"Install directory: {installDir}. Enter runs the command, q quits.");

				var commandService = (IMenuCommandService)await package.GetServiceAsync(typeof(IMenuCommandService));
				while ((await Task.Run(() => Console.ReadLine()) ?? "q") != "q")
				{
					commandService.GlobalInvoke(command);
				}

				// Like Visual Studio, the host closes a moment after it is asked to, so that a launch
				// just started can finish.
				await Task.Delay(1000);
			});
		}

		/// <summary>
		/// Reads the text and command of the Button in a command table (.vsct).
		/// </summary>
		public static (string Text, CommandID Command) ReadToolsButton(string vsctPath)
		{
			XNamespace ns = "http://schemas.microsoft.com/VisualStudio/2005-10-18/CommandTable";
			var table = XDocument.Load(vsctPath).Root;
			var button = table.Descendants(ns + "Button").First();
			var guidSymbol = table.Descendants(ns + "GuidSymbol").First(g => (string)g.Attribute("name") == (string)button.Attribute("guid"));
			var idSymbol = guidSymbol.Elements(ns + "IDSymbol").First(i => (string)i.Attribute("name") == (string)button.Attribute("id"));
			var command = new CommandID(Guid.Parse((string)guidSymbol.Attribute("value")), Convert.ToInt32((string)idSymbol.Attribute("value"), 16));
			return ((string)button.Descendants(ns + "ButtonText").First(), command);
		}
	}

	/// <summary>
	/// The shell service: answers the install directory.
	/// </summary>
	public sealed class InstallDirectoryShell : SVsShell, IVsShell
	{
		private readonly string installDirectory;

		/// <summary>
		/// Initializes a new instance of the <see cref="InstallDirectoryShell"/> class.
		/// </summary>
		public InstallDirectoryShell(string installDirectory)
		{
			this.installDirectory = installDirectory;
		}

		/// <summary>
		/// Gets the install directory for VSSPROPID_InstallDirectory, else null.
		/// </summary>
		public int GetProperty(int propid, out object pvar)
		{
			pvar = propid == (int)__VSSPROPID.VSSPROPID_InstallDirectory ? this.installDirectory : null;
			return 0;
		}
	}

	/// <summary>
	/// The host's main thread: runs the work posted to it, in order, on the thread that started it.
	/// </summary>
	public sealed class MainThread : SynchronizationContext
	{
		private readonly BlockingCollection<KeyValuePair<SendOrPostCallback, object>> queue = new BlockingCollection<KeyValuePair<SendOrPostCallback, object>>();

		/// <summary>
		/// Makes the calling thread the main thread, with ThreadHelper's JoinableTaskContext created
		/// on it, and runs <paramref name="body"/> and the work posted to it until the body ends.
		/// </summary>
		public static void Run(Func<Task> body)
		{
			var mainThread = new MainThread();
			var previous = Current;
			SetSynchronizationContext(mainThread);
			try
			{
				ThreadHelper.JoinableTaskContext = new JoinableTaskContext();
				var task = body();
				task.ContinueWith(t => mainThread.queue.CompleteAdding(), TaskScheduler.Default);
				foreach (var work in mainThread.queue.GetConsumingEnumerable())
				{
					work.Key(work.Value);
				}

				task.GetAwaiter().GetResult();
			}
			finally
			{
				SetSynchronizationContext(previous);
			}
		}

		/// <summary>
		/// Queues <paramref name="d"/> for the main thread; once the host has quit, it is dropped.
		/// </summary>
		public override void Post(SendOrPostCallback d, object state)
		{
			try
			{
				this.queue.Add(new KeyValuePair<SendOrPostCallback, object>(d, state));
			}
			catch (InvalidOperationException)
			{
			}
		}
	}
}
