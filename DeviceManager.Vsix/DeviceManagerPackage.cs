using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

using ProgressReporter = System.IProgress<Microsoft.VisualStudio.Shell.ServiceProgressData>;

namespace DeviceManager.Vsix
{
	/// <summary>
	/// This is the class that implements the package exposed by this assembly.
	/// </summary>
	/// <remarks>
	/// <para>
	/// The minimum requirement for a class to be considered a valid package for Visual Studio
	/// is to implement the IVsPackage interface and register itself with the shell.
	/// This package uses the helper classes defined inside the Managed Package Framework (MPF)
	/// to do it: it derives from the Package class that provides the implementation of the
	/// IVsPackage interface and uses the registration attributes defined in the framework to
	/// register itself and its components with the shell. These attributes tell the pkgdef creation
	/// utility what data to put into .pkgdef file.
	/// </para>
	/// <para>
	/// To get loaded into VS, the package must be referred by &lt;Asset Type="Microsoft.VisualStudio.VsPackage" ...&gt; in .vsixmanifest file.
	/// </para>
	/// </remarks>
	[PackageRegistration(UseManagedResourcesOnly = true, AllowsBackgroundLoading = true)]
	[Guid(PackageGuidString)]

	[ProvideMenuResource("Menus.ctmenu", 1)]

	public sealed class DeviceManagerPackage : AsyncPackage
	{
		/// <summary>
		/// DeviceManagerPackage GUID string.
		/// </summary>
		public const string PackageGuidString = "2329df4f-bdce-4788-9471-291c778b733a";


		#region Package Members

		/// <summary>
		/// The shell may load this package on a background thread because AllowsBackgroundLoading
		/// is set; command setup therefore switches to the main thread first.
		/// </summary>
		protected override async Task InitializeAsync(CancellationToken cancellationToken, ProgressReporter progress)
		{
			await JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);

			// Not passing the cancellation token means command setup cannot be cancelled once it
			// starts, though LaunchDeviceManager.InitializeAsync itself watches DisposalToken.
			await LaunchDeviceManager.InitializeAsync(this);
		}

		#endregion
	}
}
