/*
 * Handles depth UI commands that arrive as SDO messages with topic DepthUICmds, dispatching on a
 * command string. The commands attach native windows into named W32Control placeholders, size
 * those placeholders with DPI scaling, answer visibility queries, and add or remove secondary
 * board rows. Board rows are built at runtime as grids of bid, ask and scrollbar hosts. Their
 * names carry a "_row" suffix and are registered so that FindName can locate them when
 * SetW32Controls attaches the native handles. A per-control helper routes native size and
 * scrollbar notifications back into the WPF layout and into the view's width recalculation. Other
 * topics, and commands not matched here, go to the base component.
 */
using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using WPF.Common;
using WPF.Controls;
using WPF.Price.YellowStrip;

namespace WPF.Price.Depth
{
    internal class DepthDetailComponent : ZalnoroComponent
    {
        /// <summary>
        /// Links one hosted native control to WPF layout. Native size notifications are copied onto
        /// the placeholder, scrollbar notifications show or hide column 2 of ParentGrid, and width
        /// changes invoke the registered callback with ParentGrid.
        /// </summary>
        private class DepthMFCGridHelper
        {
            private readonly W32Control mCtrl;
            private Action<Grid> childWidthChangedCallback;
            /// <summary>
            /// Scaled system scrollbar width, cached after first use. Zero means it has not been
            /// computed yet, so it is calculated the first time the scrollbar column must be shown.
            /// </summary>
            private double verticalScrollBarWidth;

            /// <summary>
            /// Assigned by SetW32Controls only when the placeholder's parent is a Grid. The width
            /// callback passes it along as is, and GridScrollBarUpdate indexes its columns.
            /// </summary>
            public Grid ParentGrid { get; set; }

            public DepthMFCGridHelper(W32Control ctrl)
            {
                mCtrl = ctrl;
            }

            /// <summary>
            /// Takes arg1 as the new width. Width is written only when it differs, but the
            /// width-changed callback runs on every notification.
            /// </summary>
            public void SizeCallbackWidth(uint arg1, uint arg2)
            {
                if (mCtrl.Width != arg1)
                {
                    mCtrl.Width = arg1;
                }

                childWidthChangedCallback?.Invoke(ParentGrid);
            }

            /// <summary>
            /// Takes arg2 as the new height. Unlike the width path, a height change raises no
            /// callback.
            /// </summary>
            public void SizeCallbackHeight(uint arg1, uint arg2)
            {
                if (mCtrl.Height != arg2)
                {
                    mCtrl.Height = arg2;
                }
            }

            /// <summary>
            /// Column 2 is the scrollbar column that AddGridControls creates at zero width. When
            /// the page exceeds the range, all content fits and the column is hidden. Otherwise the
            /// column takes the DPI-scaled system scrollbar width. Example: vPage 20 with vMax 15
            /// hides the column; vPage 10 with vMax 15 shows it.
            /// </summary>
            internal void GridScrollBarUpdate(NativeMethods.NM_SCROLLBAR obj)
            {
                if (obj.vPage > obj.vMax)
                {
                    ParentGrid.ColumnDefinitions[2].Width = new GridLength(0);
                }
                else
                {
                    if (verticalScrollBarWidth == 0)
                    {
                        verticalScrollBarWidth = DpiScaler.ScaleX(mCtrl, System.Windows.Forms.SystemInformation.VerticalScrollBarWidth);
                    }

                    ParentGrid.ColumnDefinitions[2].Width = new GridLength(verticalScrollBarWidth);
                }
            }

            /// <summary>
            /// Called by SetW32Controls when the VertResize flag is set. Stores the callback and
            /// also re-raises it on visibility and first-size events of the placeholder.
            /// </summary>
            public void RegisterChildWidthChangedCallback(Action<Grid> callback)
            {
                childWidthChangedCallback = callback;

                mCtrl.IsVisibleChanged += MCtrl_IsVisibleChanged;
                mCtrl.SizeChanged += MCtrl_SizeChanged;
            }

