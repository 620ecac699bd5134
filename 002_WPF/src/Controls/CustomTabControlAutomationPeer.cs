/*
 * Automation peer for a tab control that reports the class name TabControlEx and creates a
 * CustomTabItemAutomationPeer for each item.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace WPF.Controls
{
	public class CustomTabControlAutomationPeer : TabControlAutomationPeer
	{
		/// <summary>
		/// Constructs a new AutomationPeer.
		/// </summary>
		public CustomTabControlAutomationPeer(TabControl owner)
			: base(owner)
		{
		}

		#region Overrides
		protected override string GetClassNameCore()
		{
			return "TabControlEx";
		}

		protected override ItemAutomationPeer CreateItemAutomationPeer(object item)
		{
			return new CustomTabItemAutomationPeer(item, this);
		}
		#endregion
	}
}
