/*
 * Declares the COM contracts between Excel and the RTD server. Excel passes a callback to
 * ServerStart, then connects, refreshes and disconnects topics by id through IRtdServer. Also
 * declares the internal column-provider contract and the delegates that carry data and update
 * notifications.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Windows;
using DfsZalnoro;

namespace TelnoTo
{
	////////////////////////////////////////////////////////////////////////////
	//
	// rtd server com interface
	//

	// callback from Excel
	[Guid("A43788C1-D91B-11D3-8F39-00C04F3651B8")]
	public interface IRTDUpdateEvent
	{
		void UpdateNotify();
		int HeartbeatInterval { get; set; }
		void Disconnect();
	}

	// output return to Excel
	[ComVisible(true)]
	[Guid("EC0E6191-DB51-11D3-8F3E-00C04F3651B8")]
	public interface IRtdServer
	{
		int ServerStart(IRTDUpdateEvent callback);
		/// <summary>
		/// For RtdDataService, element 0 of strings names the method, element 1 the '*'-separated
		/// columns, element 2 the row, and the rest are name/value pairs.
		/// </summary>
		[return:MarshalAs(UnmanagedType.Struct)]
		object ConnectData(int topicId, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)]ref Array strings, ref bool newValues);
		[return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)]
		Array RefreshData(ref int topicCount);
		void DisconnectData(int topicId);
		int Heartbeat();
		void ServerTerminate();
	}

	// column data provider for an api method
	internal interface IColumnProvider
	{
		string GetApiMethod();
		object[] GetColumnData(ZalteRenData data);
		object GetColumnDefault();
	}

	internal delegate void RtdDataReadyDelegate(ZalteRenData data);

	internal delegate void RtdDataUpdateDelegate(ZalteRenData data);

	/// <summary>
	/// RtdDataService calls this after replaying a queued refresh, and RtdDataProxies calls it once
	/// when a WatchList request yields only invalid topics.
	/// </summary>
	public delegate void UpdateNotifyDelegate();
}
