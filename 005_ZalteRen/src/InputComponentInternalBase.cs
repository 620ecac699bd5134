/*
 * Adds writes to the component base, turning client values into typed field data. SetInternal
 * accepts a single name and value, arrays of names and values, or one 2D array whose first row
 * holds the names. It breaks these down into single-field calls to SetSingleInternal.
 * SetSingleInternal enforces the metadata rules on array fields, maximum elements and client
 * exposure. ConvertAndAddOrInsert then parses the value by its declared FieldType and appends or
 * inserts it into m_sdovarData under m_dataLock. An index of -1 (any negative index at the last
 * step) means append, and any other index means insert at that row.
 */
using System;

namespace ZalteRen
{
    internal abstract class InputComponentInternalBase : ComponentInternalBase
    {
        /// <summary>
        /// Tells caller whether or not there is anything in this object
        /// </summary>
        public bool IsEmpty()
        {
            lock (m_dataLock)
            {
                return m_sdovarData.IsEmpty();
            }
        }

        /// <summary>
        /// Stores one value for one field. The whole parse-and-store step runs under m_dataLock. A
        /// negative nIndex appends with Add, and 0 or more inserts at that row with Insert.
        /// </summary>
        protected void ConvertAndAddOrInsert(string strFieldName, object oOneValue, int nIndex, ComponentMetaData.FieldProperties fieldProps)
        {
            lock (m_dataLock)
            {
                // An empty variant is always accepted as an empty entry of the field's type. Null
                // is handled in the next branch and depends on Nullable.
                if (Util.IsVariantEmpty(oOneValue))
                {
                    if (nIndex < 0) m_sdovarData.AddEmpty(strFieldName, fieldProps.FieldType);
                    else m_sdovarData.InsertEmpty(strFieldName, nIndex, fieldProps.FieldType);
                }
                else if (Util.IsVariantNull(oOneValue))
                {
                    //Value is NULL, so check if it's OK to be NULL
                    if (!fieldProps.Nullable)
                    {
                        Util.VerifyThrow(false, ErrorId.SetNonNullableFieldToNull, m_populateErrorComponentDelegate, new[] { strFieldName });
                        // Stops here so that nothing is stored for a rejected null.
                        return;
                    }
                    
                    if (nIndex < 0) m_sdovarData.AddNull(strFieldName, fieldProps.FieldType);
                    else m_sdovarData.InsertNull(strFieldName, nIndex, fieldProps.FieldType);
                }
                else if (FieldType.String == fieldProps.FieldType || FieldType.XMLElement == fieldProps.FieldType)
                {
                    String strResult = "";
                    //String values we will get a pointer to the data in order not to copy but given how it is handled by all the interfaces COM, C++/CLI, etc. it will eventually get copied.  See https://social.msdn.microsoft.com/Forums/en-US/dd296af8-0629-4e38-9861-826811158eb9/safearrayget-without-copying-of-actual-string-data?forum=clr.ui.com_interop for details
                    Util.VerifyThrow(Util.TryParseString(oOneValue, ref strResult), ErrorId.FailedToParseValueForField, m_populateErrorComponentDelegate, new[] { oOneValue.ToString(), strFieldName });
                    if (nIndex < 0) m_sdovarData.Add(strFieldName, strResult, fieldProps.FieldType, m_populateErrorComponentDelegate, m_verification);
                    else m_sdovarData.Insert(strFieldName, (object)strResult, fieldProps.FieldType, nIndex, m_populateErrorComponentDelegate, m_verification);
                }
                else if (FieldType.UnsignedByte == fieldProps.FieldType)
                {
                    // The UnsignedByte, Int16, Boolean and Int32 branches pass m_verification to
                    // SdoVariant. The date, Int64, Float, Double and Dictionary branches below
                    // pass null instead.
                    byte ucTemp = 0;
                    Util.VerifyThrow(Util.TryParseByte(oOneValue, ref ucTemp, m_populateErrorComponentDelegate), ErrorId.FailedToParseValueForField, m_populateErrorComponentDelegate, new[] { oOneValue.ToString(), strFieldName });
                    if (nIndex < 0) m_sdovarData.Add(strFieldName, (object)ucTemp, fieldProps.FieldType, m_populateErrorComponentDelegate, m_verification);
                    else m_sdovarData.Insert(strFieldName, (object)ucTemp, fieldProps.FieldType, nIndex, m_populateErrorComponentDelegate, m_verification);
                }
                else if (FieldType.Int16 == fieldProps.FieldType)
                {
                    short sTemp = 0;
                    Util.VerifyThrow(Util.TryParseShort(oOneValue, ref sTemp, m_populateErrorComponentDelegate), ErrorId.FailedToParseValueForField, m_populateErrorComponentDelegate, new[] { oOneValue.ToString(), strFieldName });
                    if (nIndex < 0) m_sdovarData.Add(strFieldName, (object)sTemp, fieldProps.FieldType, m_populateErrorComponentDelegate, m_verification);
                    else m_sdovarData.Insert(strFieldName, (object)sTemp, fieldProps.FieldType, nIndex, m_populateErrorComponentDelegate, m_verification);
                }
                else if (FieldType.Boolean == fieldProps.FieldType)
                {
                    bool vb = false;
                    Util.VerifyThrow(Util.TryParseBool(oOneValue, ref vb), ErrorId.FailedToParseValueForField, m_populateErrorComponentDelegate, new[] { oOneValue.ToString(), strFieldName });
                    if (nIndex < 0) m_sdovarData.Add(strFieldName, (object)vb, fieldProps.FieldType, m_populateErrorComponentDelegate, m_verification);
                    else m_sdovarData.Insert(strFieldName, (object)vb, fieldProps.FieldType, nIndex, m_populateErrorComponentDelegate, m_verification);
                }
                else if (FieldType.Int32 == fieldProps.FieldType)
                {
                    int nTemp = 0;
                    // Only the Int32 parser is given the field properties along with the value.
                    Util.VerifyThrow(Util.TryParseInt(oOneValue, ref nTemp, fieldProps, m_populateErrorComponentDelegate), ErrorId.FailedToParseValueForField, m_populateErrorComponentDelegate, new[] { oOneValue.ToString(), strFieldName });
                    if (nIndex < 0) m_sdovarData.Add(strFieldName, (object)nTemp, fieldProps.FieldType, m_populateErrorComponentDelegate, m_verification);
                    else m_sdovarData.Insert(strFieldName, (object)nTemp, fieldProps.FieldType, nIndex, m_populateErrorComponentDelegate, m_verification);
                }
                else if (fieldProps.FieldType.IsDateOrTimeType())
                {
                    if (typeof(String) == oOneValue.GetType())
                    {
                        DateTime dtUtc;
                        Util.VerifyThrow(DateTime.TryParse((String)oOneValue, out dtUtc), ErrorId.FailedToParseValueForField, m_populateErrorComponentDelegate, new[] { oOneValue.ToString(), strFieldName });
                        if (nIndex < 0) m_sdovarData.Add(strFieldName, (object)dtUtc, fieldProps.FieldType, m_populateErrorComponentDelegate, null);
                        else m_sdovarData.Insert(strFieldName, (object)dtUtc, fieldProps.FieldType, nIndex, m_populateErrorComponentDelegate, (ComponentVerify)null);
                    }
                    else if (typeof(DateTime) == oOneValue.GetType())
                    {
                        if (nIndex < 0) m_sdovarData.Add(strFieldName, (object)(DateTime) oOneValue, fieldProps.FieldType, m_populateErrorComponentDelegate, null);
                        else m_sdovarData.Insert(strFieldName, (object)(DateTime) oOneValue, fieldProps.FieldType, nIndex, m_populateErrorComponentDelegate, (ComponentVerify)null);
                    }
                    else
                    {
                        Util.VerifyThrow(false, ErrorId.FailedToParseValueForField, m_populateErrorComponentDelegate, new[] { oOneValue.ToString(), strFieldName });
                    }
                }
                else if (FieldType.Int64 == fieldProps.FieldType)
                {
                    Int64 ll = 0;
                    Util.VerifyThrow(Util.TryParseLong(oOneValue, ref ll), ErrorId.FailedToParseValueForField, m_populateErrorComponentDelegate, new[] { oOneValue.ToString(), strFieldName });
                    if (nIndex < 0) m_sdovarData.Add(strFieldName, (object)ll, fieldProps.FieldType, m_populateErrorComponentDelegate, null);
                    else m_sdovarData.Insert(strFieldName, (object)ll, fieldProps.FieldType, nIndex, m_populateErrorComponentDelegate, (ComponentVerify)null);
                }
                else if (FieldType.Float == fieldProps.FieldType)
                {
                    float flTemp = 0.0f;
                    Util.VerifyThrow(Util.TryParseFloat(oOneValue, ref flTemp, m_populateErrorComponentDelegate), ErrorId.FailedToParseValueForField, m_populateErrorComponentDelegate, new[] { oOneValue.ToString(), strFieldName });
                    if (nIndex < 0) m_sdovarData.Add(strFieldName, (object)flTemp, fieldProps.FieldType, m_populateErrorComponentDelegate, null);
                    else m_sdovarData.Insert(strFieldName, (object)flTemp, fieldProps.FieldType, nIndex, m_populateErrorComponentDelegate, (ComponentVerify)null);
                }
                else if (FieldType.Double == fieldProps.FieldType)
                {
                    Double dblTemp = 0.0f;
                    Util.VerifyThrow(Util.TryParseDouble(oOneValue, ref dblTemp), ErrorId.FailedToParseValueForField, m_populateErrorComponentDelegate, new[] { oOneValue.ToString(), strFieldName });
                    if (nIndex < 0) m_sdovarData.Add(strFieldName, (object)dblTemp, fieldProps.FieldType, m_populateErrorComponentDelegate, null);
                    else m_sdovarData.Insert(strFieldName, (object)dblTemp, fieldProps.FieldType, nIndex, m_populateErrorComponentDelegate, (ComponentVerify)null);
                }
                else if (FieldType.Dictionary == fieldProps.FieldType)
                {
                     if (oOneValue.GetType().IsArray && oOneValue.GetType().GetArrayRank() == 2)//Array is 0-based
                    {
                        if (nIndex < 0) m_sdovarData.Add(strFieldName, oOneValue, fieldProps.FieldType, m_populateErrorComponentDelegate, null);
                        else m_sdovarData.Insert(strFieldName, oOneValue, fieldProps.FieldType, nIndex, m_populateErrorComponentDelegate, (ComponentVerify)null);
                    }
                    else
                    {
                        Util.VerifyThrow(false, ErrorId.FailedToParseValueForField, m_populateErrorComponentDelegate, new[] { oOneValue.ToString(), strFieldName });
                    }
                }
                else
                {
                    // Reached only for a FieldType that none of the branches above handles. The
                    // message names both the field and its type.
                    Util.Verify(false, "Field [" + strFieldName + "] has unsupported field type [" + fieldProps.FieldType.ToString() + "]");
                }
            }
        }