            /// <summary>
            /// callbback that unregesters itself after the desired 'firstsized' changed callback action occurs.
            /// in this particular case, we are attaching the SizeChanged event when the control is hidden
            /// and then making sure that the control actually has a width before THEN trying to get a size.
            /// it's rather gruesome having an event handler, but I can't think of a better way
            /// that does exactly what it does.
            /// </summary>
            private void MCtrl_SizeChanged(object sender, SizeChangedEventArgs e)
            {
                // Once the reported new width equals ActualWidth, the handler detaches itself, so
                // this path fires for the first settled width only. Later changes arrive through
                // SizeCallbackWidth or visibility changes.
                if (mCtrl.ActualWidth == e.NewSize.Width)
                {
                    mCtrl.SizeChanged -= MCtrl_SizeChanged;
                    childWidthChangedCallback?.Invoke(ParentGrid);
                }
            }

            /// <summary>
            /// Every time the placeholder becomes visible, the width callback runs again so the
            /// view can measure with real sizes.
            /// </summary>
            private void MCtrl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
            {
                if (((W32Control)sender).IsVisible)
                {
                    childWidthChangedCallback?.Invoke(ParentGrid);
                }
            }
        }

        private DepthDetailView view;
        private DepthDetailViewModel viewmodel;
        private readonly MarketMakersViewModel marketMakersViewModel;

        /// <summary>
        /// The view is created around the view model. The yellow strip and market makers view
        /// models are then read from the DataContext of those child controls in the view; the
        /// as-casts leave them null if the types differ.
        /// </summary>
        public DepthDetailComponent()
        {
            this.viewmodel = new DepthDetailViewModel();
            this.view = new DepthDetailView(viewmodel);
            Content = view;

            viewmodel.YellowStrip = view.YellowStrip.DataContext as YellowStripViewModel;
            marketMakersViewModel = view.MarketMakerDepthGrid.DataContext as MarketMakersViewModel;
        }

        /// <summary>
        /// Returns false for a null sdo and true for the commands fully handled here. SetSize and
        /// SetHeight resize their controls and then continue to the base call, as do commands not
        /// matched.
        /// </summary>
        public override bool OnData(SDO sdo, int? nRequestID)
        {
            if (sdo == null)
            {
                return false;
            }

            if (sdo.Topic != SdoTopic.DepthUICmds)
            {
                return base.OnData(sdo, nRequestID);
            }

            // The command name travels in row 0 of the Dummy field. If the field is absent the
            // result is the empty string, which matches no branch.
            string cmd = SdoHelper.Query(sdo, SdoField.Dummy, 0, "");

            if (cmd == "AttachW32Controls")
            {
                SetW32Controls(sdo);
                return true;
            }
            else if (cmd == "SetSize")
            {
                // Each row names a placeholder and gives its width, which is converted with
                // DpiScaler.ScaleX against the view. Names that do not resolve to a W32Control are
                // skipped.
                for (int row = 0; row < sdo.GetRowCount(SdoField.ObjectName); row++)
                {
                    W32Control ctrl = view.FindName(SdoHelper.Query(sdo, SdoField.ObjectName, row, "")) as W32Control;
                    if (ctrl != null)
                    {
                        ctrl.Width = DpiScaler.ScaleX(view, SdoHelper.Query(sdo, SdoField.ChildWidth, row, 0));
                    }
                }
            }
            else if (cmd == "SetHeight")
            {
                for (int row = 0; row < sdo.GetRowCount(SdoField.ObjectName); row++)
                {
                    W32Control ctrl = view.FindName(SdoHelper.Query(sdo, SdoField.ObjectName, row, "")) as W32Control;
                    if (ctrl != null)
                    {
                        ctrl.Height = DpiScaler.ScaleY(view, SdoHelper.Query(sdo, SdoField.ChildHeight, row, 0));
                    }
                }
            }
            else if (cmd == "ControlVisible")
            {
                // Answers in place in the same sdo, using row 0 only. ControlVisible reports
                // whether the name was found, and OrderVisible carries that element's current
                // IsVisible.
                FrameworkElement ctrl = view.FindName(SdoHelper.Query(sdo, SdoField.ObjectName, 0, "")) as FrameworkElement;
                if (ctrl == null)
                {
                    sdo.SetAtGrow(SdoField.ControlVisible, 0, false);
                }
                else
                {
                    sdo.SetAtGrow(SdoField.ControlVisible, 0, true);
                    sdo.SetAtGrow(SdoField.OrderVisible, 0, ctrl.IsVisible);
                }
                return true;
            }
            else if (cmd == "AddBoard")
            {
                AddBoardRow(sdo);
                // Row heights are re-evaluated after every add or removal because the market
                // makers layout depends on whether any secondary board is visible.
                view.UpdateSecondaryBoardHeights();
                return true;
            }
            else if (cmd == "RemoveBoards")
            {
                RemoveBoardRows();
                view.UpdateSecondaryBoardHeights();
                return true;
            }

            return base.OnData(sdo, nRequestID);
        }

