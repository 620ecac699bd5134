using System;
using System.ComponentModel;
using System.Data;
using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;

namespace WPF.SecInfo.SecurityInfo
{
    /// <summary>
    /// Wraps a datarow, and allows you to access rows as an array ([]).  All values are
    /// object values.  Code that uses this class must handle type issues.  
    /// </summary>
    public class SDORowWithCalculatedFields : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared registry; every row built from the same CalculatedFields sees the same
        /// calculators.
        /// </summary>
        private CalculatedFields m_calculatedFields;
        private SDORow m_row;

        public SDORowWithCalculatedFields(SDORow row, CalculatedFields calcFields)
        {
            Row = row;
            m_calculatedFields = calcFields;
        }


        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string info, PropertyChangedEventArgs args = null)
        {
            if (PropertyChanged != null)
            {
                // A listener's InvalidOperationException is swallowed so one failing binding does
                // not stop the remaining notifications.
                try
                {
                    PropertyChanged(this, args ?? new PropertyChangedEventArgs(info));
                }
                catch (InvalidOperationException)
                {
                    // Ignore exception if the listener has been an exception has been 
                    // raised from the control. 
                }
            }

        }

        /// <summary>
        /// The <see cref="SDORow"/> to be wrapped.
        /// </summary>
        public SDORow Row
        {
            get { return m_row; }
            set
            {
                // The previous row is unhooked before replacement so it no longer raises
                // notifications through this wrapper.
                if (m_row != null)
                {
                    m_row.PropertyChanged -= m_row_PropertyChanged;
                }
                m_row = value;
                // Assigning null throws here, after the old row has been unhooked.
                m_row.PropertyChanged += m_row_PropertyChanged;
            }
        }

        void m_row_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SDOFieldChangedEventArgs ev = e as SDOFieldChangedEventArgs;
            // Property names use WPF indexer syntax, so field 12 raises "[12]" and bindings on
            // this[12] refresh.
            NotifyPropertyChanged(String.Format("[{0}]", (int)((SdoField)ev.Field)));

            // Notify other field calculations that this property has changed
            var fields = m_calculatedFields.GetDependentFields(ev.Field);
            // Dependent calculated fields are announced too, because their value is derived on
            // read and has no change event of its own.
            if (fields!=null)
                foreach (SdoField f in fields)
                {
                    NotifyPropertyChanged(String.Format("[{0}]", (int)((SdoField)f)));
                }
            // "Item[]" refreshes every indexer binding on this object; the row's own
            // SDOFieldChangedEventArgs carries it, so listeners such as SDODataStore see the field.
            NotifyPropertyChanged("Item[]", ev);
            
        }

        /// <summary>
        /// Access the row as a simple object array.  This will call the
        /// SDO indexing methods which will return or accept the data as
        /// object arrays.  All values will be returned or accepted as
        /// objects, and the caller will need to deal with type casing if required.
        /// Setting a calculated field has no effect.
        /// </summary>
        /// <param name="f">The SDO field required.</param>
        /// <returns>The value of the field as an object (boxed if required).</returns>
        public object this[ushort f]
        {
            get
            {
                // Calculated fields are computed on every read from the current row values and are
                // never stored.
                if (m_calculatedFields.IsCalculatedField((SdoField)f))
                {
                    return m_calculatedFields.CalculateField((SdoField) f, m_row);
                }
                else
                {
                    return m_row[(SdoField)f];
                }
            }
            set { 
                // Writes to a calculated field are ignored.
                if (!m_calculatedFields.IsCalculatedField((SdoField)f))
                    m_row[(SdoField)f] = value; 
            }
        }
    }
}
