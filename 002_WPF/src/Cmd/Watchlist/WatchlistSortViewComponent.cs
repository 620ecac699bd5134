/*
 * Creates the sort view, gives it a new WatchlistSortViewModel as its data context, and shows it
 * as the component's content.
 */
using System.Windows;
using System.Windows.Controls;
using ZALNORO.Client.Core.Cmd.Managed;
using WPF.Common;

namespace WPF.Cmd.Watchlist
{
    class WatchlistSortViewComponent : ZalnoroComponent
    {
        public WatchlistSortViewComponent()
        {
            WatchlistSortView view = new WatchlistSortView();
            view.DataContext = new WatchlistSortViewModel();
            Content = view;
        }
    }
}
