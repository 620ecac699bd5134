/*
 * Holds the listings the user can choose from, with one selected listing and a Visible flag that
 * views can bind to. Each ListingModel property is tagged with the SDO field it corresponds to:
 * ListingID, BestN or ListingCode. The collection starts empty with no selection, and
 * SelectDefaultListing picks the first item. Every collection change re-announces Visible, so a
 * bound element collapses while the list is empty and shows once it has items.
 */
namespace WPF.SecInfo.ConsensusEstimates
{
    using System;
    using System.Linq;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Windows;
    using Cmd = ZALNORO.Client.Core.Cmd.Managed;
    using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;

    class ListingModel
    {
        public ListingModel()
        {
        }

        public ListingModel(int id, string name, string description)
        {
            Id = id;
            Name = name;
            Description = description;
        }

        [Cmd.SDOField((ushort)SdoField.ListingID)]
        public int Id { get; private set; }

        [Cmd.SDOField((ushort)SdoField.BestN)]
        public string Name { get; private set; }

        [Cmd.SDOField((ushort)SdoField.ListingCode)]
        public string Description { get; private set; }
    }

    class ListingsViewModel : ObservableCollection<ListingModel>
    {
        private ListingModel selectedListing;

        public ListingsViewModel()
            : base()
        {
        }

        public ListingModel SelectedListing
        {
            get
            {
                return selectedListing;
            }
            set
            {
                // Comparison is by reference, so assigning the same item again raises no
                // notification.
                if (selectedListing != value)
                {
                    selectedListing = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("SelectedListing"));
                }
            }
        }

        /// <summary>
        /// Selects the default listing.
        /// </summary>
        public void SelectDefaultListing()
        {
            // On an empty collection the selection stays as it was, even when that listing has
            // since been removed.
            if (this.Count > 0)
            {
                SelectedListing = Items[0];
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            // Visible is computed from Count, so it must be announced on every add, remove or
            // clear for bindings to refresh.
            OnPropertyChanged(new PropertyChangedEventArgs("Visible"));
        }

        public Visibility Visible
        {
            get
            {
                if (this.Count <= 0)
                {
                    return Visibility.Collapsed;
                }
                
                return Visibility.Visible;
            }
        }
    }
}