        /// <summary>
        /// Removes every board except those in row 0, the primary boards. Children are collected
        /// first and removed in a second pass. The names of the controls inside each removed grid
        /// are unregistered so that a later AddBoard can register the same suffixed names again.
        /// Finally, row definitions after the first are dropped.
        /// </summary>
        private void RemoveBoardRows()
        {
            var removeRows = new HashSet<FrameworkElement>();
            foreach (FrameworkElement ch in view.DepthGrids.Children)
            {
                if (Grid.GetRow(ch) > 0)
                {
                    removeRows.Add(ch);
                }
            }

            foreach (FrameworkElement ch in removeRows)
            {
                if (ch is Grid g)
                {
                    foreach (FrameworkElement item in g.Children)
                    {
                        view.DepthGrids.UnregisterName(item.Name);
                    }
                }
                view.DepthGrids.Children.Remove(ch);
            }

            // Row 0 always stays.
            if (view.DepthGrids.RowDefinitions.Count > 1)
            {
                view.DepthGrids.RowDefinitions.RemoveRange(1, view.DepthGrids.RowDefinitions.Count - 1);
            }
        }

        /// <summary>
        /// Builds one board: a grid at the given row of DepthGrids with auto-sized bid and ask
        /// columns and a zero-width scrollbar column that GridScrollBarUpdate opens later. Every
        /// name gets the row suffix; for example, BidDepthGrid at row 2 becomes BidDepthGrid_2,
        /// which is the form SetW32Controls looks up. The board's visibility is bound to the named
        /// view model property through BooleanToVisibilityConverter.
        /// </summary>
        private void AddGridControls(int row, string gridName, string bidName, string askName, string scrollName, string visibilityName)
        {
            var col0 = new ColumnDefinition
            {
                Width = GridLength.Auto
            };

            var col1 = new ColumnDefinition
            {
                Width = GridLength.Auto
            };

            var col2 = new ColumnDefinition
            {
                Width = new GridLength(0)
            };

            var boardGrid = new Grid();
            boardGrid.SetValue(Grid.RowProperty, row);
            boardGrid.SetValue(FrameworkElement.NameProperty, gridName + "_" + row);
            boardGrid.SetValue(AutomationProperties.AutomationIdProperty, boardGrid.Name);
            var visibilityBinding = new Binding(visibilityName);
            visibilityBinding.Converter = new BooleanToVisibilityConverter();
            boardGrid.SetBinding(UIElement.VisibilityProperty, visibilityBinding);
            boardGrid.ColumnDefinitions.Add(col0);
            boardGrid.ColumnDefinitions.Add(col1);
            boardGrid.ColumnDefinitions.Add(col2);

            var bidControl = new W32Control();
            bidControl.SetValue(Grid.ColumnProperty, 0);
            bidControl.SetValue(FrameworkElement.NameProperty, bidName + "_" + row);
            bidControl.SetValue(AutomationProperties.AutomationIdProperty, bidControl.Name);
            
            // Registering the name lets view.FindName resolve this control, which is created in
            // code. The scrollbar is registered the same way but gets no automation id.
            view.DepthGrids.RegisterName(bidControl.Name, bidControl);
            boardGrid.Children.Add(bidControl);

            var askControl = new W32Control();
            askControl.SetValue(Grid.ColumnProperty, 1);
            askControl.SetValue(FrameworkElement.NameProperty, askName + "_" + row);
            askControl.SetValue(AutomationProperties.AutomationIdProperty, askControl.Name);
            view.DepthGrids.RegisterName(askControl.Name, askControl);
            boardGrid.Children.Add(askControl);

            var scrollControl = new W32ControlScrollBar();
            scrollControl.SetValue(Grid.ColumnProperty, 2);
            scrollControl.SetValue(FrameworkElement.NameProperty, scrollName + "_"+ row);
            view.DepthGrids.RegisterName(scrollControl.Name, scrollControl);
            boardGrid.Children.Add(scrollControl);

            view.DepthGrids.Children.Add(boardGrid);
        }

