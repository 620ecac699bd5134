/*
 * Automation peer for W32Control that reports that class name and returns null for its children,
 * so no child peers are exposed.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;

namespace WPF.Controls
{
	internal class W32ControlAutomationPeer : FrameworkElementAutomationPeer
	{
		public W32ControlAutomationPeer(FrameworkElement owner)
			: base(owner)
		{
		}

		protected override string GetClassNameCore()
		{
			return "W32Control";
		}

		protected override List<AutomationPeer> GetChildrenCore()
		{
			return null;
		}
	}
}
