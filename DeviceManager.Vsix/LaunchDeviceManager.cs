/*
 * Registers one menu command with Visual Studio and, when it is invoked, starts the Android device
 * manager executable found under the Visual Studio install directory with administrator elevation.
 * InitializeAsync must run first, on the main thread, to create Instance and bind StartAvdManager
 * to the CommandSet and CommandId pair. On a click, StartAvdManager runs LaunchAsync as a joinable
 * task and shows any exception in a message box. LaunchAsync resolves the install directory
 * through IVsShell and builds the executable path. It fills the XAMARIN_ANDROID_REGKEY and
 * MONO_ANDROID_PATH process variables when unset, then passes them and the current process ID as
 * arguments.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

using ComponentModelDesign = System.ComponentModel.Design;

using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Threading;

using Task = System.Threading.Tasks.Task;
using VSInterop = Microsoft.VisualStudio.ProjectSystem.VS.Interop;

namespace DeviceManager.Vsix
{
	/// <summary>
	/// Command handler
	/// </summary>
	internal sealed class LaunchDeviceManager
	{
		/// <summary>
		/// Command ID.
		/// </summary>
		public const int CommandId = 2;

		/// <summary>
		/// Together with CommandId this forms the CommandID that the menu resource must use for its
		/// button to reach StartAvdManager.
		/// </summary>
		public static readonly Guid CommandSet = new Guid("f6968063-caa7-4e56-8fa5-4cb6a9a47636");

		/// <summary>
		/// The owning package serves as the async service provider and supplies the joinable task
		/// factory for all later calls.
		/// </summary>
		private readonly AsyncPackage package;

		/// <summary>
		/// Initializes a new instance of the <see cref="LaunchDeviceManager"/> class.
		/// </summary>
		/// <param name="package">Owner package, not null.</param>
		/// <param name="commandService">Command service, not null.</param>
		private LaunchDeviceManager(AsyncPackage package, ComponentModelDesign.IMenuCommandService commandService)
		{
			this.package = package ?? throw new ArgumentNullException(nameof(package));
			// Registers StartAvdManager as the handler of the menu command.
			commandService = commandService ?? throw new ArgumentNullException(nameof(commandService));
			commandService.AddCommand(new ComponentModelDesign.MenuCommand(this.StartAvdManager, new ComponentModelDesign.CommandID(CommandSet, CommandId)));
		}

		/// <summary>
		/// Gets the instance of the command.
		/// </summary>
		public static LaunchDeviceManager Instance { get; private set; }

		/// <summary>
		/// Gets the service provider from the owner package.
		/// </summary>
		private IAsyncServiceProvider ServiceProvider
		{
			get
			{
				return this.package;
			}
		}

		/// <summary>
		/// Switches to the main thread under the package's disposal token, so it is cancelled if
		/// the package is disposed first; each call replaces Instance.
		/// </summary>
		public static async Task InitializeAsync(AsyncPackage package)
		{
			await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync(package.DisposalToken);

			ComponentModelDesign.IMenuCommandService commandService = await package.GetServiceAsync<ComponentModelDesign.IMenuCommandService, Microsoft.VisualStudio.Shell.OleMenuCommandService>();
			Instance = new LaunchDeviceManager(package, commandService);
		}

		/// <summary>
		/// Starts the device manager.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event args.</param>
		private void StartAvdManager(object sender, EventArgs e)
		{
			// Menu handlers are expected on the UI thread; this throws otherwise.
			ThreadHelper.ThrowIfNotOnUIThread("StartAvdManager");
			// Runs the launch as a joinable task and shows the user any error it ends with, such as
			// a declined elevation.
			_ = this.package.JoinableTaskFactory.RunAsync(async delegate
			{
				try
				{
					await this.LaunchAsync();
				}
				catch (Exception ex)
				{
					// LaunchAsync may finish on a thread-pool thread, so the handler returns to
					// the main thread before showing UI.
					await this.package.JoinableTaskFactory.SwitchToMainThreadAsync();
					VsShellUtilities.ShowMessageBox(this.package, ex.Message, "Android Device Manager", OLEMSGICON.OLEMSGICON_CRITICAL, OLEMSGBUTTON.OLEMSGBUTTON_OK, OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
				}
			});
		}

		/// <summary>
		/// Returns quietly, starting nothing, when the install directory or the executable is
		/// missing; a null install directory fails the Directory.Exists check.
		/// </summary>
		public async Task LaunchAsync(params string[] args)
		{
			var installDir = await GetInstallDirectoryAsync().ConfigureAwait(false);

			if (!Directory.Exists(installDir))
			{
				return;
			}

			var pathToDeviceManager = GetDeviceManagerPath(installDir);

			// GetDeviceManagerPath returns null on a path error, and File.Exists(null) is false,
			// so that case also returns quietly.
			if (!File.Exists(pathToDeviceManager))
			{
				return;
			}

			string requiredArgs = await GetRequiredArgumentsAsync(installDir).ConfigureAwait(false);

			// With args "a" and "b" this gives "<required> a b"; requiredArgs already ends in a
			// space, so no args leaves two trailing spaces.
			var extraArgs = $"{requiredArgs} {string.Join(" ", args)}";

			// Moves off the UI thread so the process launch does not run there.
			await TaskScheduler.Default;

			// Verb only takes effect with UseShellExecute set; if the user declines elevation
			// Process.Start throws, and the message box in StartAvdManager reports it.
			Process.Start(new ProcessStartInfo(pathToDeviceManager, extraArgs)
			{
				UseShellExecute = true,
				Verb = "runas", // Provides Run as Administrator
			});
		}

		/// <summary>
		/// Builds &lt;install&gt;\Extensions\Xamarin\AndroidDeviceManager\AndroidDevices.exe; a
		/// null or malformed install directory throws inside Combine or GetFullPath and yields
		/// null.
		/// </summary>
		public string GetDeviceManagerPath(string vsInstallDir)
		{
			try
			{
				return Path.GetFullPath(Path.Combine(vsInstallDir, "Extensions", "Xamarin", "AndroidDeviceManager", "AndroidDevices.exe"));
			}
			catch (Exception)
			{
				// Possible GetFullPath argument problem
				return null;
			}
		}

		/// <summary>
		/// Returns null when the shell service is unavailable or the property is missing or not a
		/// string.
		/// </summary>
		public async Task<string> GetInstallDirectoryAsync()
		{
			await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

			string installDirectory = null;

			IVsShell shellSvc = await ServiceProvider.GetServiceAsync<SVsShell, IVsShell>();
			if (shellSvc != null)
			{
				shellSvc.GetProperty((int)__VSSPROPID.VSSPROPID_InstallDirectory, out object installDirectoryObj);

				if (installDirectoryObj != null)
				{
					installDirectory = installDirectoryObj as string;
				}
			}

			return installDirectory;
		}

		/// <summary>
		/// Both setters run before the variables are read, so each value is either inherited from
		/// the environment or a default set here. A result looks like android-registry=KEY
		/// mono-android-path="PATH" vs-pid=1234 with a trailing space; only the path is quoted.
		/// </summary>
		async Task<string> GetRequiredArgumentsAsync(string vsInstallDir)
		{
			// Get additional required information to venture on our own and launch Android Device Manager app

			// 1) Android reg key
			await TrySetXamarinAndroidRegKeyAsync().ConfigureAwait(false);
			// 2) MonoAndroid path
			TrySetMonoAndroidPath(vsInstallDir);

			var androidRegistryKey = System.Environment.GetEnvironmentVariable("XAMARIN_ANDROID_REGKEY");
			var monoAndroidPath = System.Environment.GetEnvironmentVariable("MONO_ANDROID_PATH");

			var currentProcessId = Process.GetCurrentProcess().Id.ToString();

			return $"android-registry={androidRegistryKey} mono-android-path=\"{monoAndroidPath}\" vs-pid={currentProcessId} ";
		}

		/// <summary>
		/// If the install directory is X\Common7\IDE, the candidate is X\MSBuild\Xamarin\Android;
		/// when it does not exist the variable stays unset and the argument becomes empty quotes.
		/// </summary>
		void TrySetMonoAndroidPath(string vsInstallDir)
		{
			const string varName = "MONO_ANDROID_PATH";

			var monoAndroidPath = System.Environment.GetEnvironmentVariable(varName);

			if (string.IsNullOrEmpty(monoAndroidPath))
			{
				monoAndroidPath = Path.GetFullPath(Path.Combine(vsInstallDir, "..", "..", "MSBuild", "Xamarin", "Android"));

				if (Directory.Exists(monoAndroidPath))
				{
					System.Environment.SetEnvironmentVariable(varName, monoAndroidPath, EnvironmentVariableTarget.Process);
				}
			}
		}

		/// <summary>
		/// Keeps any existing value; otherwise derives the key from the installation's major
		/// version and ID.
		/// </summary>
		async Task TrySetXamarinAndroidRegKeyAsync()
		{
			const string varName = "XAMARIN_ANDROID_REGKEY";

			var regKey = System.Environment.GetEnvironmentVariable(varName);

			// Set XAMARIN_ANDROID_REGKEY to use the right VS instance
			if (string.IsNullOrEmpty(regKey))
			{
				// Default to 17.0 major version with null InstallId if we could not determine the VS installation ID
				var installId = string.Empty;
				var version = new Version(17, 0); // 17.0

				await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

				VSInterop.IVsAppId isolatedAppId = await ServiceProvider.GetServiceAsync<VSInterop.IVsAppId, VSInterop.IVsAppId>();
				if (isolatedAppId != null)
				{
					isolatedAppId.GetProperty((int)VSInterop.VSAPropID.VSAPROPID_IsolationInstallationId, out object installIdObj);
					installId = installIdObj as string;

					isolatedAppId.GetProperty((int)VSInterop.VSAPropID.VSAPROPID_IsolationInstallationVersion, out object isolatedVersion);
					// A null or unparsable version fails TryParse and keeps the 17.0 default; a
					// version such as 17.4.1 gives major 17.
					if (Version.TryParse(isolatedVersion as string, out Version parsedVersion))
					{
						version = parsedVersion;
					}
				}

				// Only the major version is used and the minor is always written as 0: ID abc
				// gives SOFTWARE\Xamarin\VisualStudio\17.0_abc\Android, and no ID gives
				// ...\17.0\Android.
				if (!string.IsNullOrEmpty(installId))
				{
					regKey = $"SOFTWARE\\Xamarin\\VisualStudio\\{version.Major}.0_{installId}\\Android";
					System.Environment.SetEnvironmentVariable(varName, regKey, EnvironmentVariableTarget.Process);
				}
				else
				{
					regKey = $"SOFTWARE\\Xamarin\\VisualStudio\\{version.Major}.0\\Android";
					System.Environment.SetEnvironmentVariable(varName, regKey, EnvironmentVariableTarget.Process);
				}
			}
		}
	}
}

namespace Microsoft.VisualStudio.ProjectSystem.VS.Interop
{
	/// <summary>
	/// Property IDs passed to IVsAppId.GetProperty to read the isolation installation ID and
	/// version.
	/// </summary>
	enum VSAPropID
	{
		VSAPROPID_IsolationInstallationId = -8628,
		VSAPROPID_IsolationInstallationVersion = -8629
	}

	//////////////////////////////////////////////////////////////////////////////////////////
	/// IVsAppId
	//////////////////////////////////////////////////////////////////////////////////////////
	[ComImport, Guid("1EAA526A-0898-11d3-B868-00C04F79F802"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	interface IVsAppId
	{
		/// <summary>
		/// COM calls bind by vtable slot, so these methods must keep this order; PreserveSig
		/// returns the HRESULT instead of throwing.
		/// </summary>
		[PreserveSig]
		int SetSite(Microsoft.VisualStudio.OLE.Interop.IServiceProvider pSP);

		/// <summary>
		/// The out VARIANT arrives as an object; callers here read only that value and cast it to
		/// string.
		/// </summary>
		[PreserveSig]
		int GetProperty(
		int propid,
		[MarshalAs(UnmanagedType.Struct)] out object pvar);
	}
}