        /// <summary>
        /// Appends a row and rebalances all star heights: row 0 keeps 0.6 and the secondary rows
        /// share 0.4 equally. Example: with 3 rows, rowSplit = 0.4 / 2 = 0.2, giving heights 0.6*,
        /// 0.2* and 0.2*. Depth, detail and broker boards are then created for the new row, and the
        /// sdo's native handles are attached to names suffixed with that row. The row index is
        /// written back under MFCGridType.
        /// </summary>
        private void AddBoardRow(SDO sdo)
        {
            var row = new RowDefinition();
            // Read before Add, so it equals the index of the new row.
            int rowIndex = view.DepthGrids.RowDefinitions.Count;
            view.DepthGrids.RowDefinitions.Add(row);

            //resize all the rows to fit nicely
            double rowSplit = 0.4 / (view.DepthGrids.RowDefinitions.Count - 1);
            for (int i = 0; i < view.DepthGrids.RowDefinitions.Count; ++i)
            {
                GridLength height;
                if (i == 0)
                {
                    height = new GridLength(0.6, GridUnitType.Star);
                }
                else
                {
                    height = new GridLength(rowSplit, GridUnitType.Star);
                }

                view.DepthGrids.RowDefinitions[i].Height = height;
            }

            AddGridControls(rowIndex, "DepthGrid", "BidDepthGrid", "AskDepthGrid", "SBDepth", "DepthGridsVisible");
            AddGridControls(rowIndex, "DetailGrids", "BidDetailGrid", "AskDetailGrid", "SBDetail", "DetailGridsVisible");
            AddGridControls(rowIndex, "BrokerGrid", "BidBrokerGrid", "AskBrokerGrid", "SBBroker", "BrokerGridsVisible");
            SetW32Controls(sdo, rowIndex);

            sdo.SetAtGrow(SdoField.MFCGridType, 0, rowIndex);
        }

        /// <summary>
        /// For each sdo row with a non-zero handle, wraps the handle in a W32Container and sets it
        /// as the content of the placeholder. The placeholder is named by ObjectName, or by
        /// ObjectName_row when a board row is given. Boolean flags in the same sdo row choose the
        /// wiring: following width or height, width-change notifications to the view's
        /// OnMfcDepthGridResize, scrollbar column tracking, and turning off focus. Names that
        /// resolve to nothing are skipped.
        /// </summary>
        private void SetW32Controls(SDO sdo, int? row = null)
        {
            for (int i = 0; i < sdo.GetRowCount(SdoField.ObjectName); i++)
            {
                String name = SdoHelper.Query(sdo, SdoField.ObjectName, i, "");
                IntPtr ptr = SdoHelper.Query(sdo, SdoField.ControlObject, i, IntPtr.Zero);

                if (ptr != IntPtr.Zero)
                {
                    W32Container hostElement = new W32Container(ptr);

                    W32Control imageControl = row.HasValue ? (W32Control)view.FindName(name + "_" + row.ToString()) : (W32Control)view.FindName(name);

                    if (imageControl != null)
                    {
                        // One helper per control. It stays reachable through the delegates
                        // registered on the container and on the control's events.
                        var helper = new DepthMFCGridHelper(imageControl);
                        if (SdoHelper.Query(sdo, SdoField.ChildWidth, i, false))
                        {
                            hostElement.RegisterSizeChangedCallback(helper.SizeCallbackWidth);
                        }
                        if (SdoHelper.Query(sdo, SdoField.ChildHeight, i, false))
                        {
                            hostElement.RegisterSizeChangedCallback(helper.SizeCallbackHeight);
                        }

                        if (SdoHelper.Query(sdo, SdoField.VertResize, i, false))
                        {
                            // ParentGrid is set just after this call; the callback reads it only
                            // when it is invoked.
                            helper.RegisterChildWidthChangedCallback(view.OnMfcDepthGridResize);

                            if (imageControl.Parent is Grid parent)
                            {
                                helper.ParentGrid = parent;
                            }
                        }

                        // Scrollbar tracking needs ParentGrid because GridScrollBarUpdate resizes
                        // its third column.
                        if (SdoHelper.Query(sdo, SdoField.VerticalScrollbar, i, false))
                        {
                            if (imageControl.Parent is Grid parent)
                            {
                                helper.ParentGrid = parent;
                            }

                            hostElement.RegisterGridScrollBarCallback(helper.GridScrollBarUpdate);
                        }

                        if (SdoHelper.Query(sdo, SdoField.NotFocusable, i, false))
                        {
                            hostElement.Focusable = false;
                        }

                        imageControl.Content = hostElement;
                    }
                }
            }
        }
    }
}
