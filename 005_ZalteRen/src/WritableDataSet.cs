/*
 * Wraps one multi-row input component behind a COM-visible class, passing every call through to
 * it. Init has to be called first, because the metadata, the error delegate and the date-time
 * format delegate all come from it. SetRaw is the only call that skips the check that a field is
 * exposed to the client. The public Set always validates.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalteRen
{
    [Guid("11405ACB-23A0-4FDE-9CBD-CDAB69C80D43")]
    [System.ComponentModel.Description("ZalteRen WritableDataSet class")]
    [ComVisible(true),
    ClassInterface(ClassInterfaceType.None)]
    public class WritableDataSet : IWritableDataSet
    {
        /// <summary>
        /// One component per data set. It is created with the object and reused for its whole
        /// lifetime.
        /// </summary>
        InputComponentInternalMultiRow m_component = new InputComponentInternalMultiRow();

        public void Init(ComponentMetaData metaData
                    ,PopulateErrorComponentDelegate populateErrorComponentDelegate
                    ,GetDateTimeFormatDelegate getDateTimeFormatDelegate
                    ,ComponentVerify verificationComponent = null)
        {
            m_component.Init(metaData, populateErrorComponentDelegate, getDateTimeFormatDelegate, verificationComponent);
        }

        [ComVisible(true)]
        [System.ComponentModel.Description("AvailableFields method")]
        public object GetAvailableFields()
        {
            return m_component.AvailableFields();
        }

        [ComVisible(true)]
        [System.ComponentModel.Description("The number of rows")]
        public int GetCount()
        {
            return m_component.GetCount();
        }

        [ComVisible(true)]
        [System.ComponentModel.Description("Get method")]
        public object Get(Object oFieldName, int nRowIndex = 0)
        {
            return m_component.Get(oFieldName, nRowIndex);
        }

        [ComVisible(true)]
        [System.ComponentModel.Description("Add method")]
        public void Add(Object oFieldName, Object oValue)
        {
            m_component.Add(oFieldName, oValue);
        }

        [ComVisible(true)]
        [System.ComponentModel.Description("Set method")]
        public void Set(Object oOneOrMoreFieldNames, Object oOneOrMoreValues, int nRowIndex = 0)
        {
            m_component.Set(oOneOrMoreFieldNames, oOneOrMoreValues, nRowIndex);
        }

        [ComVisible(true)]
        [System.ComponentModel.Description("GetRows method")]
        public object GetRows(Object oOneOrMoreFieldNames, int nStartRowIndex = -1, int nNumRows = -1)
        {
            return m_component.GetRows(oOneOrMoreFieldNames, nStartRowIndex, nNumRows);
        }

        [ComVisible(true)]
        [System.ComponentModel.Description("GetAvailableFieldTypes method")]
        public object GetAvailableFieldTypes()
        {
            return m_component.AvailableFieldTypes();
        }


        public object ExportAsRequestParameters()
        {
            return m_component.ExportAsRequestParameters();
        }

        public object ExportAsRequestHeader()
        {
            return m_component.ExportAsRequestHeader();
        }

        public SdoVariant GetUnderlyingData()
        {
            return m_component.GetUnderlyingData();
        }

        /// <summary>
        /// Writes with validation bypass on, starting at row 0. Unlike Set, it has no row argument.
        /// </summary>
        public void SetRaw(Object oOneOrMoreFieldNames, Object oOneOrMoreValues)
        {
            m_component.Set(oOneOrMoreFieldNames, oOneOrMoreValues, 0, true);
        }

        /// <summary>
        /// Clears stored values only. The settings from Init are kept, so the set can be filled
        /// again without calling Init again.
        /// </summary>
        public void ClearFieldsData()
        {
            m_component.ClearFieldsData();
        }
    }
}
