using System;
using System.Windows;
using System.Windows.Input;

namespace WPF.Common
{
	/// <summary>
	/// ICommand over a parameterless action; the command parameter is ignored by both CanExecute
	/// and Execute.
	/// </summary>
	public class DelegateCommand : ICommand
	{
		private readonly Action _executeMethod;
		private readonly Func<bool> _canExecute;
			 
		/// <summary>
		/// A null canExecute makes the command always executable.
		/// </summary>
		public DelegateCommand(Action executeMethod, Func<bool> canExecute = null)
		{
			if (executeMethod == null)
				throw new ArgumentNullException("execute");
			_executeMethod = executeMethod;
			_canExecute = canExecute;
		}
			 
		public bool CanExecute(object parameter)
		{
			return _canExecute == null || _canExecute();
		}
		public event EventHandler CanExecuteChanged;

		/// <summary>
		/// WPF does not re-query CanExecute by itself here, so callers must raise this when the
		/// canExecute result may have changed.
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
}
