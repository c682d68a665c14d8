// Stand-in for Visual Studio's Microsoft.VisualStudio.Shell.Interop and Microsoft.VisualStudio.OLE.Interop
// types (Visual Studio does not run here): only those that the package in DeviceManager.Vsix names.
namespace Microsoft.VisualStudio.Shell.Interop
{
	/// <summary>
	/// Service type under which the host serves <see cref="IVsShell"/>.
	/// </summary>
	public interface SVsShell
	{
	}

	/// <summary>
	/// The host's shell.
	/// </summary>
	public interface IVsShell
	{
		/// <summary>
		/// Gets the shell property <paramref name="propid"/>, one of <see cref="__VSSPROPID"/>.
		/// </summary>
		int GetProperty(int propid, out object pvar);
	}

	/// <summary>
	/// Shell property ids.
	/// </summary>
	public enum __VSSPROPID
	{
		/// <summary>
		/// The directory of the host's executable (Common7/IDE).
		/// </summary>
		VSSPROPID_InstallDirectory = 1,
	}

	/// <summary>
	/// Message box icons.
	/// </summary>
	public enum OLEMSGICON
	{
		/// <summary>
		/// An error.
		/// </summary>
		OLEMSGICON_CRITICAL = 1,
	}

	/// <summary>
	/// Message box buttons.
	/// </summary>
	public enum OLEMSGBUTTON
	{
		/// <summary>
		/// One OK button.
		/// </summary>
		OLEMSGBUTTON_OK = 0,
	}

	/// <summary>
	/// Message box default buttons.
	/// </summary>
	public enum OLEMSGDEFBUTTON
	{
		/// <summary>
		/// The first button.
		/// </summary>
		OLEMSGDEFBUTTON_FIRST = 0,
	}
}

namespace Microsoft.VisualStudio.OLE.Interop
{
	/// <summary>
	/// A COM service provider.
	/// </summary>
	public interface IServiceProvider
	{
	}
}
