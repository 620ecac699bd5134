/*
 * A UserControl whose items carry check boxes and whose Text is a comma-joined summary of the
 * ticked items. Setting ItemsSource moves the CollectionChanged subscription from the old
 * collection to the new one and rebuilds Text, and each later collection change rebuilds it again.
 * Items are read by reflection: an item with an IsSelected property counts only when that property
 * is true, and an item without one always counts. When IsMultiSelect is false, ticking a check box
 * clears IsSelected on the other items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;


namespace WPF.Controls
{
    /// <summary>
    /// Interaction logic for ComboWithCheckboxes.xaml
    /// </summary>
    public partial class ComboWithCheckboxes : UserControl
    {
        public ComboWithCheckboxes()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Only an IEnumerable value is read; any other value, like null, leaves Text at
        /// DefaultText.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource",
                                                                                                      typeof(object),
                                                                                                      typeof(ComboWithCheckboxes),
                                                                                                      new PropertyMetadata(null, OnItemsSourcePropertyChanged));

        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// SetText overwrites this on every rebuild.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text),
                                                                                       typeof(string),
                                                                                       typeof(ComboWithCheckboxes),
                                                                                       new UIPropertyMetadata(string.Empty));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Used when the rebuilt summary is empty. There is no change callback, so a new value
        /// appears only at the next rebuild.
        /// </summary>
        public static readonly DependencyProperty DefaultTextProperty = DependencyProperty.Register(nameof(DefaultText),
                                                                                       typeof(string),
                                                                                       typeof(ComboWithCheckboxes),
                                                                                       new UIPropertyMetadata(string.Empty));

        public string DefaultText
        {
            get { return (string)GetValue(DefaultTextProperty); }
            set { SetValue(DefaultTextProperty, value); }
        }

        /// <summary>
        /// SetText formats items with ToString, not through this path.
        /// </summary>
        public static readonly DependencyProperty SelectedValuePathProperty = DependencyProperty.Register(nameof(SelectedValuePath),
                                                                                               typeof(string),
                                                                                               typeof(ComboWithCheckboxes),
                                                                                               new FrameworkPropertyMetadata { BindsTwoWayByDefault = true });

        public string SelectedValuePath
        {
            get { return (string)GetValue(SelectedValuePathProperty); }
            set { SetValue(SelectedValuePathProperty, value); }
        }

        public static readonly DependencyProperty DisplayMemberPathProperty = DependencyProperty.Register(nameof(DisplayMemberPath),
                                                                                               typeof(string),
                                                                                               typeof(ComboWithCheckboxes),
                                                                                               new FrameworkPropertyMetadata { BindsTwoWayByDefault = true });
        public string DisplayMemberPath
        {
            get { return (string)GetValue(DisplayMemberPathProperty); }
            set { SetValue(DisplayMemberPathProperty, value); }
        }

        private static void OnItemsSourcePropertyChanged(DependencyObject source,
                                                         DependencyPropertyChangedEventArgs e)
        {
            var c = source as ComboWithCheckboxes;
            if (c != null)
            {
                // A value that is neither null nor IEnumerable is passed on as null.
                c.OnItemsSourceChanged(e.OldValue as IEnumerable,
                                       e.NewValue as IEnumerable);
            }
        }

        /// <summary>
        /// Unsubscribing from the old collection first means a replaced collection no longer
        /// rebuilds this control's Text. Text is rebuilt at once, so it also matches a new source
        /// that raises no notifications.
        /// </summary>
        private void OnItemsSourceChanged(IEnumerable oldValue,
                                          IEnumerable newValue)
        {
            var oldValueINotifyCollectionChanged = oldValue as INotifyCollectionChanged;
            if (oldValueINotifyCollectionChanged != null)
            {
                oldValueINotifyCollectionChanged.CollectionChanged -=
                 new NotifyCollectionChangedEventHandler
                 (
                    newValueINotifyCollectionChanged_CollectionChanged
                 );
            }
            var newValueINotifyCollectionChanged = newValue as INotifyCollectionChanged;
            if (newValueINotifyCollectionChanged != null)
            {
                newValueINotifyCollectionChanged.CollectionChanged +=
                 new NotifyCollectionChangedEventHandler
                 (
                     newValueINotifyCollectionChanged_CollectionChanged
                 );
            }
            this.SetText();
        }

        /// <summary>
        /// Any add, remove, move, replace or reset rebuilds the whole Text. A change to one item's
        /// IsSelected raises no CollectionChanged, so it does not reach this handler.
        /// </summary>
        private void newValueINotifyCollectionChanged_CollectionChanged
                     (object sender,
                      NotifyCollectionChangedEventArgs e)
        {
            this.SetText();
        }


        /// <summary>
        /// False lets one item at most be ticked: ticking an item unticks the others.
        /// </summary>
        public static readonly DependencyProperty IsMultiSelectProperty = DependencyProperty.Register(nameof(IsMultiSelect),
            typeof(bool), typeof(ComboWithCheckboxes), new PropertyMetadata(true));

        public bool IsMultiSelect
        {
            get { return (bool)GetValue(IsMultiSelectProperty); }
            set { SetValue(IsMultiSelectProperty, value); }
        }

        /// <summary>
        /// The template of each item's content beside its check box.
        /// </summary>
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register(nameof(ItemTemplate),
            typeof(DataTemplate), typeof(ComboWithCheckboxes));

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        /// <summary>
        /// The clicked item is the check box's DataContext. Only a click that leaves the box
        /// checked in single-select mode does anything, so unticking clears nothing. The other
        /// items are found by reference inequality and cleared through reflection, so their
        /// IsSelected needs a public setter; items without the property are skipped.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            object clicked = (sender as FrameworkElement)?.DataContext;
            if (!IsMultiSelect && clicked != null && (sender as CheckBox)?.IsChecked == true && this.ItemsSource is IEnumerable items)
            {
                foreach (object item in items)
                {
                    var prop = item.GetType().GetProperty("IsSelected");
                    if (item != clicked && prop != null)
                    {
                        prop.SetValue(item, false, null);
                    }
                }
            }
        }

        /// <summary>
        /// Text is first set to null, so a non-enumerable source ends up at DefaultText. Example: A
        /// (IsSelected true), B (false) and C (no IsSelected) give "A,C,", which is trimmed to
        /// "A,C". IsSelected is unboxed as bool, so it must be a bool property.
        /// </summary>
        private void SetText()
        {
            this.Text = null;
            if (this.ItemsSource is IEnumerable items)
            {
                var sb = new System.Text.StringBuilder();
                foreach (object item in items)
                {
                    var prop = item.GetType().GetProperty("IsSelected");
                    if (prop != null)
                    {
                        if ((bool)prop.GetValue(item, null))
                        {
                            sb.Append(item.ToString());
                            sb.Append(',');
                        }
                    }
                    else
                    {
                        sb.Append(item.ToString());
                        sb.Append(',');
                    }
                }
                // TrimEnd also drops any commas at the end of the last item's own text.
                this.Text = sb.ToString().TrimEnd(',');
            }
            if (string.IsNullOrEmpty(Text))
            {
                Text = DefaultText;
            }
        }
    }
}
