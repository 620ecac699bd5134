/*
 * Automation peer for tab items that adds the automation children of the owning TabControlEx's
 * selected content presenter to the item's own children. When the owner is not a TabControlEx, has
 * no presenter, or the presenter yields no children, the base list is returned unchanged.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;

namespace WPF.Controls
{
	public class CustomTabItemAutomationPeer : TabItemAutomationPeer
	{
		public CustomTabItemAutomationPeer(object owner, System.Windows.Automation.Peers.TabControlAutomationPeer tabControlAutomationPeer)
			: base(owner, tabControlAutomationPeer)
		{
		}

		protected override List<AutomationPeer> GetChildrenCore()
		{
			List<AutomationPeer> baseResult = base.GetChildrenCore();

			TabControlEx tabcontrol = ItemsControlAutomationPeer.Owner as TabControlEx;

			if (tabcontrol == null)
				return baseResult;

			if (tabcontrol.SelectedContentPresenter == null)
				return baseResult;

			// A fresh peer is built for the presenter on every call.
			List<AutomationPeer> contentPresenterResult = new FrameworkElementAutomationPeer(tabcontrol.SelectedContentPresenter).GetChildren();

			if (contentPresenterResult == null)
				return baseResult;

			// A null base list is replaced by the presenter's children instead of being appended
			// to.
			if (baseResult == null)
				return contentPresenterResult;
			else
				baseResult.AddRange(contentPresenterResult);

			return baseResult;
		}
	}
}
