using System;
using System.Linq;
using System.Runtime.InteropServices;
using DfsZalnoro;

namespace TelnoTo
{
	////////////////////////////////////////////////////////////////////////////
	//
	// rtd server com interface
	//

	// input pass into exceltd server
	[ComVisible(true)]
	[Guid("13BFB2BD-BC04-48D6-96CC-1B554C4F4EE6")]
	public interface IRtdServerMethod
	{
		// 1. RTD_ExcelTD_Watchlist can return more than one column
		// 2. any column from ZalnoroTikForQuickWatchList
		// 3. any column from ZalnoroTikForGetDetails
		// 4. dynamic column Watchlist
		[return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)]
		Array GetMethodOutputColumns(string method);
	}
}
