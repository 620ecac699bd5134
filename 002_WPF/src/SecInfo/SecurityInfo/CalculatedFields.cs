using System;
using System.Collections.Generic;
using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;

namespace WPF.SecInfo.SecurityInfo
{
    /// <summary>
    /// Holds the calculators for fields that are derived from other fields of an <see cref="SDORow"/>,
    /// and remembers which calculated fields depend on each source field.
    /// </summary>
    public class CalculatedFields
    {
        public delegate object CalculateFieldDelegate(SDORow r);

        /// <summary>
        /// Keyed by the calculated field; adding the same calculated field twice throws from
        /// Dictionary.Add.
        /// </summary>
        private Dictionary<SdoField, CalculateFieldDelegate> m_fieldCalculators;
        /// <summary>
        /// Reverse index: source field to the calculated fields that must be refreshed when it
        /// changes.
        /// </summary>
        private Dictionary<SdoField, List<SdoField>> m_dependentFields;

        public CalculatedFields()
        {
            m_fieldCalculators = new Dictionary<SdoField, CalculateFieldDelegate>();
            m_dependentFields = new Dictionary<SdoField, List<SdoField>>();
        }

        /// <summary>
        /// Registers a calculated field and the source fields it is calculated from.
        /// </summary>
        /// <returns>This instance, so that calls can be chained.</returns>
        public CalculatedFields AddCalculatedField(SdoField calculatedField, SdoField[] dependentFields, CalculateFieldDelegate d)
        {
            m_fieldCalculators.Add(calculatedField, d);
            foreach (SdoField f in dependentFields)
            {
                // A source field shared by several calculated fields gets one list that collects
                // all of them.
                if (!m_dependentFields.ContainsKey(f))
                {
                    m_dependentFields.Add(f, new List<SdoField>());
                }
                m_dependentFields[f].Add(calculatedField);
            }
            return this;
        }

        public bool IsCalculatedField(SdoField fld)
        {
            return m_fieldCalculators.ContainsKey(fld);
        }

        /// <summary>
        /// Returns the calculated fields that depend on the given field, or null if there are none.
        /// </summary>
        public List<SdoField> GetDependentFields(SdoField f)
        {
            if (m_dependentFields.ContainsKey(f))
            {
                return m_dependentFields[f];
            }
            return null;
        }

        /// <summary>
        /// Calculates the value of a calculated field for the given row.
        /// Returns an empty string if the calculation fails.
        /// </summary>
        public object CalculateField(SdoField f, SDORow row)
        {
            try
            {
                // Throws KeyNotFoundException if f was never registered, and that is swallowed
                // below like any other failure.
                return m_fieldCalculators[f](row);
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
