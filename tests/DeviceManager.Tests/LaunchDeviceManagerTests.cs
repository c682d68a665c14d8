/*
 * Loads DeviceManagerPackage the way the host program does, with a chosen install directory and
 * optional installation id, then checks what its command and
 * LaunchDeviceManager.Instance.LaunchAsync leave behind. Each test points ANDROID_DEVICES_LOG at a
 * fresh temporary file and reads its lines back. The registry key is checked through the
 * XAMARIN_ANDROID_REGKEY environment variable.
 */
using System;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using DeviceManager.Host;
using DeviceManager.Vsix;
using Microsoft.VisualStudio.ProjectSystem.VS.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Xunit;

namespace DeviceManager.Tests
{
	public class LaunchDeviceManagerTests : IDisposable
	{
		/// <summary>
		/// Walks up from the test output directory to the first directory that holds stubs, so the
		/// install directory is the repository's stub Common7/IDE.
		/// </summary>
		private static readonly string InstallDir = Path.Combine(FindRepositoryRoot(), "stubs", "VisualStudio", "Common7", "IDE");

		/// <summary>
		/// The same command that the host program reads from the Menus.vsct beside the binaries.
		/// </summary>
		private static readonly CommandID Command = Program.ReadToolsButton(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Menus.vsct")).Command;

		private readonly string log = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");

		/// <summary>
		/// xUnit makes a new instance for each test, so each test starts with both variables
		/// cleared and gets its own log path.
		/// </summary>
		public LaunchDeviceManagerTests()
		{
			Environment.SetEnvironmentVariable("XAMARIN_ANDROID_REGKEY", null);
			Environment.SetEnvironmentVariable("MONO_ANDROID_PATH", null);
			Environment.SetEnvironmentVariable("ANDROID_DEVICES_LOG", this.log);
		}

		public void Dispose()
		{
			File.Delete(this.log);
		}

		[Fact]
		public void LoadRegistersTheCommandOfTheMenuButton()
		{
			Host(InstallDir, null, commandService =>
			{
				Assert.NotNull(commandService.FindCommand(Command));
				return Task.CompletedTask;
			});
		}

		[Fact]
		public void CommandStartsTheDeviceManagerWithTheRequiredArguments()
		{
			Host(InstallDir, null, async commandService =>
			{
				Assert.True(commandService.GlobalInvoke(Command));

				var args = await this.ReadLogAsync();
				// Two levels above the install directory, so stubs/VisualStudio/Common7/IDE gives
				// stubs/VisualStudio/MSBuild/Xamarin/Android.
				var monoAndroidPath = Path.GetFullPath(Path.Combine(InstallDir, "..", "..", "MSBuild", "Xamarin", "Android"));
				Assert.Contains("mono-android-path=" + monoAndroidPath, args);
				Assert.Contains("vs-pid=" + Process.GetCurrentProcess().Id, args);
				Assert.Equal(@"SOFTWARE\Xamarin\VisualStudio\17.0\Android", Environment.GetEnvironmentVariable("XAMARIN_ANDROID_REGKEY"));
			});
		}

		[Fact]
		public void MissingInstallDirectoryOrAppLaunchesNothing()
		{
			var emptyDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
			// Covers a directory that does not exist and one that exists but is empty; in both
			// cases no variable may be set and no log may appear.
			foreach (var installDir in new[] { Path.Combine(emptyDir, "missing"), emptyDir })
			{
				Host(installDir, null, async commandService =>
				{
					await LaunchDeviceManager.Instance.LaunchAsync();

					Assert.Null(Environment.GetEnvironmentVariable("XAMARIN_ANDROID_REGKEY"));
					Assert.False(File.Exists(this.log));
				});
			}

			Directory.Delete(emptyDir);
		}

		[Fact]
		public void InstallationIdAndMajorVersionMakeTheRegistryKey()
		{
			Host(InstallDir, new AppId("abc", "17.4"), async commandService =>
			{
				await LaunchDeviceManager.Instance.LaunchAsync("extra");

				// The extra argument is the last line. Version 17.4 keeps only its major part, so
				// with id abc the key ends in 17.0_abc.
				Assert.Equal("extra", (await this.ReadLogAsync()).Last());
				Assert.Equal(@"SOFTWARE\Xamarin\VisualStudio\17.0_abc\Android", Environment.GetEnvironmentVariable("XAMARIN_ANDROID_REGKEY"));
			});
		}

		[Fact]
		public void PresetRegistryKeyAndMonoAndroidPathAreKept()
		{
			Environment.SetEnvironmentVariable("XAMARIN_ANDROID_REGKEY", "preset-key");
			Environment.SetEnvironmentVariable("MONO_ANDROID_PATH", "/preset/android");
			Host(InstallDir, new AppId("abc", "17.4"), async commandService =>
			{
				await LaunchDeviceManager.Instance.LaunchAsync();

				var args = await this.ReadLogAsync();
				Assert.Contains("android-registry=preset-key", args);
				Assert.Contains("mono-android-path=/preset/android", args);
				Assert.Equal("preset-key", Environment.GetEnvironmentVariable("XAMARIN_ANDROID_REGKEY"));
			});
		}

		/// <summary>
		/// Adds IVsAppId only when one is given, loads the package on a MainThread and passes the
		/// package's own command service to body.
		/// </summary>
		private static void Host(string installDir, IVsAppId appId, Func<IMenuCommandService, Task> body)
		{
			var services = new ServiceContainer();
			services.AddService(typeof(SVsShell), new InstallDirectoryShell(installDir));
			if (appId != null)
			{
				services.AddService(typeof(IVsAppId), appId);
			}

			var package = new DeviceManagerPackage();
			MainThread.Run(async delegate
			{
				await package.LoadAsync(services);
				await body((IMenuCommandService)await package.GetServiceAsync(typeof(IMenuCommandService)));
			});
		}

		private static string FindRepositoryRoot()
		{
			var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
			while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
			{
				dir = dir.Parent;
			}

			return dir.FullName;
		}

		private async Task<string[]> ReadLogAsync()
		{
			// Polls up to 100 times, 100 ms apart (about 10 seconds), for the launch to write the
			// log; if it is still missing, ReadAllLines throws.
			for (var i = 0; i < 100 && !File.Exists(this.log); i++)
			{
				await Task.Delay(100);
			}

			return File.ReadAllLines(this.log);
		}

		private sealed class AppId : IVsAppId
		{
			private readonly string installationId;

			private readonly string version;

			public AppId(string installationId, string version)
			{
				this.installationId = installationId;
				this.version = version;
			}

			public int SetSite(Microsoft.VisualStudio.OLE.Interop.IServiceProvider pSP)
			{
				return 0;
			}

			public int GetProperty(int propid, out object pvar)
			{
				// Answers the installation id and the version, and null for any other property id.
				pvar = propid == (int)VSAPropID.VSAPROPID_IsolationInstallationId ? this.installationId
					: propid == (int)VSAPropID.VSAPROPID_IsolationInstallationVersion ? this.version : null;
				return 0;
			}
		}
	}
}
