/*
 * Holds the filter state for company financial reports: item groups, report periods with a
 * per-item selection flag, and the column order choice. Each filter keeps a default value apart
 * from its current selection. A caller sets the default and then calls the matching Select method,
 * which copies it into the selection only when a matching entry exists. Periods sit in a
 * TrulyObservableCollection, so toggling any period's IsSelected makes bound controls refresh the
 * whole list. The SDOField attributes on ItemGroup and Period tie their properties to SdoField
 * identifiers.
 */
using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace WPF.SecInfo.CompanyFinancials
{
    /// <summary>
    /// A financial item group identified by Id with a display Name; both have private setters, so
    /// values come only from the constructors or from code that writes them through the SDOField
    /// mapping.
    /// </summary>
    internal class ItemGroup
    {
        public ItemGroup() { }

        public ItemGroup(int id, string name)
        {
            this.Id = id;
            this.Name = name;
        }

        [SDOField((ushort)SdoField.FinancialGroupId)]
        public int Id { get; private set; }
        [SDOField((ushort)SdoField.RowDescriptor)]
        public string Name { get; private set; }
        /// <summary>
        /// AllGroups is one shared instance with Id 0. SelectedItemGroup compares by reference, so
        /// the initial selection matches a list entry only while this same instance is in
        /// ItemGroups.
        /// </summary>
        public static readonly ItemGroup AllGroups = new ItemGroup(0, "All");
    }

    /// <summary>
    /// Period class containing two parameters:
    /// Id - Corresponds to the Period type UID.
    /// name - A string representing the friendly name of this period (e.g. quarterly). It is used for UI display.
    /// </summary>
    class Period : INotifyPropertyChanged
    {
        public Period() { }

        public Period(int id, string name)
        {
            this.Id = id;
            this.Name = name;
        }
        [SDOField((ushort)SdoField.PeriodTypeId)]
        public int Id { get; private set; }
        [SDOField((ushort)SdoField.RowDescriptor)]
        public string Name { get; private set; }

        [SDOField((ushort)SdoField.DescriptionMinor3)]
        public string Description { get; private set; }

        private bool isSelected;
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is unchanged.
        /// Inside Periods, each such raise becomes a collection Reset.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
                RaiseOnPropertyChanged("IsSelected");
            }
        }

        public override string ToString()
        {
            return Name;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaiseOnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public static readonly Period AllPeriods = new Period(0, "All Periods");

        /// <summary>
        /// Collapsed when Description is null or empty. Description raises no change notification,
        /// so this value is read only when a binding evaluates it, for example after a Reset.
        /// </summary>
        public Visibility IsDescriptionVisible
        {
            get
            {
                if(string.IsNullOrEmpty(Description))
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }
    }

    /// <summary>
    ///Internal class for setting up an ObservableCollection.
    ///This class requires additional event notification on property IsSelected for controls to register changes.
    /// </summary>
    class TrulyObservableCollection<T> : ObservableCollection<T>
        where T : INotifyPropertyChanged
    {
        public TrulyObservableCollection()
        {
            CollectionChanged += TrulyObservableCollection_CollectionChanged;
        }

        void TrulyObservableCollection_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {

            // Items added through Add or Insert get the item handler. Removed items lose it, so
            // they stop triggering resets of this collection.
            if (e.NewItems != null)
            {
                foreach (object item in e.NewItems)
                {
                    (item as INotifyPropertyChanged).PropertyChanged += ItemPropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (object item in e.OldItems)
                {
                    (item as INotifyPropertyChanged).PropertyChanged -= ItemPropertyChanged;
                }
            }
        }

        void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A Reset tells bound controls to reread every item. It is raised for any property
            // change on any item, not only IsSelected. It runs back through the handler above, and
            // because a Reset carries null NewItems and OldItems, nothing is subscribed twice.
            var reset = new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset);
            OnCollectionChanged(reset);
        }

    }

    /// <summary>
    /// View Model for the filter component of the company financials component.
    /// </summary>
    internal class CompanyFinancialsFilterViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Redeclare default event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// These two strings are the only values SelectDefaultColumnOrder will accept as a
        /// selection.
        /// </summary>
        public CompanyFinancialsFilterViewModel()
        {
            columnOrder.Add("Latest on left");
            columnOrder.Add("Latest on right");
        }

        private int defaultItemGroup;

        private ObservableCollection<ItemGroup> itemGroups = new ObservableCollection<ItemGroup>();
        public ObservableCollection<ItemGroup> ItemGroups
        {
            get
            {
                return itemGroups;
            }
            set
            {
                if (this.itemGroups != value)
                {
                    this.itemGroups = value;
                    PropertyChanged(this, new PropertyChangedEventArgs("ItemGroups"));
                }
            }
        }

        private ItemGroup selectedItemGroup = ItemGroup.AllGroups;
        public ItemGroup SelectedItemGroup
        {
            get
            {
                return selectedItemGroup;
            }
            set
            {
                if (this.selectedItemGroup != value)
                {
                    this.selectedItemGroup = value;
                    PropertyChanged(this, new PropertyChangedEventArgs("SelectedItemGroup"));
                }
            }
        }

        private TrulyObservableCollection<Period> periods = new TrulyObservableCollection<Period>();

        public TrulyObservableCollection<Period> Periods
        {
            get
            {
                return periods;
            }
            set
            {
                if (this.periods != value)
                {
                    this.periods = value;
                    PropertyChanged(this, new PropertyChangedEventArgs("Periods"));
                }
            }
        }
        
        public int[] SelectedPeriods
        {
            get
            {
                // Returns the Ids of the selected periods in list order. For example, periods 1, 2
                // and 4 with 1 and 4 selected give {1, 4}. Where never yields null, so the result
                // is an empty array when nothing is selected, and the filter component reads an
                // empty array as all periods.
                var selected = Periods.Where(p => p.IsSelected).Select(p => p.Id);
                return selected == null ? null : selected.ToArray();
            }
        }

        private ObservableCollection<string> columnOrder = new ObservableCollection<string>();

        public ObservableCollection<string> ColumnOrderings
        {
            get
            {
                return columnOrder;
            }
            set
            {
                if (this.columnOrder != value)
                {
                    this.columnOrder = value;
                    PropertyChanged(this, new PropertyChangedEventArgs("ColumnOrdering"));
                }
            }
        }

        private string selectedColumnOrder = "Latest on left";
        public string SelectedColumnOrder
        {
            get
            {
                return selectedColumnOrder;
            }
            set
            {
                // There is no equality check here, so every assignment notifies bound controls,
                // even with the same string.
                selectedColumnOrder = value;
                PropertyChanged(this, new PropertyChangedEventArgs("SelectedColumnOrder"));
            }
        }

        public int DefaultItemGroup
        {
            get
            {
                return defaultItemGroup;
            }
            set
            {
                // Stored without notification; it changes the selection only when
                // SelectDefaultItemGroup runs.
                defaultItemGroup = value;
            }
        }

        public void SelectDefaultItemGroup()
        {

            // Takes the first group whose Id matches. If none matches, for example before the
            // groups arrive, the current selection is kept. A default of 0 matches AllGroups once
            // SetGroups has inserted it.
            var match = ItemGroups.Where(i => i.Id == defaultItemGroup).FirstOrDefault();
            if (match != null)
            {
                SelectedItemGroup = match;
            }
        }

        /// <summary>
        /// With {1}, the period with Id 1 is selected once the periods are loaded and
        /// SelectDefaultReportPeriodId runs.
        /// </summary>
        int[] defaultReportPeriodId = { 1 };

        public int[] DefaultReportPeriodId
        {
            get
            {
                return defaultReportPeriodId;
            }
            set
            {
                defaultReportPeriodId = value;
            }
        }

        public void SelectDefaultReportPeriodId()
        {
            // Each period is first cleared, then selected if its Id is in the defaults. For
            // example, defaults {1, 3} over periods 1, 2 and 3 select 1 and 3. An empty default
            // array leaves every period unselected, which SelectedPeriods reports as an empty
            // array. Every IsSelected assignment triggers a Reset, so this causes at least one
            // Reset per period.
            foreach (var o in Periods)
            {
                var tempPeriod = o as Period;
                tempPeriod.IsSelected = false;
                foreach (var val in defaultReportPeriodId)
                {
                    if (val == tempPeriod.Id)
                    {
                        tempPeriod.IsSelected = true;
                        break;
                    }
                }
            }
        }


        string defaultColumnOrder = "Latest on left";
        public string DefaultColumnOrder
        {
            get
            {
                return defaultColumnOrder;
            }
            set
            {
                defaultColumnOrder = value;
            }
        }

        public void SelectDefaultColumnOrder()
        {
            // Applies the default only if it is one of the listed orderings; an unknown string
            // leaves the previous selection in place.
            if (ColumnOrderings.IndexOf(defaultColumnOrder) > -1)
            {
                SelectedColumnOrder = defaultColumnOrder;
            }
        }

    }
}
