/*
 * Gives a TabControl a custom UI Automation peer. The peer reports the class name
 * WatchlistTabControl and lists as its children the template's new-tab button, if present,
 * followed by each tab item's generated container. GetChildrenCore reuses the list from the base
 * class: it returns null when the base returns null, and otherwise clears the list and fills it
 * again.
 */
using System.Collections.Generic;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows;

namespace WPF.Cmd.Watchlist
{
    class WatchlistTabControl : TabControl
    {
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // Automation clients see this peer in place of the default TabControl peer.
            return new WatchlistTabItemAutomationPeer(this);
        }
    }

    public class WatchlistTabItemAutomationPeer : TabControlAutomationPeer
    {
        public WatchlistTabItemAutomationPeer(TabControl owner) : base(owner)
        {
        }

        protected override string GetClassNameCore()
        {
            return "WatchlistTabControl";
        }

        protected override List<AutomationPeer> GetChildrenCore()
        {
            var baseChildren = base.GetChildrenCore();
            if (baseChildren == null)
            {
                return null;
            }


            // If the owner is not a TabControl, a fresh base child list is returned unchanged.
            if (!(this.Owner as TabControl is TabControl tabControl))
            {
                return base.GetChildrenCore();
            }

            baseChildren.Clear();

            // FindName returns null when the template has no part with this name, and then only
            // the tabs are listed.
            var newTabButton = tabControl.Template.FindName("PART_NewTabButton", tabControl);
            if (newTabButton != null)
            {
                var buttonPeer = UIElementAutomationPeer.CreatePeerForElement(newTabButton as UIElement);
                if (buttonPeer != null)
                    baseChildren.Add(buttonPeer);
            }

            foreach (var item in tabControl.Items)
            {
                // Items whose containers have not been generated give null here and are left out
                // of the children.
                if (tabControl.ItemContainerGenerator.ContainerFromItem(item) as UIElement is UIElement container)
                {
                    var itemPeer = UIElementAutomationPeer.CreatePeerForElement(container);
                    if (itemPeer != null)
                        baseChildren.Add(itemPeer);
                }
            }

            return baseChildren;
        }
    }
}
