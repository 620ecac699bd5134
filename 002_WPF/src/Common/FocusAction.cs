/*
 * A trigger action that gives focus to its target control, skipping the call when the control
 * already reports focus.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows.Controls;

namespace WPF.Common
{
    public class FocusAction : TargetedTriggerAction<Control>
    {
        protected override void Invoke(object parameter)
        {
            if (!Target.IsFocused)
            {
                Target.Focus();
            }
        }
    }
}
