using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace WPF.Controls
{
	/// <summary>
	/// This class is used to show w32 control.
	/// Any w32 control can be show within this class.
	/// </summary>
	public class W32Control : ContentPresenter
	{
		/// <summary>
		/// Uses a peer that reports no WPF children for the hosted native content.
		/// </summary>
		protected override AutomationPeer OnCreateAutomationPeer()
		{
			return new W32ControlAutomationPeer(this);
		}
	}

	public class W32ControlScrollBar : W32Control
	{
	}
}
