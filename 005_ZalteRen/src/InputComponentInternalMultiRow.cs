/*
 * Gives a multi-row input component the public add, set, read and export calls, passing each one
 * down to the shared base logic. It also reads and exports the stored data under the lock and
 * reports the row count.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalteRen
{
    internal class InputComponentInternalMultiRow : InputComponentInternalBase
    {
        /// <summary>
        /// Verifies the field name and calls super class SetSingleInternal() to do the work
        /// </summary>
        /// <param name="oFieldName"></param>
        /// <param name="oValue"></param>
        public void Add(object oFieldName, object oValue)
        {
            Util.VerifyThrow(!Util.IsVariantNullOrEmpty(oFieldName), ErrorId.FieldNamesCannotBeNull, m_populateErrorComponentDelegate);
            Util.VerifyThrow(!oFieldName.GetType().IsArray, ErrorId.AddMethodSupportsSingleFieldsOnly, m_populateErrorComponentDelegate);//This is an MFC restriction
            Util.VerifyThrow(oFieldName.GetType() == typeof(String), ErrorId.InvalidFieldNameType, m_populateErrorComponentDelegate, new[] { oFieldName.ToString() });

            SetSingleInternal(oFieldName, oValue, -1, false);
        }

        /// <summary>
        /// bBypassValidation skips only the check that the field is exposed to the client.
        /// </summary>
        public void Set(object oOneOrMoreFieldNames, object oOneOrMoreValues, int nRowIndex = 0, bool bBypassValidation = false)
        {
            SetInternal(oOneOrMoreFieldNames, oOneOrMoreValues, nRowIndex, bBypassValidation);
        }

        public object Get(object oOneFieldName, int nRowIndex)
        {
            return GetInternal(oOneFieldName, nRowIndex);
        }

        /// <summary>
        /// Always returns the 2D form, with rows first and fields second.
        /// </summary>
        public object GetRows(object oOneOrMoreFieldNames, int nStartRowIndex, int nNumRows)
        {
            return GetRowsInternal(oOneOrMoreFieldNames, nStartRowIndex, nNumRows, false);
        }

        public object ExportAsRequestParameters()
        {
            lock (m_dataLock)
            {
                return m_sdovarData.ExportAsRequestParameters();
            }
        }

        public object ExportAsRequestHeader()
        {
            lock (m_dataLock)
            {
                return m_sdovarData.ExportAsRequestHeader(m_metaData);
            }
        }

        /// <summary>
        /// Returns the live SdoVariant field itself, not a copy, and without taking m_dataLock.
        /// </summary>
        public SdoVariant GetUnderlyingData()
        {
            return m_sdovarData;
        }

        /// <summary>
        /// Gets the maximum number of added rows
        /// </summary>
        /// <returns></returns>
        public int GetCount()
        {
            lock (m_dataLock)
            {
                // Counts rows over the client-exposed fields only. The metadata returns the names
                // as objects, so they are cast to String one by one.
                List<String> strFieldsList = m_metaData.GetClientExposedProperties(ComponentMetaData.PropertyType.FieldName).ConvertAll(ConvertFieldNameObjectToString);
                return m_sdovarData.GetMaxRows(strFieldsList);
            }
        }
        /// <summary>
        /// The cast fails if any name from the metadata is not a String.
        /// </summary>
        private static String ConvertFieldNameObjectToString(object oFieldName)
        {
            return (String)oFieldName;//The field name objects from m_metaData are already of type String
        }

    }
}
