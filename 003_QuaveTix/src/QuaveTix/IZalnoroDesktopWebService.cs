/*
 * Exposes to COM clients a dual interface for starting the web service from a settings string,
 * stopping it, and reading its URL.
 */
using System;
using System.Runtime.InteropServices;
namespace QuaveTix
{
	[Guid("CFCFEF4B-5B88-4121-A5F8-EB0C5ED59259"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]

	public interface IZalnoroDesktopWebService
	{
		// Methods
		[DispId(1)]
		bool Start(string settings, out string error);
		[DispId(2)]
		bool Stop(out string error);
		[DispId(3)]
		string Url { get; }
	}
}
