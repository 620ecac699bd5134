/*
 * Exposes the combo to UI Automation as a flat list of checkbox peers. GetChildrenCore walks the
 * drop-down list first and then the selected list, taking the CheckBox template part of each
 * generated container. A group entry is added before its children.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Data;

namespace WPF.Controls
{
    internal class SearchableComboCheckBoxAutomationPeer : FrameworkElementAutomationPeer
    {
        public SearchableComboCheckBoxAutomationPeer(FrameworkElement owner) :
            base(owner)
        {
        }

        protected override string GetClassNameCore()
        {
            return "SearchableComboCheckBox";
        }

        protected override List<AutomationPeer> GetChildrenCore()
        {
            var childrenCore = new List<AutomationPeer>();
            var owner = Owner as SearchableComboCheckBox;

            PopulateChildrenCore(owner.SearchableItemsControl, childrenCore);
            PopulateChildrenCore(owner.SelectedList, childrenCore);

            return childrenCore;
        }

        private void PopulateChildrenCore(ListView items, List<AutomationPeer> childrenCore)
        {
            foreach (var item in items.ItemContainerGenerator.Items)
            {
                AddToList(item, items, childrenCore);
                if (item is CollectionViewGroup group)
                {
                    foreach (var subItem in group.Items)
                    {
                        AddToList(subItem, items, childrenCore);
                    }
                }
            }
        }

        private void AddToList(object itemModelUI, ListView items, List<AutomationPeer> childrenCore)
        {
            // Entries with no generated container, or no part named "CheckBox", add no peer.
            if ((items.ItemContainerGenerator.ContainerFromItem(itemModelUI) is Control container) &&
                (container.Template.FindName("CheckBox", container) is CheckBox checkBox))
            {
                var peer = UIElementAutomationPeer.CreatePeerForElement(checkBox);
                if (peer != null)
                    childrenCore.Add(peer);
            }
        }
    }
}
