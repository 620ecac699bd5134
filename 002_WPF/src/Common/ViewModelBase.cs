/*
 * Base for view models: raises change notification for bindings and runs the subclass's dispose
 * hook on the first Dispose call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WPF.Common
{
	public class ViewModelBase : INotifyPropertyChanged, IDisposable
	{
		public event PropertyChangedEventHandler PropertyChanged;

		private bool ObjectDisposed = false;

		protected void RaisePropertyChanged([CallerMemberName] string propertyName = "")
		{
			if(PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
		{
			// Equal values return false and raise nothing. CallerMemberName supplies the name of
			// the calling property.
			if(EqualityComparer<T>.Default.Equals(field, value))
				return false;
			field = value;
			this.RaisePropertyChanged(propertyName);
			return true;
		}

		protected virtual void OnDispose() { }
		public void Dispose()
		{
			// The flag turns repeat Dispose calls into no-ops. It is set only after OnDispose
			// returns.
			if(!ObjectDisposed)
			{
				OnDispose();
				ObjectDisposed = true;
			}
		}
	}
}
