// Plain stand-in for the Microsoft.Xaml.Behaviors library (not served by any registry here): the
// trigger action base classes that 002's FocusAction derives from.
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>An action that a trigger invokes.</summary>
    public abstract class TriggerAction : DependencyObject
    {
        protected abstract void Invoke(object parameter);
    }

    /// <summary>An action on a target element of type T.</summary>
    public abstract class TargetedTriggerAction<T> : TriggerAction where T : class
    {
        public T Target { get; set; }
    }
}
