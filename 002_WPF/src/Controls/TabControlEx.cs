using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace WPF.Controls
{
	/// <summary>
	/// A tab control whose automation peer exposes the selected page's content beneath each tab
	/// item.
	/// </summary>
	public class TabControlEx : TabControl
	{
		/// <summary>
		/// The presenter that shows the selected tab's content (the template's
		/// PART_SelectedContentHost), or null before the template is applied.
		/// </summary>
		public ContentPresenter SelectedContentPresenter
		{
			get { return GetTemplateChild("PART_SelectedContentHost") as ContentPresenter; }
		}

		protected override AutomationPeer OnCreateAutomationPeer()
		{
			return new CustomTabControlAutomationPeer(this);
		}
	}
}
