/*
 * Keeps the field data for one component in an SdoVariant and checks every read against the
 * component's metadata, with errors raised through a supplied error delegate. Init must run first,
 * because the metadata, the error delegate and the date-time format delegate are all null until it
 * does. Reads go GetRowsInternal → GetInternal → GetSingleInternal, and each step narrows the
 * input from names and rows to one field and one row. Access to m_sdovarData is wrapped in
 * m_dataLock. Array inputs of rank 1 or 2 are turned into flat rows by GetRowFromArray and
 * GetMaxRowsInArray.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

namespace ZalteRen
{
    internal abstract class ComponentInternalBase
    {
        /// <summary>
        /// Guards m_sdovarData. Derived classes take the same lock around their own reads and
        /// writes of the data.
        /// </summary>
        protected object m_dataLock = new object();

        protected ComponentMetaData m_metaData;
        protected SdoVariant m_sdovarData = new SdoVariant();
        /// <summary>
        /// Null unless Init is given one. Derived classes hand it to SdoVariant when they store
        /// some field types.
        /// </summary>
        protected ComponentVerify m_verification = null;

        protected PopulateErrorComponentDelegate m_populateErrorComponentDelegate = null;
        public PopulateErrorComponentDelegate PopulateErrorComponent { get { return m_populateErrorComponentDelegate; } }

        protected GetDateTimeFormatDelegate m_getDateTimeFormatDelegate = null;

        public void Init(ComponentMetaData metaData
                        ,PopulateErrorComponentDelegate populateErrorComponentDelegate
                        ,GetDateTimeFormatDelegate getDateTimeFormatDelegate
                        ,ComponentVerify verification = null)
        {
            this.m_metaData = metaData;
            this.m_populateErrorComponentDelegate = populateErrorComponentDelegate;
            this.m_getDateTimeFormatDelegate = getDateTimeFormatDelegate;
            this.m_verification = verification; 
        }

        public object AvailableFields()
        {
            return m_metaData.GetClientExposedProperties(ComponentMetaData.PropertyType.FieldName).ToArray();//ToArray needed for conversion to safearray
        }

        public object AvailableFieldTypes()
        {
            return m_metaData.GetClientExposedProperties(ComponentMetaData.PropertyType.FieldType).ToArray();//ToArray needed for conversion to safearray
        }

        /// <summary>
        /// Reads one stored value. A null result is accepted only when the field is known to the
        /// metadata and exposed to the client. So an exposed field with nothing stored at that row
        /// yields null, while an unknown or hidden name fails with RetrieveInvalidField.
        /// </summary>
        protected virtual object GetSingleInternal(object oOneFieldName, int nIndex, out FieldDataCategory fieldDataCat)
        {
            String strFieldName = (String)oOneFieldName;//We have verified that it's a non-array String above the stack

            object oResult = null;
            lock (m_dataLock)
            {
                // The date-time format is fetched from the delegate on every read, so it always
                // reflects the delegate's current answer. Only the read itself is held under the
                // lock.
                oResult = m_sdovarData.Get(strFieldName, nIndex, false, out fieldDataCat, m_getDateTimeFormatDelegate.Invoke());
            }

            //SdoVariant.Get will return null in the case where a the field hasn't been added to the data.  We want to validate that the field exists and is exposed to the client
            if (oResult == null)
            {
                //Did not find the requested field name
                ComponentMetaData.FieldProperties fieldProps = m_metaData.GetFieldProperties(strFieldName);
                Util.VerifyThrow
                (
                    (null != fieldProps && fieldProps.ExposedToClient)
                    ,ErrorId.RetrieveInvalidField
                    ,m_populateErrorComponentDelegate
                    ,new[] { strFieldName }
                );
            }

            return oResult;
        }

        /// <summary>
        /// Retrieves one row from an array, where the row is either the only 1D array or the nRow element of the 2D array
        /// </summary>
        /// <param name="oOneOrTwoDimensionArray"></param>
        /// <returns></returns>
        protected object[] GetRowFromArray(object oOneOrTwoDimensionArray, int nRow)
        {
            Util.VerifyThrow(oOneOrTwoDimensionArray.GetType().IsArray, ErrorId.ArgumentMustBeAnArray, m_populateErrorComponentDelegate);

            if (oOneOrTwoDimensionArray.GetType().GetArrayRank() == 1)//1D Array
            {
                Util.Verify(nRow == 0, "");
                return ((IEnumerable) oOneOrTwoDimensionArray).Cast<Object>().ToArray();
            }
            else if (oOneOrTwoDimensionArray.GetType().GetArrayRank() == 2) //2D Array
            {
                object[,] arr = (object[,])oOneOrTwoDimensionArray;
                object[] oaRow = new object[arr.GetLength(1)];
                // The bound check uses the row count, not the upper bound. For example, a 3-row
                // array accepts nRow values 0 to 2.
                Util.VerifyThrow(arr.GetLength(0) > nRow, ErrorId.RequestedRowOutOfBounds, m_populateErrorComponentDelegate, new[] { nRow.ToString(), arr.GetLength(0).ToString() });

                // Arrays passed in through COM may not start at 0. With rows 1..3 and columns
                // 1..2, nRow 0 reads arr[1,1] and arr[1,2] into oaRow[0] and oaRow[1].
                int nBaseRow = arr.GetLowerBound(0);
                int nBaseColumn = arr.GetLowerBound(1);
                for (int i = nBaseColumn; i < nBaseColumn + arr.GetLength(1); i++)
                {
                    oaRow[i - nBaseColumn] = arr[nBaseRow + nRow, i];
                }

                return oaRow;
            }

            //Invalid dimensionality for 1st argument
            Util.VerifyThrow(false, ErrorId.MaximumArrayDimensionsIsTwo, m_populateErrorComponentDelegate);
            return null;
        }

        /// <summary>
        /// Counts rows the same way GetRowFromArray indexes them. A 1D array is one row, and a 2D
        /// array has GetLength(0) rows, whatever its lower bound.
        /// </summary>
        protected int GetMaxRowsInArray(object oOneOrTwoDimensionArray)
        {
            Util.VerifyThrow(oOneOrTwoDimensionArray.GetType().IsArray, ErrorId.ArgumentMustBeAnArray, m_populateErrorComponentDelegate);

            if (oOneOrTwoDimensionArray.GetType().GetArrayRank() == 1)//1D Array
            {
                return 1;//Only 1 'row'
            }
            else if (oOneOrTwoDimensionArray.GetType().GetArrayRank() == 2) //2D Array
            {
                object[,] arr = (object[,])oOneOrTwoDimensionArray;
                return arr.GetLength(0);
            }
            else
            {
                Util.VerifyThrow(false, ErrorId.MaximumArrayDimensionsIsTwo, m_populateErrorComponentDelegate);//Invalid dimensionality for 1st argument
            }

            return 0;//Never get here
        }

        /// <summary>
        /// Reads one field at one row. The name must be a String, and the row must lie in 0 to
        /// GetMaxRows(null)-1 across the stored data. The raw value and its FieldDataCategory are
        /// then handed to Util.FormatSingleValueForOutput to produce what the caller gets back.
        /// </summary>
        protected object GetInternal(object oOneFieldName, int nRowIndex)
        {
            Util.VerifyThrow(oOneFieldName.GetType() == typeof(String), ErrorId.InvalidFieldNameType, m_populateErrorComponentDelegate, new[] { oOneFieldName.ToString() });
            Util.VerifyThrow(!oOneFieldName.GetType().IsArray, ErrorId.FieldNameMustNotBeAnArray, m_populateErrorComponentDelegate);

            Util.VerifyThrow(nRowIndex >= 0, ErrorId.InvalidRowIndex, m_populateErrorComponentDelegate, new[] { nRowIndex.ToString() });
            Util.VerifyThrow(nRowIndex < m_sdovarData.GetMaxRows(null), ErrorId.RequestedRowOutOfBounds, m_populateErrorComponentDelegate, new[] { nRowIndex.ToString(), m_sdovarData.GetMaxRows(null).ToString() });

            FieldDataCategory fieldDataCategory;
            return Util.FormatSingleValueForOutput(GetSingleInternal(oOneFieldName, nRowIndex, out fieldDataCategory), fieldDataCategory);
        }

        /// <summary>
        /// A start of -1 means every row. nNumRows of -1 means every row from the start onward. The
        /// names may be a single String or an array, and for a 2D array only its first row is used.
        /// </summary>
        protected object GetRowsInternal(object oOneOrMoreFieldNames, int nStartRowIndex, int nNumRows, bool bReturn1DArray)
        {
            Util.VerifyThrow(!Util.IsVariantNullOrEmpty(oOneOrMoreFieldNames), ErrorId.FieldNamesCannotBeNull, m_populateErrorComponentDelegate);
            if (nStartRowIndex != -1)
            {
                // A zero row count is rejected only when a start row is given. With start -1,
                // nNumRows is not used to size the result.
                Util.VerifyThrow(nNumRows != 0, ErrorId.InvalidNumberOfRowsToRetrieve, m_populateErrorComponentDelegate, new[] { nNumRows.ToString() });
            }

            Util.VerifyThrow(oOneOrMoreFieldNames.GetType().IsArray || oOneOrMoreFieldNames.GetType() == typeof(String), ErrorId.FieldNameMustBeStringOrArray, m_populateErrorComponentDelegate);

            object[] oFieldNamesArray;
            if (oOneOrMoreFieldNames.GetType().IsArray)
            {
                oFieldNamesArray = GetRowFromArray(oOneOrMoreFieldNames, 0);
            }
            else
            {
                //Create 1-element array from 1 String element
                oFieldNamesArray = new object[] { oOneOrMoreFieldNames };
            }

            int nOFieldNamesCount = oFieldNamesArray.GetLength(0);

            // The 1D path reads only row 0, one value per name, and ignores the start and count.
            // Each name is type-checked as it is read.
            if (bReturn1DArray)
            {
                object[] arr = new object[nOFieldNamesCount];

                for(int i = 0; i < nOFieldNamesCount; i++)
                {
                    Util.VerifyThrow(oFieldNamesArray[i].GetType() == typeof(String), ErrorId.InvalidFieldNameType, m_populateErrorComponentDelegate, new[] { oFieldNamesArray[i].ToString() });
                    arr[i] = GetInternal(oFieldNamesArray[i], 0);
                }

                return arr;
            }

            // OfType drops any name that is not a String. Comparing the counts on the next line
            // turns such a name into AllFieldNamesInArrayMustBeStrings instead of silently
            // skipping it.
            List<String> strFieldsList = oFieldNamesArray.OfType<String>().ToList();
            Util.VerifyThrow(strFieldsList.Count == oFieldNamesArray.Length, ErrorId.AllFieldNamesInArrayMustBeStrings, m_populateErrorComponentDelegate);

            int nTotalRows = 0;
            lock (m_dataLock)
            {
                nTotalRows = m_sdovarData.GetMaxRows(strFieldsList);
            }
            // Asking for all rows of fields that hold no data returns an empty 0x0 array rather
            // than an error.
            if (-1 == nStartRowIndex && 0 == nTotalRows)
            {
                return new object[0,0];
            }

            Util.VerifyThrow(nStartRowIndex < nTotalRows, ErrorId.StartRowIndexBeyondMaxRows, m_populateErrorComponentDelegate, new[] { nStartRowIndex.ToString(), nTotalRows.ToString() });

            // With start -1 and 5 total rows, 5 rows are used. With start 2 and count -1, 5-2 = 3
            // rows are used (rows 2 to 4). With start 1 and count 2, exactly 2 rows are used.
            int nUsedNumRows = (-1 == nStartRowIndex) ? nTotalRows : (-1 == nNumRows) ? nTotalRows - nStartRowIndex : nNumRows;
            if (-1 == nStartRowIndex) nStartRowIndex = 0;

            Util.VerifyThrow(nNumRows <= nTotalRows, ErrorId.RequestedRowsExceedAvailable, m_populateErrorComponentDelegate, new[] { nNumRows.ToString(), nTotalRows.ToString() });

            // Rows are the first dimension and fields the second, in the order the names were
            // given. The loops fill one column at a time, and each cell goes through GetInternal,
            // so each one is validated and formatted.
            object[,] arrResult = new object[nUsedNumRows, nOFieldNamesCount];

            for (int nColIndex = 0; nColIndex < nOFieldNamesCount; nColIndex++)
            {
                int nCurrentRow = nStartRowIndex;

                for (int nRowIndex = 0; nRowIndex < nUsedNumRows; nRowIndex++)
                {
                    arrResult[nRowIndex, nColIndex] = GetInternal(oFieldNamesArray[nColIndex], nCurrentRow);
                    nCurrentRow++;
                }
            }

            return arrResult;
        }

        /// <summary>
        /// Clears the stored values under the lock. The metadata and delegates set by Init stay as
        /// they are.
        /// </summary>
        public void ClearFieldsData()
        {
            lock (m_dataLock)
            {
                m_sdovarData.ClearFieldsData();
            }
        }

    }
}
