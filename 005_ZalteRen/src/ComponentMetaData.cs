using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalteRen
{
    /// <summary>
    /// Per-component field metadata: properties by name (case-insensitive), a map from the low 16
    /// bits of the field id to the name, and the fields in the order they were added.
    /// </summary>
    public class ComponentMetaData
    {
        public enum PropertyType
        {
            FieldName,
            FieldType
        }

        /// <summary>
        /// Contains the properties of a function field, e.g. AllowNull, Array etc... 
        /// </summary>
        public class FieldProperties
        {
            public FieldProperties(FieldType fieldType, bool bNullable, bool bArray, int nMaxElements, int nPrimaryKeyIndex, bool bExposedToClient, bool bExport)
            {
                m_fieldType = fieldType;
                m_bNullable = bNullable;
                m_bArray = bArray;
                m_nMaxElements = nMaxElements;
                m_nPrimaryKeyIndex = nPrimaryKeyIndex;
                m_bExposedToClient = bExposedToClient;
                m_bExport = bExport;
            }

            public FieldType FieldType
            {
                get
                {
                    return m_fieldType;
                }
            }
            public bool Nullable
            {
                get
                {
                    return m_bNullable;
                }
            }
            public bool Array
            {
                get
                {
                    return m_bArray;
                }
            }
            public int MaxElements
            {
                get
                {
                    return m_nMaxElements;
                }
            }
            public int PrimaryKeyIndex
            {
                get
                {
                    return m_nPrimaryKeyIndex;
                }
            }
            public bool ExposedToClient
            {
                get
                {
                    return m_bExposedToClient;
                }
            }
            public bool Export
            {
                get
                {
                    return m_bExport;
                }
            }

            FieldType m_fieldType;
            bool m_bNullable;
            bool m_bArray;
            int m_nMaxElements; // How many elements in the array if this is an array
            /// <summary>
            /// A primary key element stores its position here, e.g. 0 for the first key column and
            /// 1 for the second.
            /// </summary>
            int m_nPrimaryKeyIndex; // -1 means not a primary key element else its index position in the primary key

            /// <summary>
            /// m_bExposedToClient is a workaround to expose the primary keys that are created by
            /// adding without their field names. They can be added internally but not exposed to the
            /// client via request.Fields, because we don't have a valid field name. If we changed it so
            /// that they do export a field name then it would throw when a client tries to retrieve the
            /// key because it is not a public field.
            /// </summary>
            bool m_bExposedToClient;
            
            /// <summary>
            /// Whether this should appear as a column in the data returned via Export() call. If false,
            /// then it is still possible to retrieve the value via Request's GetValue method.
            /// </summary>
            bool m_bExport;
        }

        public ComponentMetaData()
        {
            // OrdinalIgnoreCase means "Price" and "PRICE" are the same field, both for lookups and
            // for the duplicate check in AddField.
            m_fieldProperties = new Dictionary<string, FieldProperties>(StringComparer.OrdinalIgnoreCase);
            m_fieldIdToFieldName = new Dictionary<int, string>();
            m_orderedFields = new List<string>();
        }

        /// <summary>
        /// Explains the characteristics of the field.
        /// </summary>
        /// <param name="nFieldId">This is the field's id that will be sent in the request to the server, it always ignoring the type field of the field's id, the type field is what is used internally for passing data to/from plugins.</param>
        /// <param name="strFieldName">Field Name</param>
        /// <param name="fieldType"></param>
        /// <param name="bNullable"></param>
        /// <param name="bArray"></param>
        /// <param name="nMaxElements"></param>
        /// <param name="nPrimaryKeyIndex"></param>
        /// <param name="bExport">Whether this field should be exportable</param>
        /// <param name="bExposedToClient">Whether this field should appear to the client or not, is initially true always true except for internal usage for auto generating fields</param>
        public void AddField(int nFieldId, string strFieldName, FieldType fieldType, bool bNullable, bool bArray, int nMaxElements, int nPrimaryKeyIndex, bool bExposedToClient = true, bool bExport = true)
        {
            // Verifies the name is unused before any of the three collections changes; if it
            // fails, they stay consistent with each other.
            Util.Verify(!m_fieldProperties.ContainsKey(strFieldName), "Must not overwrite an existing field property [" + strFieldName + "]");
            
            FieldProperties fp = new FieldProperties(fieldType, bNullable, bArray, nMaxElements, nPrimaryKeyIndex, bExposedToClient, bExport);
        
            m_fieldProperties.Add(strFieldName, fp);

            // Strip off the HasNull flag, we don't care about that here, its used for HPlugin to HSS communication
            int nTemp = nFieldId & 0x0000FFFF;
            // Only the low 16 bits are kept, e.g. 0x00030012 becomes 0x0012. Two ids that differ
            // only in the high bits collide, and Dictionary.Add then throws after the field is
            // already in m_fieldProperties, leaving the collections out of step.
            m_fieldIdToFieldName.Add(nTemp, strFieldName);

            m_orderedFields.Add(strFieldName);
        }

        public FieldProperties GetFieldProperties(string strFieldName)
        {
            FieldProperties fp = null;
            
            // An unknown name gives null rather than an exception, so callers must check the
            // result.
            m_fieldProperties.TryGetValue(strFieldName, out fp);

            // Note: it is valid to find no field properties being returned

            return fp;
        }
        
        /// <summary>
        /// Gets the "exposed to client" properties
        /// </summary>
        /// <returns>Returns a list of Field names or Field types</returns>
        public List<object> GetClientExposedProperties(PropertyType propType)
        {
            // Results follow insertion order from m_orderedFields, not dictionary order, so names
            // and types line up by position when the method is called once for each PropertyType.
            List<object> listOfProperties = new List<object>();

            foreach (string strField in m_orderedFields)
            {
                ComponentMetaData.FieldProperties fp = GetFieldProperties(strField);
                Util.Verify(fp != null, "Field [" + strField + "] does not have its metadata properties??");
                // Fields that are not exposed are skipped entirely, so positions in this list
                // count only exposed fields, matching GetFieldNameIndex.
                if (fp.ExposedToClient)
                {
                    if (propType == PropertyType.FieldName)
                    {
                        listOfProperties.Add(strField);
                    }
                    else if (propType == PropertyType.FieldType)
                    {
                        listOfProperties.Add(fp.FieldType);
                    }
                    else
                    {
                        Util.Verify(false, "Unknown PropertyType [" + propType.ToString() + "]");
                    }
                }
            }

            return listOfProperties;
        }

        /// <summary>
        /// Returns the number of exportable fields
        /// </summary>
        public int GetExportKeysCount()
        {
            int nCount = 0;
            // Counts over every field, including those not exposed to the client, so this can
            // exceed the length of GetClientExposedProperties.
            foreach (var entry in m_fieldProperties)
            {
                if (entry.Value.Export)
                {
                    nCount++;
                }
            }

            return nCount;
        }

        public bool IsFieldExportable(string strField)
        {
            FieldProperties fp;

            // An unknown field fails the Verify, unlike GetFieldProperties, which returns null.
            Util.Verify(m_fieldProperties.TryGetValue(strField, out fp), "Could not find field [" + strField + "]");

            return fp.Export;
        }
        

        /// <summary>
        /// Expects the id with its high 16 bits already removed, as stored by AddField; returns
        /// null if not found.
        /// </summary>
        public string GetFieldNameFromFieldId(int nFieldId)
        {
            string strFieldName;
            if (m_fieldIdToFieldName.TryGetValue(nFieldId, out strFieldName))
            {
                return strFieldName;
            }
            return null;
        }

        public int GetFieldCount()
        {
            // Both collections grow together in AddField, so their counts can differ only if an
            // AddField failed partway.
            Util.Verify(m_fieldProperties.Count == m_orderedFields.Count, "");
            return m_fieldProperties.Count;
        }

        public KeyValuePair<string, FieldProperties> GetFieldPair(int nIndex)
        {
            // Dictionary enumeration order is not guaranteed to match insertion order, so this
            // index need not match m_orderedFields. ElementAt is O(n) per call and throws
            // ArgumentOutOfRangeException for an out-of-range index.
            return m_fieldProperties.ElementAt(nIndex);
        }

        public List<string> GetOrderedFieldNames()
        {
            // Returns the live list, not a copy; changes made by the caller change this metadata.
            return m_orderedFields;
        }

        /// <summary>
        /// Method finds the field name in the ordered metadata, it returns the index position of the field
        /// counting only the fields that are exposed to the client.
        /// </summary>
        /// <param name="strFieldNameToFind">Field name to find the index position for</param>
        /// <returns>Index position of the fieldname in the metadata list, or -1 if not found</returns>
        public int GetFieldNameIndex(string strFieldNameToFind)
        {
            // Counts only exposed fields ahead of the match, e.g. with fields A (hidden), B, C,
            // looking up "c" returns 1.
            int nMetaDataArgIndex = 0;
            bool bFound = false;
            foreach (string strField in m_orderedFields)
            {
                ComponentMetaData.FieldProperties fp = GetFieldProperties(strField);
                Util.Verify(fp != null, "Field [" + strField + "] does not have its metadata properties??");
                if (fp.ExposedToClient)
                {
                    // The name match ignores case, like the dictionary comparer. A field that is
                    // not exposed is never matched, so looking it up returns -1.
                    if (string.Compare(strField, strFieldNameToFind, true) == 0)
                    {
                        bFound = true;
                        break;
                    }
                    else
                        nMetaDataArgIndex++;
                }
            }

            if (!bFound)
                return -1; // couldn't find the field

            return nMetaDataArgIndex;
        }

        // The metadata information
        Dictionary<string, FieldProperties> m_fieldProperties;
        // Maps the field id to its field name
        Dictionary<int, string> m_fieldIdToFieldName;
        // Keep around the fields in their originator order (just like a metadata list)
        List<string> m_orderedFields;

    }
}
