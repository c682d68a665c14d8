// Stand-in for Visual Studio's Microsoft.VisualStudio.Shell API (Visual Studio does not run here):
// only the members that the package in DeviceManager.Vsix uses, plus the one call by which a host loads it.
using System;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Threading;

namespace Microsoft.VisualStudio.Shell
{
	/// <summary>
	/// Hands out services asynchronously.
	/// </summary>
	public interface IAsyncServiceProvider
	{
		/// <summary>
		/// Gets the service registered for <paramref name="serviceType"/>, or null.
		/// </summary>
		Task<object> GetServiceAsync(Type serviceType);
	}

	/// <summary>
	/// Typed access to an <see cref="IAsyncServiceProvider"/>.
	/// </summary>
	public static class ServiceExtensions
	{
		/// <summary>
		/// Gets the service registered for <typeparamref name="TService"/> as <typeparamref name="TInterface"/>, or null.
		/// </summary>
		public static async Task<TInterface> GetServiceAsync<TService, TInterface>(this IAsyncServiceProvider provider)
			where TInterface : class
		{
			return await provider.GetServiceAsync(typeof(TService)) as TInterface;
		}
	}

	/// <summary>
	/// Progress reported while a package loads.
	/// </summary>
	public class ServiceProgressData
	{
	}

	/// <summary>
	/// A package that the host loads asynchronously.
	/// </summary>
	public abstract class AsyncPackage : IAsyncServiceProvider, IServiceProvider
	{
		private IServiceProvider hostServices;

		private OleMenuCommandService commandService;

		/// <summary>
		/// Gets the factory for the host's main thread.
		/// </summary>
		public JoinableTaskFactory JoinableTaskFactory => ThreadHelper.JoinableTaskFactory;

		/// <summary>
		/// Gets a token that is never cancelled, since this stand-in never unloads a package.
		/// </summary>
		public CancellationToken DisposalToken => CancellationToken.None;

		/// <summary>
		/// Loads the package as the host does: on a background thread, with the host's services.
		/// </summary>
		/// <param name="hostServices">Every service but <see cref="IMenuCommandService"/>, which the package serves itself.</param>
		public async Task LoadAsync(IServiceProvider hostServices)
		{
			this.hostServices = hostServices;
			this.commandService = new OleMenuCommandService(hostServices);
			await TaskScheduler.Default;
			await this.InitializeAsync(this.DisposalToken, new Progress<ServiceProgressData>());
		}

		/// <summary>
		/// Gets the package's own command service, or the host's service of that type.
		/// </summary>
		public Task<object> GetServiceAsync(Type serviceType)
		{
			return Task.FromResult(((IServiceProvider)this).GetService(serviceType));
		}

		/// <summary>
		/// Gets the package's own command service, or the host's service of that type.
		/// </summary>
		object IServiceProvider.GetService(Type serviceType)
		{
			if (serviceType == typeof(IMenuCommandService))
			{
				return this.commandService;
			}

			return this.hostServices?.GetService(serviceType);
		}

		/// <summary>
		/// Sets the package up once the host has loaded it.
		/// </summary>
		protected virtual Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
		{
			return Task.CompletedTask;
		}
	}

	/// <summary>
	/// Access to the host's main thread.
	/// </summary>
	public static class ThreadHelper
	{
		/// <summary>
		/// Gets or sets the context that the host creates on its main thread.
		/// </summary>
		public static JoinableTaskContext JoinableTaskContext { get; set; }

		/// <summary>
		/// Gets the factory for the host's main thread.
		/// </summary>
		public static JoinableTaskFactory JoinableTaskFactory => JoinableTaskContext.Factory;

		/// <summary>
		/// Throws unless called on the host's main thread.
		/// </summary>
		public static void ThrowIfNotOnUIThread(string callerMemberName = "")
		{
			if (!JoinableTaskContext.IsOnMainThread)
			{
				// RPC_E_WRONG_THREAD
				throw new COMException($"{callerMemberName} must be called on the UI thread.", unchecked((int)0x8001010E));
			}
		}
	}

	/// <summary>
	/// Shell helpers.
	/// </summary>
	public static class VsShellUtilities
	{
		/// <summary>
		/// Shows a message to the user; with no dialogs here, it is written to standard error and answered OK (1).
		/// </summary>
		public static int ShowMessageBox(IServiceProvider serviceProvider, string message, string title, OLEMSGICON icon, OLEMSGBUTTON msgButton, OLEMSGDEFBUTTON defaultButton)
		{
			Console.Error.WriteLine($"{title}: {message}");
			return 1;
		}
	}

	/// <summary>
	/// The menu command service that a package serves.
	/// </summary>
	public class OleMenuCommandService : MenuCommandService
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="OleMenuCommandService"/> class.
		/// </summary>
		public OleMenuCommandService(IServiceProvider serviceProvider)
			: base(serviceProvider)
		{
		}
	}

	/// <summary>
	/// Registers a package with the host.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public sealed class PackageRegistrationAttribute : Attribute
	{
		/// <summary>
		/// Gets or sets whether the package's resources are managed only.
		/// </summary>
		public bool UseManagedResourcesOnly { get; set; }

		/// <summary>
		/// Gets or sets whether the host may load the package on a background thread.
		/// </summary>
		public bool AllowsBackgroundLoading { get; set; }
	}

	/// <summary>
	/// Names the compiled menu resource of a package.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public sealed class ProvideMenuResourceAttribute : Attribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ProvideMenuResourceAttribute"/> class.
		/// </summary>
		public ProvideMenuResourceAttribute(string resourceID, int version)
		{
			this.ResourceID = resourceID;
			this.Version = version;
		}

		/// <summary>
		/// Gets the name of the menu resource.
		/// </summary>
		public string ResourceID { get; }

		/// <summary>
		/// Gets the version of the menu resource.
		/// </summary>
		public int Version { get; }
	}
}
