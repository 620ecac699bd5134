/*
 * Hosts the yellow strip view as this component's content and reports every size change of the
 * view to the base component.
 */
using System.Windows;
using WPF.Common;

namespace WPF.Price.YellowStrip
{
    /// <summary>
    /// Displays important real time information at a glance
    /// </summary>
    public class YellowStripComponent : ZalnoroComponent
    {

        #region Variable
        YellowStripView view;
        YellowStripViewModel viewmodel;
        #endregion

        #region Constructors
        public YellowStripComponent()
        {
            view = new YellowStripView();
            view.SizeChanged += delegate { NotifyComponentSizeChanged(); };
            // The view creates its own view model in its constructor, and the component only reads
            // it back.
            viewmodel = (YellowStripViewModel)view.DataContext;
            Content = view;
        }
        #endregion
    }
}