        /// <summary>
        /// Checks one field name and index against the metadata, then stores the value. With
        /// bBypassValidation the exposure check is skipped, but the array and maximum element
        /// checks still run.
        /// </summary>
        protected virtual void SetSingleInternal(object oOneFieldName, object oOneValue, int nIndex, bool bBypassValidation)
        {
            Util.VerifyThrow(!Util.IsVariantNullOrEmpty(oOneFieldName), ErrorId.FieldNamesCannotBeNull, m_populateErrorComponentDelegate);
            Util.VerifyThrow(oOneFieldName.GetType() == typeof(String), ErrorId.InvalidFieldNameType, m_populateErrorComponentDelegate, new[] { oOneFieldName.ToString() });
            String strFieldName = (String)oOneFieldName;//We have verified that it's a non-array String above in call hierarchy

            ComponentMetaData.FieldProperties fieldProps = m_metaData.GetFieldProperties(strFieldName);
            if (!bBypassValidation)
            {
                Util.VerifyThrow(null != fieldProps && fieldProps.ExposedToClient, ErrorId.SetInvalidField, m_populateErrorComponentDelegate, new[] { strFieldName });//We only allow setting exposed fields.
            }

            // Index -1 is the append case. The limits are checked against the rows already stored
            // for that field before the new value is added.
            if (nIndex == -1)
            {
                lock (m_dataLock)
                {
                    //Note that we verify the max element count before we add.  This prevents 1-off by 1 of a multi-row dataset by trying to Add 1 extra row.
                    Util.VerifyThrow(fieldProps.Array ? m_sdovarData.GetRowCount(strFieldName) >= 0 : m_sdovarData.GetRowCount(strFieldName) == 0,
                                                    ErrorId.NonArrayFieldCannotAddMoreThanOne, m_populateErrorComponentDelegate, new[] { strFieldName });
                    // MaxElements of -1 means no limit. Otherwise the current count must be below
                    // the limit: with a limit of 3, appending works at 0 to 2 stored rows and
                    // fails at 3.
                    Util.VerifyThrow(-1 == fieldProps.MaxElements || m_sdovarData.GetRowCount(strFieldName) < fieldProps.MaxElements,
                                                    ErrorId.FieldExceededMaxElements, m_populateErrorComponentDelegate, new[] { strFieldName, fieldProps.MaxElements.ToString() });
                }
            }
            else
            {
                // When writing at an index, a non-array field allows only row 0. An array field
                // allows any row below MaxElements.
                Util.VerifyThrow(fieldProps.Array ? nIndex >= 0 : nIndex == 0,
                                                ErrorId.NonArrayFieldSetAtIndexZeroOnly, m_populateErrorComponentDelegate, new[] { strFieldName, nIndex.ToString() });
                Util.VerifyThrow(-1 == fieldProps.MaxElements || nIndex < fieldProps.MaxElements
                                                ,ErrorId.FieldExceededMaxElements, m_populateErrorComponentDelegate, new[] { strFieldName, fieldProps.MaxElements.ToString() });
            }

            ConvertAndAddOrInsert(strFieldName, oOneValue, nIndex, fieldProps);
        }

