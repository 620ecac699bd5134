/*
 * Three ICommand wrappers over delegates for WPF bindings: a parameterless one, a typed one that
 * casts the command parameter to T, and one that takes the raw object. The first two raise
 * CanExecuteChanged only when RaiseCanExecuteChanged is called. RelayCommand forwards
 * subscriptions to CommandManager.RequerySuggested, so WPF's own requery re-checks it.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace WPF.Common
{
	public class DelegateCommand : ICommand
	{
		private readonly Action _executeMethod;
		private readonly Func<bool> _canExecute;
			 
		public DelegateCommand(Action executeMethod, Func<bool> canExecute = null)
		{
			if (executeMethod == null)
				throw new ArgumentNullException("execute");
			_executeMethod = executeMethod;
			_canExecute = canExecute;
		}
			 
		public bool CanExecute(object parameter)
		{
			// With no predicate, the command is always enabled.
			return _canExecute == null || _canExecute();
		}
		public event EventHandler CanExecuteChanged;

		/// <summary>
		/// Call this after the state read by the predicate changes, so that bound controls query
		/// CanExecute again.
		/// </summary>
		public void RaiseCanExecuteChanged()
		{
			if (CanExecuteChanged != null)
				CanExecuteChanged (this, EventArgs.Empty);
		}

		public void Execute(object parameter)
		{
			_executeMethod();
		}
	}

	/// <summary>
	/// ICommand over an action that takes the command parameter as a T.
	/// </summary>
	public class DelegateCommand<T> : ICommand
	{
		private readonly Action<T> _executeMethod;
		private readonly Func<T, bool> _canExecute;

		public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecute = null)
		{
			if (executeMethod == null)
				throw new ArgumentNullException("execute");
			_executeMethod = executeMethod;
			_canExecute = canExecute;
		}

		public bool CanExecute(object parameter)
		{
			// The parameter is cast to T. A parameter of another type throws InvalidCastException,
			// and a null parameter throws when T is a non-nullable value type.
			return _canExecute == null || _canExecute((T)parameter);
		}
		public event EventHandler CanExecuteChanged;

		public void RaiseCanExecuteChanged()
		{
			if (CanExecuteChanged != null)
				CanExecuteChanged (this, EventArgs.Empty);
		}

		public void Execute(object parameter)
		{
			_executeMethod((T)parameter);
		}
	}

	/// <summary>
	/// ICommand over an action that takes the command parameter; CanExecute is re-queried with
	/// WPF's requery of commands.
	/// </summary>
	public class RelayCommand : ICommand
	{
		private readonly Action<object> _execute;
		private readonly Predicate<object> _canExecute;

		public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
		{
			if (execute == null)
				throw new ArgumentNullException("execute");
			_execute = execute;
			_canExecute = canExecute;
		}

		public bool CanExecute(object parameter)
		{
			return _canExecute == null || _canExecute(parameter);
		}

		public event EventHandler CanExecuteChanged
		{
			// Handlers go straight to CommandManager.RequerySuggested. CanExecute is re-queried
			// whenever WPF suggests a requery, and this type has no manual raise method.
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		public void Execute(object parameter)
		{
			_execute(parameter);
		}
	}
}
