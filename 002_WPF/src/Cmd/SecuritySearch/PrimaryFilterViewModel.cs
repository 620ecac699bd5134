/*
 * Base view model for a searchable filter combo. WPF commands for select, deselect and
 * set-as-default call abstract handlers that subclasses implement. Injection must fill
 * FilterProperties before PostInjection runs, because PostInjection subscribes SelectionChanged to
 * its SelectionEvent. Subclasses report a pick through SelectedItemsChanged, which raises
 * SelectItem, and ask the host for data through RequestData, which raises RequestDataSdo.
 */
using ZALNORO.Client.Core.Cmd.Managed;
using WPF.Common;
using WPF.Controls;

namespace WPF.Cmd.SecuritySearch
{
	public abstract class PrimaryFilterViewModel : ViewModelBase, ISelectSearchableCombo, IInjectEvents, IComponentRequestSdo
	{
		[Injectable]
		public SecuritySearchFilterProperties FilterProperties { get; internal set; }

		public System.Windows.Input.ICommand SelectedItemCommand { get; internal set; }
		public System.Windows.Input.ICommand DeselectedItemCommand { get; internal set; }

		public System.Windows.Input.ICommand SetAsDefaultCommand { get; internal set; }
		public bool IsDefaultSelected { get; internal set; }

		private string _selectedText = "";
		public string SelectedText {
			get { return _selectedText; }
			// Notifies only when the text actually differs, so assigning the same string again
			// does not refresh bindings.
			internal set { if(value != _selectedText) { _selectedText = value; RaisePropertyChanged("SelectedText"); } }
		}

		public event OnSelectItemHandler SelectItem;

		public PrimaryFilterViewModel ()
		{
			SelectedItemCommand = new DelegateCommand<object>((val) => OnSelectedItem(val));
			DeselectedItemCommand = new DelegateCommand<object>((val) => OnDeselectedItem(val));
			SetAsDefaultCommand = new DelegateCommand<object>((val) => SetAsDefault());
		}

		void IInjectEvents.PostInjection()
		{
			FilterProperties.SelectionEvent += SelectionChanged;
		}

		protected abstract void SelectionChanged(SDO sdo);
		protected abstract void OnSelectedItem(object selItem);
		protected abstract void OnDeselectedItem(object deselItem);

		protected abstract void SetAsDefault();

		protected void SelectedItemsChanged(object selectedItem)
		{
			if (SelectItem != null)
				SelectItem(selectedItem);
		}

		public event RequestDataSdoHandler RequestDataSdo;
		protected int RequestData(SDO sdo, bool bVirtual = false)
		{
			if (RequestDataSdo != null)
				return RequestDataSdo(sdo, bVirtual);
			// Returns -1 when nothing has subscribed, for example before the host component has
			// registered this data context; otherwise the subscriber's result is passed back.
			return -1;
		}
	}
}
