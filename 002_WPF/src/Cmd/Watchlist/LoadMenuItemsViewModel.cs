/*
 * An observable list of load menu entries. newItem builds a LoadMenuItemModel from its arguments
 * and appends it, which notifies bound views.
 */
using System;
using System.Collections.ObjectModel;
using WPF.Common;

namespace WPF.Cmd.Watchlist
{
    public class LoadMenuItemsViewModel : ObservableCollection<LoadMenuItemModel>
    {
        public void newItem(WLTYPE type,string wlCode, string description, Action<Object> load, Action<Object> delete)
        {
            var n = new LoadMenuItemModel(type,wlCode,description,load,delete);
            this.Add(n);
        }
    }
}
