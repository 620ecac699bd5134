/*
 * Output components keep response rows in an SdoVariant. AddData appends a response using the
 * component's metadata and error delegate, and readers ask for a row count, a single value or a
 * range of rows. Writes and row counts run under m_dataLock, while Get and GetRows pass straight
 * to the inherited internal readers without taking it.
 */
namespace ZalteRen
{
    internal abstract class OutputComponentInternalBase : ComponentInternalBase
    {
        protected OutputComponentInternalBase()
        {
        }

        public void AddData(object oData)
        {
            lock (this.m_dataLock)
            {
                this.m_sdovarData.AddResponseData(oData, this.m_metaData, this.m_populateErrorComponentDelegate);
            }
        }

        public object Get(object oOneFieldName, int nRowIndex)
        {
            return this.GetInternal(oOneFieldName, nRowIndex);
        }

        public int GetCount()
        {
            lock (this.m_dataLock)
            {
                return this.m_sdovarData.GetRowCount();
            }
        }

        public object GetRows(object oOneOrMoreFieldNames, int nStartRowIndex, int nNumRowsToRetrieve)
        {
            return this.GetRowsInternal(oOneOrMoreFieldNames, nStartRowIndex, nNumRowsToRetrieve, false);
        }
    }

    internal class OutputComponentInternalMultiRow : OutputComponentInternalBase
    {
        public void Set(string strSingleFieldName, object oFieldValue, FieldType fieldType)
        {
            lock (this.m_dataLock)
            {
                // Each Set writes the field at index 0 of the data and passes no verifier.
                this.m_sdovarData.Insert(strSingleFieldName, oFieldValue, fieldType, 0, this.m_populateErrorComponentDelegate, (ComponentVerify)null);
            }
        }
    }
}
