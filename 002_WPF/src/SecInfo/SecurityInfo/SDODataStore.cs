/*
 * Keeps a bindable collection of calculated-field rows and re-raises field-level changes as
 * OnDataChanged events carrying the field and the row's current index. Adding a row subscribes to
 * it and raises one event for each of its fields. Removing a row unsubscribes.
 */
using System.Data;
using System.ComponentModel;

namespace WPF.SecInfo.SecurityInfo
{
    public class SDODataStore : System.Collections.ObjectModel.ObservableCollection<SDORowWithCalculatedFields>
    {
        public SDODataStore()
        {
            CollectionChanged += SDODataStore_CollectionChanged;
        }

        void SDODataStore_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (object item in e.NewItems)
                {
                    SDORowWithCalculatedFields r = item as SDORowWithCalculatedFields;
                    r.PropertyChanged += sdoRow_PropertyChanged;
                    if (OnDataChanged != null)
                    {
                        // The index is looked up when the event fires, so it reflects the row's
                        // position after the add.
                        int itemIndex = IndexOf(r);
                        foreach (ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField field in r.Row)
                        {
                            OnDataChanged(this, new DataChangedEventArgs(field, itemIndex));
                        }
                    }
                }
            }
            if (e.OldItems != null)
            {
                foreach (object item in e.OldItems)
                {
                    (item as SDORowWithCalculatedFields).PropertyChanged -= sdoRow_PropertyChanged;
                }
            }
        }

        public delegate void DataChangedEventHandler(object sender, DataChangedEventArgs e);

        public event DataChangedEventHandler OnDataChanged;

        void sdoRow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            // The exact-type check drops the per-field "[n]" notifications, which use plain
            // PropertyChangedEventArgs. Only the event carrying SDOFieldChangedEventArgs passes,
            // giving one OnDataChanged per source change.
            if (e.GetType() == typeof(ZALNORO.Client.Core.Cmd.Managed.SDOFieldChangedEventArgs))
            {
                ZALNORO.Client.Core.Cmd.Managed.SDOFieldChangedEventArgs ev = e as ZALNORO.Client.Core.Cmd.Managed.SDOFieldChangedEventArgs;
                int itemIndex = IndexOf(sender as SDORowWithCalculatedFields);

                if (OnDataChanged != null)
                {
                    OnDataChanged(this, new DataChangedEventArgs(ev.Field, itemIndex));
                }
            }

        }

    }
}
