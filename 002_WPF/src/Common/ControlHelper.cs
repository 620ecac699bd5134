/*
 * Finds related elements in a WPF tree. FindParent climbs the visual tree and steps across popup
 * boundaries. FindChild searches down the logical tree. Both return null when nothing matches.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WPF.Common
{
    public class ControlHelper
    {
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(child);

            // A popup's root has no visual parent. For that one type, the logical Parent is used
            // instead, so the climb can get from popup content back to the element that owns the
            // popup.
            if (parent == null && child.GetType().Name.Equals("PopupRoot", System.StringComparison.OrdinalIgnoreCase))
            {
                FrameworkElement frameworkElement = child as FrameworkElement;
                if (frameworkElement != null)
                    parent = frameworkElement.Parent;
            }

            if (parent == null)
                return null;
            T parentAsT = parent as T;
            if (parentAsT != null)
            {
                return parentAsT;
            }
            else
            {
                // The child itself is never tested; only ancestors are checked. The nearest
                // ancestor that is a T wins.
                return FindParent<T>(parent);
            }
        }

        public static T FindChild<T>(FrameworkElement currentObj) where T : FrameworkElement
        {
            // Depth-first and pre-order, so the first match on the first branch is returned before
            // any sibling is searched. Children that are not FrameworkElements, such as plain
            // strings, are skipped and never descended into.
            foreach (var obj in LogicalTreeHelper.GetChildren(currentObj))
            {
                if (obj is FrameworkElement)
                {
                    FrameworkElement frameworkElement = obj as FrameworkElement;
                    if (frameworkElement is T)
                        return frameworkElement as T;
                    else
                    {
                        T childrenOfChildren = FindChild<T>(frameworkElement);
                        if (childrenOfChildren != null)
                            return childrenOfChildren;
                    }
                }
            }
            return null;
        }
    }
}
