/*
 * Automation peer for SearchableComboTreeBox that reports that class name and exposes exactly one
 * child, a TreeViewAutomationPeer over the control's SearchableItemsControl.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;

namespace WPF.Controls
{
	internal class SearchableComboTreeBoxAutomationPeer : FrameworkElementAutomationPeer
	{
		public SearchableComboTreeBoxAutomationPeer(FrameworkElement owner)
			: base(owner)
		{
		}

		protected override string GetClassNameCore()
		{
			return "SearchableComboTreeBox";
		}

		protected override List<AutomationPeer> GetChildrenCore()
		{
			List<AutomationPeer> result = new List<AutomationPeer>();
			// The owner must be a SearchableComboTreeBox, or control is null and the next line
			// throws.
			SearchableComboTreeBox control = Owner as SearchableComboTreeBox;

			result.Add(new TreeViewAutomationPeer(control.SearchableItemsControl));

			return result;
		}
	}
}