        /// <summary>
        /// Called by any Set type of method
        /// </summary>
        /// <param name="oOneOrMoreFieldNames"></param>
        /// <param name="oOneOrMoreValues"></param>
        /// <param name="nRowIndex"></param>
        /// <param name="bBypassValidation"></param>
        protected void SetInternal(object oOneOrMoreFieldNames, object oOneOrMoreValues, int nRowIndex = 0, bool bBypassValidation = false)
        {
            if (Util.IsVariantNullOrEmpty(oOneOrMoreFieldNames))
            {
                Util.VerifyThrow(oOneOrMoreValues.GetType().IsArray && oOneOrMoreValues.GetType().GetArrayRank() == 2, ErrorId.NoFieldNamesRequireArrayOfFieldsAndValues, m_populateErrorComponentDelegate);
            }
            else if (oOneOrMoreFieldNames.GetType().IsArray)
            {
                Util.VerifyThrow(oOneOrMoreValues.GetType().IsArray, ErrorId.ArrayOfFieldNamesRequireArrayOfValues, m_populateErrorComponentDelegate);
            }
            else
            {
                Util.VerifyThrow(nRowIndex >= 0, ErrorId.InvalidRowIndex, m_populateErrorComponentDelegate, new[] { nRowIndex.ToString() });
            }

            // Both array forms share this loop. nRowIndex is not used here, and rows are always
            // written from 0.
            if (Util.IsVariantNullOrEmpty(oOneOrMoreFieldNames) || (oOneOrMoreFieldNames.GetType().IsArray && oOneOrMoreValues.GetType().IsArray))
            {
                //We assume that the array is of dimension 1 or 2

                //Convert names and/or values to 1-row array of 1-D arrays
                object[] oaNamesValues = GetRowFromArray(Util.IsVariantNullOrEmpty(oOneOrMoreFieldNames) ? oOneOrMoreValues : oOneOrMoreFieldNames, 0);

                int nOValuesCount = GetMaxRowsInArray(oOneOrMoreValues);
                // When the names sit in row 0 of the values, the data starts at row 1 but is still
                // stored from row 0. Values {{"A","B"},{1,2},{3,4}} store A=1,B=2 at row 0 and
                // A=3,B=4 at row 1.
                int nFirstRowIndexToLoop = Util.IsVariantNullOrEmpty(oOneOrMoreFieldNames) ? 1 : 0;
                int nCurrentRow = 0;

                for (int nOValuesIndex = nFirstRowIndexToLoop; nOValuesIndex < nOValuesCount; nOValuesIndex++)
                {
                    //Convert values to 1-row array of 1-D arrays
                    object[] oaValues = GetRowFromArray(oOneOrMoreValues, nOValuesIndex);
                    // Each data row must have exactly as many entries as there are names.
                    Util.VerifyThrow(oaValues.GetLength(0) == oaNamesValues.GetLength(0), ErrorId.UnequalArrayOfFieldsAndColumnsOfValues, m_populateErrorComponentDelegate);//Array of field names and array of values must be of identical size.

                    for (int nNamesValuesIndex = 0; nNamesValuesIndex < oaNamesValues.GetLength(0); nNamesValuesIndex++)
                    {
                        object oFieldName = oaNamesValues[nNamesValuesIndex];
                        Util.VerifyThrow(oFieldName != null, ErrorId.FieldNamesCannotBeNull, m_populateErrorComponentDelegate);
                        Util.VerifyThrow(oFieldName.GetType() == typeof(String), ErrorId.InvalidFieldNameType, m_populateErrorComponentDelegate, new[] { oFieldName.ToString() });

                        object oOneValue = oaValues[nNamesValuesIndex];

                        SetSingleInternal(oFieldName, oOneValue, nCurrentRow, bBypassValidation);

                    }

                    nCurrentRow++;
                }

                return;
            }

            // Single-name path. A lone String name takes the whole value object and writes it at
            // nRowIndex.
            Util.VerifyThrow(oOneOrMoreFieldNames.GetType() == typeof(String), ErrorId.InvalidFieldNameType, m_populateErrorComponentDelegate, new[] { oOneOrMoreFieldNames.ToString() });
            SetSingleInternal(oOneOrMoreFieldNames, oOneOrMoreValues, nRowIndex, bBypassValidation);

        }
    }
}
