/*
 * Holds field data in two forms: raw arrays parsed by the array constructor (a global header, a
 * two-row column header of field ids and types, and an optional rows-by-columns data grid), read
 * through GetValue and its typed variants; and a case-insensitive map from field name to typed
 * column objects, filled by the Add, Insert and InsertResponseData methods and read by Get and
 * GetRowsAndRemove. InsertResponseData maps incoming field ids to names and types through
 * ComponentMetaData, then pads shorter columns with empty cells. The Export methods turn the map
 * back into the three-element array shape, nesting dictionary fields as nested instances. The
 * array constructor leaves the map empty.
 */
using ZalteRen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace ZalteRen
{
    public class SdoVariant
    {
        /// <summary>
        /// OLE Automation date 0.0. InsertResponseData reads a cell equal to this value as null for
        /// nullable date fields, and GenerateStringDataParameters formats it as the value sent for
        /// empty date and time cells.
        /// </summary>
        static readonly DateTime c_dtZeroOleAutomationDate = (DateTime)DateTime.FromOADate(0.0);

        // For internal parsing, do not export
        const byte SDO_VER_VARIANT2 = 8;

        // Commonly encoded topics
        public const ushort TR_PARAMETERS = 2361;

        // There can be multiple topics within a response, so we do not use the topic at the moment.
        const ushort UNDEFINED_TOPIC = 0xFFFF;

        // Field ids used in the column header of request parameters and dictionaries
        const ushort F_FIELDNAME = 789;
        const ushort F_VALUE = 16;
        const ushort F_SPECIALFIELD = 5269;
        /// <summary>
        /// F_KEY takes the place of F_FIELDNAME as the first column id in
        /// ExportAsRequestDictionary; F_VALUE and F_SPECIALFIELD head the second and third columns
        /// in both exports.
        /// </summary>
        const ushort F_KEY = 974;

        // Header ID row in the column meta data section
        private enum ColumnHeaderRow : int
        {
            /// <summary>
            /// Row 0 of a column header holds field ids and row 1 holds type codes. The same two
            /// values are also used to index the two-element global header, where element 0 is the
            /// encoding version and element 1 is the topic.
            /// </summary>
            FieldID = 0,
            FieldType = 1
        }


        /// <summary>
        /// Both are copied from the global header by the array constructor and by the first
        /// InsertResponseData call that carries data.
        /// </summary>
        byte m_nEncodingVersion;
        ushort m_nTopic;

    /// <summary>
    /// The column header is the driver of in what order the fields data is populated in the data section. 
    /// This means that every row we read through the rows of the column header and pull out the appropriate value from the data.
    /// </summary>
        private object[,] m_columnHeader;

        // this can be null if there is no data section
        private object[,] m_data;
        /// <summary>
        /// Exposes the raw data grid as parsed. It stays null for the default constructor and for
        /// input whose third element is null.
        /// </summary>
        public object[,] Data { get { return m_data; } }

        /// <summary>
        /// Column storage keyed by field name with OrdinalIgnoreCase, so "Price" and "price" name
        /// the same field. Each value is one typed column whose rows are addressed by index. The
        /// export and conversion methods walk this map in its enumeration order, so that order
        /// decides row and column order in their output.
        /// </summary>
        Dictionary<string, SdoVariantFieldBase> m_fieldToData;

        /// <summary>
        /// Shared setup for both constructors: default header values and an empty case-insensitive
        /// field map.
        /// </summary>
        private void Init()
        {
            m_nEncodingVersion = SDO_VER_VARIANT2;
            m_nTopic = UNDEFINED_TOPIC;
            m_fieldToData = new Dictionary<string, SdoVariantFieldBase>(StringComparer.OrdinalIgnoreCase); 
        }

        /// <summary>
        /// Starts with no fields; used when building request data through Add and Insert, and by
        /// ConvertFromZalnoroDictionary for nested dictionaries.
        /// </summary>
        public SdoVariant()
        {
            Init();
        }

        // constructor taking a variant into the SDO
        public SdoVariant(Object vInput)
        {
            // Parses a three-element array: element 0 is the global header, element 1 the
            // object[,] column header, element 2 the object[,] data grid or null. For example, {
            // {(byte)8, (ushort)2361}, object[2,3], object[5,3] } gives version 8, topic 2361,
            // three columns and five data rows. The field map is not filled from this input.
            Init();

            // Make sure the input is an array
            Util.Verify(vInput.GetType().IsArray);

            // it is an array...cast to a generic Variant array
            Array vArray = (Array)vInput;

            // it should be a 1D array
            Util.Verify(vArray.Rank == 1);

            // Make sure that the embedded object is an array
            Util.Verify(vArray.GetValue(0).GetType().IsArray);

            // get the embedded array in 2D, it should be of size 2x2
            object[] vParamsArray = (Object[])vArray.GetValue(0);

            // Pull data out into the header structure
            m_nEncodingVersion = (byte)vParamsArray[(int)ColumnHeaderRow.FieldID];
            // These casts unbox, so the header elements must already be a boxed byte and a boxed
            // ushort; a boxed int in either place throws InvalidCastException.
            m_nTopic = (ushort)vParamsArray[(int)ColumnHeaderRow.FieldType];

            // Load in the column headers
            Util.Verify(vArray.GetValue(1).GetType().IsArray);
            // The cast requires a two-dimensional object array; any other array type throws
            // InvalidCastException here.
            m_columnHeader = (object[,])vArray.GetValue(1);

            // A null data section leaves m_data null, after which GetNumDataRows returns 0 and
            // GetValue returns null.
            if (vArray.GetValue(2) != null)
            {
                Util.Verify(vArray.GetValue(2).GetType().IsArray, "");
                m_data = (object[,])vArray.GetValue(2);

                // Every data row must have one cell per header column, since cells are found by
                // the column index of their field id.
                Util.Verify(m_columnHeader.GetLength(1) == m_data.GetLength(1));
            }
        }

        /// <summary>
        /// Scans row 0 of the given header for the id and returns its column index, or -1 when no
        /// column matches. Each header cell is unboxed as ushort before the comparison.
        /// </summary>
        int GetFieldIdColumn(object[,] oHeader, int nFieldId)
        {
            for (int nCol = 0; nCol < oHeader.GetLength(1); nCol++)
            {
                if (nFieldId == (ushort)oHeader[(int)ColumnHeaderRow.FieldID, nCol])
                    return nCol;
            }
            return -1;
        }

        /// <summary>
        /// Appends incoming rows after the longest existing column. For example, if the longest
        /// column holds 10 rows, the new rows are written at indexes 10 onwards.
        /// </summary>
        public void AddResponseData(Object oData, ComponentMetaData componentMetaData, PopulateErrorComponentDelegate populateErrorComponentDelegate = null)
        {
            // Find the max rows of data in the data bank, so we know where to start inserting
            int nCurrentMaxRow = GetMaxRows(null);

            InsertResponseData(oData, componentMetaData, nCurrentMaxRow, populateErrorComponentDelegate);
        }

        /// <summary>
        /// Writes incoming row r of the response grid to stored row nStartIndex + r, one column at
        /// a time, routing empty and null cells and converting bools and zero dates before storing.
        /// It then pads every field up to the longest column so all columns keep equal length.
        /// </summary>
        public void InsertResponseData(Object oData, ComponentMetaData componentMetaData, int nStartIndex, PopulateErrorComponentDelegate populateErrorComponentDelegate = null)
        {
            // A null response is ignored, leaving stored data untouched.
            if (oData == null)
            {
                // Sometimes we may actually get null data back from the data store.  If we do, then there is nothing to add.
                return;
            }

            // Make sure the input is an array
            Util.Verify(oData.GetType().IsArray);

            // it is an array...cast to a generic Variant array
            Array vArray = (Array)oData;

            // it should be a 1D array
            Util.Verify(vArray.Rank == 1);

            // Make sure that the embedded object is an array
            Util.Verify(vArray.GetValue(0).GetType().IsArray);

            // This check comes before the header is read, so an empty response on a fresh instance
            // neither adopts the header nor seeds any fields.
            if (vArray.GetValue(2) == null)
            {
                // when there is no data, the SDO export gives an array of NULL instead of a 3D array of NULL
                return;
            }

            // get the embedded array in 2D, it should be of size 2x2
            object[] vParamsArray = (Object[])vArray.GetValue(0);

            // Pull data out into the header structure
            if (m_fieldToData.Count == 0)
            {
                // Add the header to this object if it does not exist
                m_nEncodingVersion = (byte)vParamsArray[(int)ColumnHeaderRow.FieldID];
                m_nTopic = (ushort)vParamsArray[(int)ColumnHeaderRow.FieldType];

                // Add the field data with the appropriate type
                for (int nField = 0; nField < componentMetaData.GetFieldCount(); nField++)
                {
                    // Fields are seeded from the metadata rather than from the response's column
                    // header, so a field missing from this response still gets a column, which the
                    // padding step below fills with empty cells. This seeding happens only while
                    // the map is empty; ClearFieldsData keeps the entries, so later responses
                    // reuse them.
                    KeyValuePair<string, ComponentMetaData.FieldProperties> kvpairField = componentMetaData.GetFieldPair(nField);

                    // The column class follows the metadata type, so later Insert calls for this
                    // field must pass the same FieldType or fail their type check.
                    SdoVariantFieldBase field = CreateSdoVariantField(kvpairField.Value.FieldType);

                    m_fieldToData.Add(kvpairField.Key, field);
                }
            }

            // With metadata that lists no fields, seeding adds nothing and this check fails.
            Util.Verify(m_fieldToData.Count > 0, "There are no fields in this output data??");

            // Element 2 is the data grid and element 1 its column header, the same layout the
            // array constructor reads.
            object[,] vDataArray = (Object[,])vArray.GetValue(2);
            object[,] vColumnHeader = (Object[,])vArray.GetValue(1);

            // Number of incoming rows, taken from the first dimension of the data grid.
            int nRow = vDataArray.GetLength(0);

            for (int nCol = 0; nCol < vColumnHeader.GetLength(1); nCol++)
            {
                // The field id must be a boxed ushort; metadata then turns it into a field name,
                // and the name into the declared type and nullability.
                int nFieldId = (ushort)vColumnHeader[(int)ColumnHeaderRow.FieldID, nCol];

                string strFieldName = componentMetaData.GetFieldNameFromFieldId(nFieldId);

                FieldType fieldType = componentMetaData.GetFieldProperties(strFieldName).FieldType;
                bool nullableField = componentMetaData.GetFieldProperties(strFieldName).Nullable;

                for (int nField = 0; nField < nRow; nField++)
                {
                    int row = nStartIndex + nField;

                    // Empty cells are tested before null cells, and each kind is stored as its own
                    // marker at the target row rather than as a value.
                    if (Util.IsVariantEmpty(vDataArray[nField, nCol]))
                    {
                        InsertEmpty(strFieldName, row, fieldType);
                        continue;
                    }

                    if (Util.IsVariantNull(vDataArray[nField, nCol]))
                    {
                        InsertNull(strFieldName, row, fieldType);
                        continue;
                    }

                    if (fieldType == FieldType.Boolean) // This is here because getting a nonconvertible exception for bool was difficult to trace
                    {
                        // The cell is parsed by Util.TryParseBool and the parsed bool, not the raw
                        // cell, is stored; a failed parse reports the field name and type.
                        bool value = false;
                        Util.Verify(Util.TryParseBool(vDataArray[nField, nCol], ref value), "Failed to convert value of field [" + strFieldName + "] value to type [" + fieldType.ToString() + "]");
                        Insert(strFieldName, value, fieldType, row, populateErrorComponentDelegate);
                        continue;
                    }

                    // Only nullable date and time fields treat the OLE zero date as null. For
                    // example, a nullable Date cell equal to DateTime.FromOADate(0) is stored as
                    // null, while a non-nullable field keeps it as a value. The cast requires the
                    // cell to be a boxed DateTime.
                    if (FieldTypeUtil.IsDateType(fieldType) && nullableField)
                    {
                        if (((DateTime)vDataArray[nField, nCol]).Equals(c_dtZeroOleAutomationDate))
                        {
                            InsertNull(strFieldName, row, fieldType);
                            continue;
                        }
                    }

                    // Any other cell goes through Insert, which casts it to the field's CLR type
                    // and sets it at the target row.
                    Insert(strFieldName, vDataArray[nField, nCol], fieldType, row, populateErrorComponentDelegate);
                }
            }

            // Now we need to verify that any field data that is missing is filled-in as an empty variable
            int nMaxRows = GetMaxRows(null);
            foreach (KeyValuePair<string, SdoVariantFieldBase> kvpair in m_fieldToData)
            {
                // Pads each column to the longest one by appending empty cells at the end. For
                // example, with a longest column of 15 rows, a field holding 12 rows gets 3 empty
                // cells appended.
                int nEmptyAdditions = nMaxRows - kvpair.Value.GetRowCount();
                for (int i = 0; i < nEmptyAdditions; i++)
                {
                    AddEmpty(kvpair.Key, kvpair.Value.FieldType);
                }
            }
        }

        /// <summary>
        /// Empties each column's rows but keeps the field entries and their types, so the next
        /// InsertResponseData call skips seeding and reuses these columns.
        /// </summary>
        public void ClearFieldsData()
        {
            foreach (KeyValuePair<string, SdoVariantFieldBase> kvpair in m_fieldToData)
            {
                kvpair.Value.Clear();
            }
        }

        /// <summary>
        /// Appends one nested dictionary to a column, using Util's empty and null tests on the
        /// nested value to append an empty or null marker instead of the instance.
        /// </summary>
        private void AddSdoVariantDataIntoField(SdoVariantFieldBase sdoField, SdoVariant sdoVar)
        {
            if (Util.IsVariantEmpty(sdoVar))
            {
                sdoField.AddDataEmpty();
                return;
            }

            if (Util.IsVariantNull(sdoVar))
            {
                sdoField.AddDataNull();
                return;
            }

            sdoField.AddData(sdoVar);
        }

        // Add a new field containing some data
        public void Add(string strFieldName, Object oValue, FieldType fieldType, PopulateErrorComponentDelegate populateErrorComponentDelegate = null, ComponentVerify verification = null)
        {
			// The optional verification runs before anything is stored, so a rejected value leaves
			// the field unchanged.
			if (null != verification)
				verification.VerifySet(strFieldName, oValue, populateErrorComponentDelegate);

            // An existing field gets the value appended as a new row; a new field is created with
            // the value as its only row. The casts are unboxing, so the value must be the exact
            // CLR type: a boxed int passed for an Int64 field throws InvalidCastException, which
            // the general catch below reports.
            try
            {
				SdoVariantFieldBase field;
                if (m_fieldToData.TryGetValue(strFieldName, out field))
                {
                    // Add the field to an existing set
                    Util.Verify(fieldType == field.FieldType, "Adding value to field [" + strFieldName + "] with non matching value type");

					// String, XMLElement and Base64Binary columns all hold text, so they share the
					// string overload.
					if (fieldType == FieldType.String || fieldType == FieldType.XMLElement || fieldType == FieldType.Base64Binary)
                    {
						field.AddData((string)oValue);
                    }
                    else if (fieldType == FieldType.UnsignedByte)
                    {
                        field.AddData((byte)oValue);
                    }
                    else if (fieldType == FieldType.Int16)
                    {
                        field.AddData((short)oValue);
                    }
                    else if (fieldType == FieldType.Boolean)
                    {
                        field.AddData((bool)oValue);
                    }
                    else if (fieldType == FieldType.Int32)
                    {
                        field.AddData((int)oValue);
                    }
                    else if (FieldTypeUtil.IsDateOrTimeType(fieldType))
                    {
                        field.AddData((DateTime)oValue);
                    }
                    else if (fieldType == FieldType.Int64)
                    {
                        field.AddData((long)oValue);
                    }
                    else if (fieldType == FieldType.Float)
                    {
                        field.AddData((float)oValue);
                    }
                    else if (fieldType == FieldType.Double)
                    {
                        field.AddData((double)oValue);
                    }
                    else if (fieldType == FieldType.Dictionary)
                    {
                        // The dictioanry has to be converted into an SDO and then inserted into the field
                        SdoVariant sdovar = ConvertFromZalnoroDictionary(oValue, populateErrorComponentDelegate);

                        // The converted dictionary may be empty or null, which
                        // AddSdoVariantDataIntoField stores as a marker instead of an instance.
                        AddSdoVariantDataIntoField(field, sdovar);
                    }
                    else
                    {
                        Util.Verify(false, "Unknown field type [" + fieldType + "] for field [" + strFieldName + "].");
                    }
                }
                else 
                {
                    // This is a new field
                    switch (fieldType)
                    {
                        // Each case builds the column class matching the type, unlike the
                        // existing-field branch, which groups the date and time types under one
                        // check.
                        case FieldType.String:
                            CreateAndAddStringField(strFieldName, (String)oValue); break;
                        case FieldType.XMLElement:
                            CreateAndAddXmlElementField(strFieldName, (String)oValue); break;
                        case FieldType.UnsignedByte:
                            CreateAndAddUnsignedByteField(strFieldName, (Byte)oValue); break;
                        case FieldType.Int16:
                            CreateAndAddShortField(strFieldName, (Int16)oValue); break;
                        case FieldType.Boolean:
                            CreateAndAddBoolField(strFieldName, (Boolean)oValue); break;
                        case FieldType.Int32:
                            CreateAndAddIntField(strFieldName, (Int32)oValue); break;
                        case FieldType.Date:
                            CreateAndAddDateField(strFieldName, (DateTime)oValue); break;
                        case FieldType.Time:
                            CreateAndAddTimeField(strFieldName, (DateTime)oValue); break;
                        case FieldType.DateTime:
                            CreateAndAddDateTimeField(strFieldName, (DateTime)oValue); break;
                        case FieldType.DateTimeMS:
                            CreateAndAddDateTimeMSField(strFieldName, (DateTime)oValue); break;
                        case FieldType.TimeMS:
                            CreateAndAddTimeMSField(strFieldName, (DateTime)oValue); break;
                        case FieldType.Int64:
                            CreateAndAddLongField(strFieldName, (Int64)oValue); break;
                        case FieldType.Float:
                            CreateAndAddFloatField(strFieldName, (float)oValue); break;
                        case FieldType.Double:
                            CreateAndAddDoubleField(strFieldName, (double)oValue); break;
                        case FieldType.Dictionary:
                            CreateAndAddDictionaryField(strFieldName, ConvertFromZalnoroDictionary(oValue, populateErrorComponentDelegate)); break;
                        case FieldType.Base64Binary:
                            CreateAndAddBinaryField(strFieldName, (String)oValue); break;
                        default:
                            Util.Verify(false, "Unknown field type [" + fieldType + "] for field [" + strFieldName + "].");
                            break;
                    }
                }
            }
            catch (COMException)
            {
                // COM exceptions pass through unchanged; every other exception, including failed
                // casts, is turned into a FailedAddIntoDataStorePossibleTypeConversionError report
                // carrying the field name, type and original message.
                throw;
            }
            catch (Exception e)
            {
                Util.VerifyThrow(false,
                                 ErrorId.FailedAddIntoDataStorePossibleTypeConversionError,
                                 populateErrorComponentDelegate,
								strFieldName, fieldType.ToString(), e.Message);
            }
        }

        /// <summary>
        /// Appends a null row, creating the field with the given type if it is missing; an existing
        /// field must have the same type.
        /// </summary>
        public void AddNull(string strFieldName, FieldType fieldType)
        {
            SdoVariantFieldBase field;
            if (m_fieldToData.TryGetValue(strFieldName, out field))
            {
                Util.Verify(field.FieldType == fieldType);

                field.AddDataNull();
            }
            else
            {
                field = CreateSdoVariantField(fieldType);

                field.AddDataNull();

                m_fieldToData.Add(strFieldName, field);
            }
        }

        /// <summary>
        /// Appends an empty row under the same rules as AddNull; InsertResponseData uses it to pad
        /// short columns.
        /// </summary>
        public void AddEmpty(string strFieldName, FieldType fieldType)
        {
            SdoVariantFieldBase field;
            if (m_fieldToData.TryGetValue(strFieldName, out field))
            {
                Util.Verify(field.FieldType == fieldType);

                field.AddDataEmpty();
            }
            else
            {
                field = CreateSdoVariantField(fieldType);

                field.AddDataEmpty();

                m_fieldToData.Add(strFieldName, field);
            }
        }

        /// <summary>
        /// Builds an L-by-2 array with one row per field: the field name as key and its single
        /// value as a string, or DBNull for a null cell. For example, fields a = "1" and b = null
        /// give [["a", "1"], ["b", DBNull]]. A field holding more or fewer than one row fails the
        /// check below.
        /// </summary>
        public object ConvertToZalnoroDictionary()
        {
            // dictionary is 2D array with Lx2 elements, column 0 is the dictionary key  
            //  Note : a key is not allowed to be blank
            // column 1 is the associated data (value) and it is to be given as a string.
            object[,] dictionaryArray = new object[m_fieldToData.Count, 2];

            int nRowCount = 0;
            foreach (KeyValuePair<string, SdoVariantFieldBase> kvpair in m_fieldToData)
            {
                Util.Verify(kvpair.Value.GetRowCount() == 1, "Dictionaries should only have one value per key");

                dictionaryArray[nRowCount, 0] = kvpair.Key;

                if (kvpair.Value.IsNull(0))
                {
                    dictionaryArray[nRowCount, 1] = System.DBNull.Value;
                }
                else
                {
                    dictionaryArray[nRowCount, 1] = kvpair.Value.GetDataString(0);
                }

                nRowCount++;
            }

            return dictionaryArray;
        }

        /// <summary>
        /// Accepts either a three-element encoded array whose element 2 holds the table, or a bare
        /// two-dimensional key/value table, and copies each row into a new instance as a String
        /// field named by the key.
        /// </summary>
        SdoVariant ConvertFromZalnoroDictionary(Object oValue, PopulateErrorComponentDelegate populateErrorComponentDelegate)
        {
            // Unlike other type conversions, when we get a dictionary we are getting a two column table representing
            // key value pairs.  Ideally we want to get a one row array that has two sub rows representing the key
            // value pairs.

            // The dictionary is either an SDO encoded VARIANT (a 3-element array with a 2D array as the data)
            // or a plain 2D key-value pair array.
            Util.Verify(oValue.GetType().IsArray, "Conversion to a dictionary requires argument to be an array");

            object[,] tbl = null;
            // A rank-1 input is cast to object[], so it must be an object array at runtime and
            // have exactly three elements.
            if (oValue.GetType().GetArrayRank() == 1)
            {
                object[] array = (object[]) oValue;

                Util.Verify(array.GetLength(0) == 3, "SDO encoded as VARIANT must have length of exactly 3");

                // An empty data part returns null, which the callers store as an empty or null
                // marker rather than as a dictionary.
                if ( Util.IsVariantEmpty( array[2] ) )
                {
                    return null;
                }

                // when array[2] is a VT_ARRAY then value can be actually VT_NULL so the condition check above will actually fail if we don't handle this
                Util.Verify(!Util.IsVariantNull(array[2]), "SDO encoded VARIANT must not have its data component be VT_NULL!  It can be VT_EMPTY but not VT_NULL.  If a dictionary field is VT_NULL, oValue should be VT_NULL and it should have been caught and handled earlier.  Check that the SDO encoded VARIANT conversion is correct and that the call before Add or Insert is handling VT_NULL.");

                // The data part must be a two-dimensional array holding two columns, key then
                // value.
                Util.Verify(array[2].GetType().IsArray && array[2].GetType().GetArrayRank() == 2, "Must be a 2D array");

                tbl = (object[,]) array[2];
            }
            else
            {
                Util.Verify(oValue.GetType().GetArrayRank() == 2, "Dictionary array must either be a 1D SDO encoded VARIANT array OR a 2D key-value pair array");

                // Nothing but straight data, which will be required by the service field handlers
                tbl = (object[,])oValue;
            }

            // Each key becomes one String field in this new instance; a key repeated
            // case-insensitively appends a second row to the same field.
            SdoVariant oStringArrayParameters = new SdoVariant();

            Util.Verify(tbl.GetLength(1) == 2, "Dictionary array must have exactly two columns representing key-value pairs");

            // The table's own lower bounds are used, so arrays that do not start at zero are read
            // correctly. For example, rows 1 to 3 and columns 1 to 2 give i from 1 to 3, with the
            // key in column 1 and the value in column 2.
            int baseKeyIndex = tbl.GetLowerBound(0), baseValIndex = tbl.GetLowerBound(1);

            for ( int i = baseKeyIndex ; i < baseKeyIndex + tbl.GetLength(0) ; i++ )
            {
                // A null key raises DictionaryKeyCannotBeNull; after that check the following test
                // only skips rows whose key is empty.
                Util.VerifyThrow(!Util.IsVariantNull(tbl.GetValue(i, baseValIndex)), ErrorId.DictionaryKeyCannotBeNull, populateErrorComponentDelegate);
                if (Util.IsVariantNullOrEmpty(tbl.GetValue(i, baseValIndex)))
                    continue;

                // A null value becomes a null cell and an empty value an empty cell; any other
                // value is stored through ToString, so 42 is kept as "42".
                if (Util.IsVariantNull(tbl.GetValue(i, baseValIndex + 1)))
                {
                    oStringArrayParameters.AddNull(tbl.GetValue(i, baseValIndex).ToString(), FieldType.String);
                }
                else if (Util.IsVariantEmpty(tbl.GetValue(i, baseValIndex + 1)))
                {
                    oStringArrayParameters.AddEmpty(tbl.GetValue(i, baseValIndex).ToString(), FieldType.String);
                }
                else
                {
                    oStringArrayParameters.Add(tbl.GetValue(i, baseValIndex).ToString(), tbl.GetValue(i, baseValIndex + 1).ToString(), FieldType.String);
                }
            }

            return oStringArrayParameters;
        }

        // Insert some new data into an existing field
        public void Insert(string strFieldName, Object oValue, FieldType fieldType, int nIndex, PopulateErrorComponentDelegate populateErrorComponentDelegate , ComponentVerify verification = null)
        {
			if (null != verification)
				verification.VerifySet(strFieldName, oValue, populateErrorComponentDelegate);

            // Like Add, except that an existing field has its row at nIndex set instead of
            // appended. A field that does not exist yet is created with the value as its only row,
            // so the value lands at row 0 whatever nIndex is.
            try
            {
                SdoVariantFieldBase field;
                if (m_fieldToData.TryGetValue(strFieldName, out field))
                {
                    // Insert the field into an existing set
                    Util.Verify(field.FieldType == fieldType, "Inserting value for field [" + strFieldName + "] with non matching value type.");

					if (fieldType == FieldType.String || fieldType == FieldType.XMLElement || fieldType == FieldType.Base64Binary)
                    {
						field.SetData((string)oValue, nIndex);
                    }
                    else if (fieldType == FieldType.UnsignedByte)
                    {
                        field.SetData((byte)oValue, nIndex);
                    }
                    else if (fieldType == FieldType.Int16)
                    {
                        field.SetData((short)oValue, nIndex);
                    }
                    else if (fieldType == FieldType.Boolean)
                    {
                        field.SetData((bool)oValue, nIndex);
                    }
                    else if (fieldType == FieldType.Int32)
                    {
                        field.SetData((int)oValue, nIndex);
                    }
                    else if (FieldTypeUtil.IsDateOrTimeType(fieldType))
                    {
                        field.SetData((DateTime)oValue, nIndex);
                    }
                    else if (fieldType == FieldType.Int64)
                    {
                        field.SetData((Int64)oValue, nIndex);
                    }
                    else if (fieldType == FieldType.Float)
                    {
                        field.SetData((float)oValue, nIndex);
                    }
                    else if (fieldType == FieldType.Double)
                    {
                        field.SetData((double)oValue, nIndex);
                    }
                    else if (fieldType == FieldType.Dictionary)
                    {
                        // The dictioanry has to be converted into an SDO and then inserted into the field
                        SdoVariant sdovar = ConvertFromZalnoroDictionary(oValue, populateErrorComponentDelegate);

                        // The converted dictionary is tested for empty and null first, so those
                        // cases set a marker at the row instead of a nested instance.
                        if (Util.IsVariantEmpty(sdovar))
                            field.SetDataEmpty(nIndex);
                        else if (Util.IsVariantNull(sdovar))
                            field.SetDataNull(nIndex);
                        else
                            field.SetData(sdovar, nIndex);
                    }
                    else
                    {
                        Util.Verify(false, "Unknown field type [" + fieldType + "] for field [" + strFieldName + "].");
                    }
                }
                else
                {
                    switch (fieldType)
                    {
                        case FieldType.String:
                            CreateAndAddStringField(strFieldName, (String)oValue); break;
                        case FieldType.XMLElement:
                            CreateAndAddXmlElementField(strFieldName, (String)oValue); break;
                        case FieldType.UnsignedByte:
                            CreateAndAddUnsignedByteField(strFieldName, (Byte)oValue); break;
                        case FieldType.Int16:
                            CreateAndAddShortField(strFieldName, (Int16)oValue); break;
                        case FieldType.Boolean:
                            CreateAndAddBoolField(strFieldName, (Boolean)oValue); break;
                        case FieldType.Int32:
                            CreateAndAddIntField(strFieldName, (Int32)oValue); break;
                        case FieldType.Date:
                            CreateAndAddDateField(strFieldName, (DateTime)oValue); break;
                        case FieldType.Time:
                            CreateAndAddTimeField(strFieldName, (DateTime)oValue); break;
                        case FieldType.DateTime:
                            CreateAndAddDateTimeField(strFieldName, (DateTime)oValue); break;
                        case FieldType.DateTimeMS:
                            CreateAndAddDateTimeMSField(strFieldName, (DateTime)oValue); break;
                        case FieldType.TimeMS:
                            CreateAndAddTimeMSField(strFieldName, (DateTime)oValue); break;
                        case FieldType.Int64:
                            CreateAndAddLongField(strFieldName, (Int64)oValue); break;
                        case FieldType.Float:
                            CreateAndAddFloatField(strFieldName, (float)oValue); break;
                        case FieldType.Double:
                            CreateAndAddDoubleField(strFieldName, (double)oValue); break;
                        case FieldType.Dictionary:
                            CreateAndAddDictionaryField(strFieldName, ConvertFromZalnoroDictionary(oValue, populateErrorComponentDelegate)); break;
                        case FieldType.Base64Binary:
                            CreateAndAddBinaryField(strFieldName, (String)oValue); break;
                        default:
                            Util.Verify(false, "Unknown field type [" + fieldType + "] for field [" + strFieldName + "].");
                            break;
                    }
                }
            }
            catch (COMException)
            {
                // COM exceptions pass through; every other exception becomes a
                // FailedInsertIntoDataStorePossibleBadIndexOrBadTypeConversion report carrying the
                // field name, index, type and original message.
                throw;
            }
            catch (Exception e)
            {
                Util.VerifyThrow(false,
                                 ErrorId.FailedInsertIntoDataStorePossibleBadIndexOrBadTypeConversion,
                                 populateErrorComponentDelegate,
								strFieldName, nIndex.ToString(), fieldType.ToString(), e.Message);
            }
        }

        /// <summary>
        /// Sets an already converted nested instance at nIndex. The field, if present, must be a
        /// Dictionary field; a missing field may only be created at index 0, as its first row.
        /// </summary>
        public void Insert(string strFieldName, SdoVariant sdovarValue, int nIndex)
        {
            SdoVariantFieldBase field;
            if (m_fieldToData.TryGetValue(strFieldName, out field))
            {
                // Insert the field into an existing set
                Util.Verify(field.FieldType == FieldType.Dictionary);

                field.SetData(sdovarValue, nIndex);
            }
            else
            {
                // add in case the field doesn't exist
                Util.Verify(nIndex == 0);

                CreateAndAddDictionaryField(strFieldName, sdovarValue);
            }
        }

        /// <summary>
        /// Marks the row at nIndex as null through InsertNullOrEmpty.
        /// </summary>
        public void InsertNull(string strFieldName, int nIndex, FieldType fieldType)
        {
            InsertNullOrEmpty(strFieldName, nIndex, fieldType, true);
        }

        /// <summary>
        /// Marks the row at nIndex as empty through InsertNullOrEmpty.
        /// </summary>
        public void InsertEmpty(string strFieldName, int nIndex, FieldType fieldType)
        {
            InsertNullOrEmpty(strFieldName, nIndex, fieldType, false);
        }

        /// <summary>
        /// Sets a null or empty marker at nIndex. A missing field is first created with the given
        /// type, and an existing field must have the same type.
        /// </summary>
        private void InsertNullOrEmpty(string strFieldName, int nIndex, FieldType fieldType, bool bIsNull)
        {
            SdoVariantFieldBase field;
            if (m_fieldToData.TryGetValue(strFieldName, out field))
            {
                Util.Verify(field.FieldType == fieldType);

                if (bIsNull)
                {
                    field.SetDataNull(nIndex);
                }
                else
                {
                    field.SetDataEmpty(nIndex);
                }
            }
            else
            {
                field = CreateSdoVariantField(fieldType);

                if (bIsNull)
                {
                    field.SetDataNull(nIndex);
                }
                else
                {
                    field.SetDataEmpty(nIndex);
                }

                // The new column is registered only after the marker has been set, so if setting
                // it throws, the map is left unchanged.
                m_fieldToData.Add(strFieldName, field);
            }
        }

        /// <summary>
        /// Maps each FieldType to its column class, holding no data yet; an unknown type goes to
        /// Util.Verify(false).
        /// </summary>
        SdoVariantFieldBase CreateSdoVariantField(FieldType fieldType)
        {
            SdoVariantFieldBase field = null;
            if (fieldType == FieldType.String) field = new SdoVariantFieldStringData();
            else if (fieldType == FieldType.XMLElement) field = new SdoVariantFieldXmlElementData();
            else if (fieldType == FieldType.UnsignedByte) field = new SdoVariantFieldUnsignedByteData();
            else if (fieldType == FieldType.Int16) field = new SdoVariantFieldShortData();
            else if (fieldType == FieldType.Boolean) field = new SdoVariantFieldBooleanData();
            else if (fieldType == FieldType.Int32) field = new SdoVariantFieldIntData();
            else if (fieldType == FieldType.Date) field = new SdoVariantFieldDateData();
            else if (fieldType == FieldType.Time) field = new SdoVariantFieldTimeData();
            else if (fieldType == FieldType.DateTime) field = new SdoVariantFieldDateTimeData();
            else if (fieldType == FieldType.DateTimeMS) field = new SdoVariantFieldDateTimeMSData();
            else if (fieldType == FieldType.TimeMS) field = new SdoVariantFieldTimeMSData();
            else if (fieldType == FieldType.Int64) field = new SdoVariantFieldLongData();
            else if (fieldType == FieldType.Float) field = new SdoVariantFieldFloatData();
            else if (fieldType == FieldType.Double) field = new SdoVariantFieldDoubleData();
            else if (fieldType == FieldType.Dictionary) field = new SdoVariantFieldDictionaryData();
            else if (fieldType == FieldType.Base64Binary) field = new SdoVariantFieldBinaryData();
            else Util.Verify(false, "Unknown field type [" + fieldType + "].");

            return field;
        }

        // Create a new string field inside the SDO
        void CreateAndAddStringField(string strFieldName, String strValue)
        {
            SdoVariantFieldStringData field = new SdoVariantFieldStringData();

            field.AddData(strValue);

            // Dictionary.Add throws ArgumentException for a key that is already present; Add and
            // Insert call these helpers only after TryGetValue has failed to find the field.
            m_fieldToData.Add(strFieldName, field);
        }

        void CreateAndAddXmlElementField(string strFieldName, String strValue)
        {
            SdoVariantFieldXmlElementData field = new SdoVariantFieldXmlElementData();

            field.AddData(strValue);

            m_fieldToData.Add(strFieldName, field);
        }

        // Create a new Short field inside the SDO
        void CreateAndAddShortField(string strFieldName, Int16 sValue)
        {
            SdoVariantFieldShortData field = new SdoVariantFieldShortData();

            field.AddData(sValue);

            m_fieldToData.Add(strFieldName, field);
        }
        // Create a new Float field inside the SDO
        void CreateAndAddFloatField(string strFieldName, float fValue)
        {
            SdoVariantFieldFloatData field = new SdoVariantFieldFloatData();

            field.AddData(fValue);

            m_fieldToData.Add(strFieldName, field);
        }
        // Create a new Double field inside the SDO
        void CreateAndAddDoubleField(string strFieldName, double dValue)
        {
            SdoVariantFieldDoubleData field = new SdoVariantFieldDoubleData();

            field.AddData(dValue);

            m_fieldToData.Add(strFieldName, field);
        }

        // Create a new Int field inside the SDO
        void CreateAndAddIntField(string strFieldName, Int32 nValue)
        {
            SdoVariantFieldIntData field = new SdoVariantFieldIntData();

            field.AddData(nValue);

            m_fieldToData.Add(strFieldName, field);
        }

        // Create a new Long field inside the SDO
        void CreateAndAddLongField(string strFieldName, Int64 nValue)
        {
            SdoVariantFieldLongData field = new SdoVariantFieldLongData();

            field.AddData(nValue);

            m_fieldToData.Add(strFieldName, field);
        }

        // Create a new byte field inside the SDO
        void CreateAndAddUnsignedByteField(string strFieldName, Byte cValue)
        {
            SdoVariantFieldUnsignedByteData field = new SdoVariantFieldUnsignedByteData();

            field.AddData(cValue);

            m_fieldToData.Add(strFieldName, field);
        }

        // Create a new dictionary field
        void CreateAndAddDictionaryField(string strFieldName, SdoVariant sdovarValue)
        {
            SdoVariantFieldDictionaryData field = new SdoVariantFieldDictionaryData();

            // Goes through AddSdoVariantDataIntoField, so an empty or null converted dictionary
            // becomes a marker in the new column's first row.
            AddSdoVariantDataIntoField(field, sdovarValue);

            m_fieldToData.Add(strFieldName, field);
        }

        // Create a new Date field inside the SDO
        void CreateAndAddDateField(string strFieldName, DateTime dtValue)
        {
            SdoVariantFieldDateData field = new SdoVariantFieldDateData();

            field.AddData(dtValue);

            m_fieldToData.Add(strFieldName, field);
        }

        // Create a new Time field inside the SDO
        void CreateAndAddTimeField(string strFieldName, DateTime dtValue)
        {
            SdoVariantFieldTimeData field = new SdoVariantFieldTimeData();

            field.AddData(dtValue);

            m_fieldToData.Add(strFieldName, field);
        }
        void CreateAndAddDateTimeField(string strFieldName, DateTime dtValue)
        {
            SdoVariantFieldDateTimeData field = new SdoVariantFieldDateTimeData();

            field.AddData(dtValue);

            m_fieldToData.Add(strFieldName, field);
        }
        void CreateAndAddDateTimeMSField(string strFieldName, DateTime dtValue)
        {
            SdoVariantFieldDateTimeMSData field = new SdoVariantFieldDateTimeMSData();

            field.AddData(dtValue);

            m_fieldToData.Add(strFieldName, field);
        }

        void CreateAndAddTimeMSField(string strFieldName, DateTime dtValue)
        {
            SdoVariantFieldTimeMSData field = new SdoVariantFieldTimeMSData();

            field.AddData(dtValue);

            m_fieldToData.Add(strFieldName, field);
        }


        void CreateAndAddBoolField(string strFieldName, bool bValue)
        {
            SdoVariantFieldBooleanData field = new SdoVariantFieldBooleanData();

            field.AddData(bValue);

            m_fieldToData.Add(strFieldName, field);
        }

        void CreateAndAddBinaryField(string strFieldName, string strBase64BinaryValue)
        {
            SdoVariantFieldBinaryData field = new SdoVariantFieldBinaryData();

            // The Base64 text is stored as given; no decoding happens here.
            field.AddData(strBase64BinaryValue);

            m_fieldToData.Add(strFieldName, field);
        }

        // Get the value for a particular row, field name.
        // return a NULL object if the field (or row) are missing, unless bThrowExceptionIfMissingField is set to true
        public Object Get(string strFieldName, int nIndex = 0)
        {
            // A missing field yields null here instead of failing.
            return Get(strFieldName, nIndex, false);
        }

        public Object Get(string strFieldName, int nIndex, bool bThrowExceptionIfMissingField)
        {
            FieldDataCategory fdc;
            // Reads with the environment date format, so date and time fields come back as
            // DateTime values.
            return Get(strFieldName, nIndex, bThrowExceptionIfMissingField, out fdc, DateTimeFormat.EnvironmentDateTime);
        }

        public Object Get(string strFieldName, int nIndex, bool bThrowExceptionIfMissingField, out FieldDataCategory fieldDataCat, DateTimeFormat eDateTimeFormat)
        {
            // Returns the cell's value boxed as its CLR type, with the out category telling empty,
            // null and value apart, since the first two both return null. A missing field also
            // returns null with category Empty, unless bThrowExceptionIfMissingField is set.
            fieldDataCat = FieldDataCategory.Value;

            SdoVariantFieldBase field;
            if (m_fieldToData.TryGetValue(strFieldName, out field))
            {
                // The empty test comes before the null test, so a cell marked empty is reported as
                // Empty.
                if (field.IsEmpty(nIndex))
                {
                    fieldDataCat = FieldDataCategory.Empty;
                    return null;
                }
                else if (field.IsNull(nIndex))
                {
                    fieldDataCat = FieldDataCategory.Null;
                    return null;
                }
                else if (field.FieldType == FieldType.String || field.FieldType == FieldType.XMLElement || field.FieldType == FieldType.Base64Binary)
                {
                    string strValue;
                    field.GetData(nIndex, out strValue);
                    return strValue;
                }
                else if (field.FieldType == FieldType.UnsignedByte)
                {
                    byte bValue;
                    field.GetData(nIndex, out bValue);
                    return bValue;
                }
                else if (field.FieldType == FieldType.Int16)
                {
                    short sValue;
                    field.GetData(nIndex, out sValue);
                    return sValue;
                }
                else if (field.FieldType == FieldType.Boolean)
                {
                    bool bValue;
                    field.GetData(nIndex, out bValue);
                    return bValue;
                }
                else if (field.FieldType == FieldType.Int32)
                {
                    int nValue;
                    field.GetData(nIndex, out nValue);
                    return nValue;
                }
                else if (FieldTypeUtil.IsDateOrTimeType(field.FieldType))
                {
                    // SOMETIMES we will need to use an unvariantized version of the date
                    // In those cases we return the date string
                    if (eDateTimeFormat == DateTimeFormat.ISO8601)
                    {
                        return field.GetDataString(nIndex);
                    }
                    // UNLESS it is not required, in which case we get the actual date
                    else
                    {
                        DateTime dtValue;
                        field.GetData(nIndex, out dtValue);
                        return dtValue;
                    }
                }
                else if (field.FieldType == FieldType.Int64)
                {
                    Int64 iValue;
                    field.GetData(nIndex, out iValue);
                    // Convert to string so it can be usable in external applications of varying precision (e.g. JavaScript etc)
                    return iValue.ToString();
                }
                else if (field.FieldType == FieldType.Float)
                {
                    float fValue;
                    field.GetData(nIndex, out fValue);
                    return fValue;
                }
                else if (field.FieldType == FieldType.Double)
                {
                    double dValue;
                    field.GetData(nIndex, out dValue);
                    return dValue;
                }
                else if (field.FieldType == FieldType.Dictionary)
                {
                    // Dictionary cells come back as the nested instance itself.
                    SdoVariant sdovar;
                    field.GetData(nIndex, out sdovar);
                    return sdovar;
                }
                else
                {
                    Util.Verify(false); // getters should have caught most recent field types
                }
            }

            // A missing field fails here only when the caller asked for it.
            Util.Verify(!bThrowExceptionIfMissingField, "Could not find field [" + strFieldName + "]");
            fieldDataCat = FieldDataCategory.Empty;
            return null;
        }

        /// <summary>
        /// Two-element global header [encoding version, topic], the same layout the array
        /// constructor reads.
        /// </summary>
        object GenerateGlobalHeader(ushort topic = UNDEFINED_TOPIC)
        {
            return new object[] { m_nEncodingVersion, topic };
        }

        /// <summary>
        /// Builds the data grid for the request exports with one row per stored cell across all
        /// fields and three columns: name, string value, nested dictionary. For example, field a
        /// with 1 row and field b with 2 rows give 3 rows: a, b row 0, b row 1.
        /// </summary>
        object GenerateStringDataParameters()
        {

            int nFields = 0;
            foreach (KeyValuePair<string, SdoVariantFieldBase> kvpair in m_fieldToData)
            {
                nFields += kvpair.Value.GetRowCount();
            }

            // The row count is the sum of every column's rows, computed by the loop above.
            object[,] rgInputParams = new object[nFields, 3];

            int nCurrInputField = 0;
            foreach (KeyValuePair<string, SdoVariantFieldBase> kvpair in m_fieldToData)
            {
                for (int nRow = 0; nRow < kvpair.Value.GetRowCount(); nRow++)
                {
                    // Nested dictionary fields place "SPECIAL" in the value column and put the
                    // nested export, or an empty or null marker, in the third column.
                    if (kvpair.Value.CPType == ZalnoroFieldType.CPTYPE_SDO)
                    {

                        rgInputParams[nCurrInputField, 0] = kvpair.Key;
                        rgInputParams[nCurrInputField, 1] = "SPECIAL";

                        if (kvpair.Value.IsEmpty(nRow))
                        {
                            rgInputParams[nCurrInputField, 2] = null; // VT_EMPTY
                        }
                        else if (kvpair.Value.IsNull(nRow))
                        {
                            rgInputParams[nCurrInputField, 2] = System.DBNull.Value; // VT_NULL
                        }
                        else
                        {
                            SdoVariant dict;
                            kvpair.Value.GetData(nRow, out dict);
                            // Recurses through ExportAsRequestDictionary, so nested dictionaries
                            // become their own three-element arrays.
                            rgInputParams[nCurrInputField, 2] = dict.ExportAsRequestDictionary();
                        }
                    }
                    else
                    {
                        rgInputParams[nCurrInputField, 0] = kvpair.Key;
                        if (kvpair.Value.IsEmpty(nRow))
                        {
                            // Omitted date and time values are sent as the zero OLE automation date:
                            // 00:00:00 for times and 1899-12-30 for dates.
                            if (kvpair.Value.FieldType == FieldType.Date)
                            {
                                // Empty date and time cells are sent as the zero OLE date
                                // formatted for their type; empty cells of other types are sent as
                                // an empty string.
                                rgInputParams[nCurrInputField, 1] = c_dtZeroOleAutomationDate.ToString(Util.DateFormatISO8601);
                            }
                            else if (kvpair.Value.FieldType == FieldType.Time || kvpair.Value.FieldType == FieldType.TimeMS)
                            {
                                rgInputParams[nCurrInputField, 1] = c_dtZeroOleAutomationDate.ToString(Util.TimeFormatISO8601);
                            }
                            else if (kvpair.Value.FieldType == FieldType.DateTime || kvpair.Value.FieldType == FieldType.DateTimeMS)
                            {
                                rgInputParams[nCurrInputField, 1] = c_dtZeroOleAutomationDate.ToString(Util.DateTimeFormatISO8601);
                            }
                            else
                            {
                                rgInputParams[nCurrInputField, 1] = "";
                            }
                        }
                        else if (kvpair.Value.IsNull(nRow))
                        {
                            // Null cells are sent as DBNull, which keeps them distinct from the
                            // empty string sent for empty cells.
                            rgInputParams[nCurrInputField, 1] = System.DBNull.Value;
                        }
                        else
                        {
                            rgInputParams[nCurrInputField, 1] = kvpair.Value.GetDataString(nRow);
                        }

                        // Plain fields leave the third column null.
                        rgInputParams[nCurrInputField, 2] = null;
                    }

                    nCurrInputField++;
                }
            }

            return rgInputParams;
        }

        // Shortcut for creating a data request
        public object ExportAsRequestParameters()
        {
            // Returns {global header with topic TR_PARAMETERS, 2x3 column header, data grid}. The
            // column header pairs F_FIELDNAME, F_VALUE and F_SPECIALFIELD with the string,
            // wide-string and nested types that GenerateStringDataParameters fills.
            object columnHeaders;

            const int HEADER_COLUMNS = 3;

            object[,] rgColumnHeaders = new object[2, HEADER_COLUMNS];
            rgColumnHeaders[0, 0] = F_FIELDNAME;
            rgColumnHeaders[1, 0] = ZalnoroFieldType.CPTYPE_STRING;
            rgColumnHeaders[0, 1] = F_VALUE;
            rgColumnHeaders[1, 1] = ZalnoroFieldType.CPTYPE_STRINGW;
            rgColumnHeaders[0, 2] = F_SPECIALFIELD;
            rgColumnHeaders[1, 2] = ZalnoroFieldType.CPTYPE_SDO;

            columnHeaders = GenerateGlobalHeader(TR_PARAMETERS);

            object data = GenerateStringDataParameters();

            return new object[] { columnHeaders, rgColumnHeaders, data };
        }

        // Create an exportable dictionary
        object ExportAsRequestDictionary()
        {
            // Same layout as ExportAsRequestParameters, but the first column id is F_KEY and the
            // topic is UNDEFINED_TOPIC; GenerateStringDataParameters calls it for each nested
            // dictionary cell.
            object columnHeaders;
            const int HEADER_COLUMNS = 3;
            object[,] rgColumnHeaders = new object[2, HEADER_COLUMNS];
            rgColumnHeaders[0, 0] = F_KEY;
            rgColumnHeaders[1, 0] = ZalnoroFieldType.CPTYPE_STRING;
            rgColumnHeaders[0, 1] = F_VALUE;
            rgColumnHeaders[1, 1] = ZalnoroFieldType.CPTYPE_STRINGW;
            rgColumnHeaders[0, 2] = F_SPECIALFIELD;
            rgColumnHeaders[1, 2] = ZalnoroFieldType.CPTYPE_SDO;

            columnHeaders = GenerateGlobalHeader();

            object data = GenerateStringDataParameters();

            return new object[] { columnHeaders, rgColumnHeaders, data };
        }

        /// <summary>
        /// Exports each field as one column and its value as the single data row. When metadata is
        /// given, only fields it marks exportable are counted and written, so the column count and
        /// column order match across the three loops.
        /// </summary>
        public object ExportAsRequestHeader(ComponentMetaData componentMetaData = null)
        {

            object columnHeaders = GenerateGlobalHeader();

            int nFields = m_fieldToData.Count;
            if (componentMetaData != null)
            {
                nFields = 0;
                foreach (KeyValuePair<string, SdoVariantFieldBase> kvpair in m_fieldToData)
                {
                    if (componentMetaData.IsFieldExportable(kvpair.Key))
                    {
                        nFields++;
                    }
                }
            }

            object[,] rgColumnHeaders = new object[2, nFields];

            int nCurrField = 0;
            int nMaxNumRows = 0;
            foreach (KeyValuePair<string, SdoVariantFieldBase> kvpair in m_fieldToData)
            {
                if(componentMetaData == null || componentMetaData.IsFieldExportable(kvpair.Key))
                {
                    // The column id comes from matching the field name to a HeaderParameter enum
                    // name; an unmatched name gets the id of HeaderParameter.Invalid.
                    rgColumnHeaders[(int)ColumnHeaderRow.FieldID, nCurrField] = (ushort)GetHeaderFieldID(kvpair.Key);
                    rgColumnHeaders[(int)ColumnHeaderRow.FieldType, nCurrField] = kvpair.Value.CPType;
                    nCurrField++;

                    if (kvpair.Value.GetRowCount() > nMaxNumRows)
                        nMaxNumRows = kvpair.Value.GetRowCount();
                }
            }

            // This is a check that there are no lists of data being sent for a header...
            Util.Verify(nMaxNumRows == 1);

            object[,] data = new object[nMaxNumRows, nFields];

            nCurrField = 0;
            foreach (KeyValuePair<string, SdoVariantFieldBase> kvpair in m_fieldToData)
            {
                if(componentMetaData == null || componentMetaData.IsFieldExportable(kvpair.Key))
                {
                    for (int nRow = 0; nRow < kvpair.Value.GetRowCount(); nRow++)
                    {
                        // Values are read by the column's CP type: string, short, long read as
                        // int, or a nested instance exported through ExportAsRequestParameters.
                        // Null cells are left as null in the data grid.
                        if ( kvpair.Value.CPType == ZalnoroFieldType.CPTYPE_STRING )
                        {
                            if (!kvpair.Value.IsNull(nRow))
                            {
                                string s;
                                kvpair.Value.GetData(nRow, out s);
                                data[nRow, nCurrField] = s;
                            }
                        }
                        else if ( kvpair.Value.CPType == ZalnoroFieldType.CPTYPE_SHORT )
                        {
                            if (!kvpair.Value.IsNull(nRow))
                            {
                                short n;
                                kvpair.Value.GetData(nRow, out n);
                                data[nRow, nCurrField] = n;
                            }
                        }
                        else if ( kvpair.Value.CPType == ZalnoroFieldType.CPTYPE_LONG )
                        {							
                            if (!kvpair.Value.IsNull(nRow))
                            {
                                int n;
                                kvpair.Value.GetData(nRow, out n);

                                // Only the column whose field id is 3804 is scaled, per the
                                // comment below; for example, a stored 5 is sent as 5000.
                                if ((ushort)rgColumnHeaders[(int)ColumnHeaderRow.FieldID, nCurrField] == 3804 )
                                {
                                    // Zalnoro setting transaction time in the header has a resolution of seconds
                                    n = n * 1000;  // Prepare for millisecond resolution
                                }
                                
                                data[nRow, nCurrField] = n;
                            }
                        }
                        else if ( kvpair.Value.CPType == ZalnoroFieldType.CPTYPE_SDO )
                        {
                            if (!kvpair.Value.IsNull(nRow))
                            {
                                SdoVariant sdov;
                                kvpair.Value.GetData(nRow, out sdov);
                                data[nRow, nCurrField] = sdov.ExportAsRequestParameters();
                            }
                        }
                        else
                        {
                            Util.Verify(false, "Unsupported type [" + kvpair.Value.FieldType + "]  Check the type, we may need to support this new type.  At time of writing, only string, int and SDO types are used in the request header.");
                        }
                    }
                    // The column index advances once per exported field, even for a field with no
                    // rows, which keeps it aligned with the column header.
                    nCurrField++;
                }
            }

            return new object[] { columnHeaders, rgColumnHeaders, data };
        }

        /// <summary>
        /// Returns the first rows as a rows-by-fields grid and removes them from every column, so
        /// the next call continues where this one stopped. Passing -1 takes as many rows as the
        /// longest column. For example, with 25 rows stored, a call for 10 returns rows 0 to 9 and
        /// leaves 15.
        /// </summary>
        public Object GetRowsAndRemove(int nRowsToRetrieveAndRemove, ComponentMetaData componentMetaData, DateTimeFormat eDateTimeFormat)
        {
            int nRowsToRetrieve = nRowsToRetrieveAndRemove == -1 ? GetMaxRows(null) : nRowsToRetrieveAndRemove;

            object[,] oData = new object[nRowsToRetrieve, m_fieldToData.Count];

            // Output columns follow the metadata's field order, not the map's order, and the map
            // must hold exactly as many fields as the metadata lists.
            List<string> listFieldNames = componentMetaData.GetOrderedFieldNames();

            Util.Verify(m_fieldToData.Count == listFieldNames.Count);

            int nField = 0;
            foreach (string fieldName in listFieldNames)
            {
                for (int nRow = 0; nRow < nRowsToRetrieve; nRow++)
                {
                    FieldDataCategory fieldDataCat;
                    // Missing fields fail here, and each value is formatted together with its
                    // empty, null or value category.
                    object oVar = Get(fieldName, nRow, true, out fieldDataCat, eDateTimeFormat);
                    oData[nRow, nField] = Util.FormatSingleValueForOutput(oVar, fieldDataCat);
                }

                SdoVariantFieldBase field;
                Util.Verify(m_fieldToData.TryGetValue(fieldName, out field), "Could not find field [" + fieldName + "]");

                // Rows are removed from the front of the column, once per field, after all of its
                // requested rows have been read.
                field.RemoveFrom(0, nRowsToRetrieve);

                nField++;
            }

            return oData;
        }

        /// <summary>
        /// Returns the longest column length across all fields, or across just the named ones;
        /// names that are not in the map are skipped, and an empty map or list gives 0.
        /// </summary>
        public int GetMaxRows(List<string> listFieldNames = null)
        {
            int nMaxRows = 0;

            if (listFieldNames == null)
            {
                foreach (KeyValuePair<string, SdoVariantFieldBase> kvpair in m_fieldToData)
                {
                    if (kvpair.Value.GetRowCount() > nMaxRows)
                    {
                        nMaxRows = kvpair.Value.GetRowCount();
                    }
                }
            }
            else
            {
                foreach (string fieldName in listFieldNames)
                {
                    SdoVariantFieldBase field;
                    if (m_fieldToData.TryGetValue(fieldName, out field) && field.GetRowCount() > nMaxRows)
                    {
                        nMaxRows = field.GetRowCount();
                    }
                }
            }

            return nMaxRows;
        }

        /// <summary>
        /// Returns 0 for a field that does not exist.
        /// </summary>
        public int GetRowCount(string strFieldName)
        {
            SdoVariantFieldBase field;
            if (m_fieldToData.TryGetValue(strFieldName, out field))
            {
                return field.GetRowCount();
            }

            return 0;
        }

        /// <summary>
        /// Reads only the first field in enumeration order; after InsertResponseData has padded the
        /// columns to equal length this matches GetMaxRows.
        /// </summary>
        public int GetRowCount()
        {
            if (m_fieldToData.Count > 0)
            {
                var pair = m_fieldToData.First();
                return pair.Value.GetRowCount();
            }
            return 0;
        }

        /// <summary>
        /// True when no field holds any row, including when there are no fields.
        /// </summary>
        public bool IsEmpty()
        {
            return GetMaxRows() == 0;
        }

        /// <summary>
        /// Matches the name against every HeaderParameter name, ignoring case, and returns
        /// HeaderParameter.Invalid when none matches.
        /// </summary>
        HeaderParameter GetHeaderFieldID(string strHeaderParameterName)
        {
            foreach (HeaderParameter eHeader in Enum.GetValues(typeof(HeaderParameter)))
            {
                if (String.Compare(eHeader.ToString(), strHeaderParameterName, true) == 0)
                    return eHeader;
            }

            return HeaderParameter.Invalid;
        }

        // Find the number of header fields in this SDO
        public int GetNumFields()
        {
            // Counts columns of the raw column header stored by the array constructor; the field
            // map is not consulted.
            return m_columnHeader.GetLength(1);
        }

        // find the number of data rows in the data section
        public int GetNumDataRows()
        {
            // Counts rows of the raw data grid, or 0 when there is no data section.
            if (m_data == null)
                return 0;

            return m_data.GetLength(0);
        }


        // Return an array of all the column IDs.  On our side, these Ids correspond to the ones in the zalnoro API
        private int[] GetColumnDataInt(int nRow)
        {
            // Copies one column-header row into an int array; each cell must be a boxed ushort to
            // unbox.
            int[] nId = new int[GetNumFields()];
            for (int nCol = 0; nCol < GetNumFields(); nCol++)
            {
                nId[nCol] = (ushort)m_columnHeader[nRow, nCol];
            }

            return nId;
        }

        public int[] GetColumnFieldIDs()
        {
            return GetColumnDataInt((int)ColumnHeaderRow.FieldID);
        }

        // Return an array of all the column types.
        public int[] GetColumnFieldTypes()
        {
            return GetColumnDataInt((int)ColumnHeaderRow.FieldType);
        }

        // find which column contains the field Id.  Return -1 if not found.
        public int GetFieldIDColumn(short nFieldID)
        {
            // Scans the raw header's field-id row and returns the first matching column, or -1
            // when none matches.
            for (int nCol = 0; nCol < m_columnHeader.GetLength(1); nCol++)
            {
                if (nFieldID == (ushort)m_columnHeader[(int)ColumnHeaderRow.FieldID, nCol])
                    return nCol;
            }

            return -1;
        }

        // Find out the value at a particular row and field

        public Object GetValue(int nRow, short nFieldID)
        {
            // The row must be within the data grid and the field id must have a column; both are
            // checked before the lookup.
            Util.Verify(nRow < GetNumDataRows());

            int nCol = GetFieldIDColumn(nFieldID);
            Util.Verify(nCol != -1);

            return GetValue(nRow, nCol);
        }
        /// <summary>
        /// Returns null when there is no data section; otherwise the row and column must be below
        /// the grid's row and column counts.
        /// </summary>
        public Object GetValue(int nRow, int nColumn)
        {
            // data is optional...
            if (m_data != null)
            {
                Util.Verify(nRow < GetNumDataRows());
                Util.Verify(nColumn < GetNumFields());

                return m_data[nRow, nColumn];
            }

            return null;
        }

        /// <summary>
        /// A present value must be exactly a string, while a null cell or a missing data section
        /// returns null.
        /// </summary>
        public String GetValueAsString(int nRow, short nFieldID)
        {
            Object oValue = GetValue(nRow, nFieldID);

            if (oValue != null)
            {
                Util.Verify(oValue.GetType().IsArray == false);
                Util.Verify(oValue.GetType() == typeof(String));

                return (string)oValue;
            }
            return null;
        }

        public String GetValueAsString(int nRow, int nColumn)
        {
            Object oValue = GetValue(nRow, nColumn);

            if (oValue != null)
            {
                Util.Verify(oValue.GetType().IsArray == false);
                Util.Verify(oValue.GetType() == typeof(String));

                return (string)oValue;
            }
            return null;
        }

        /// <summary>
        /// The value must be exactly a boxed int; a null cell or missing data section is reported
        /// as a failed check instead of returning a number.
        /// </summary>
        public int GetValueAsInt(int nRow, short nFieldID)
        {
            Object oValue = GetValue(nRow, nFieldID);

            if (oValue != null)
            {
                Util.Verify(oValue.GetType().IsArray == false);
                Util.Verify(oValue.GetType() == typeof(int));

                return (int)oValue;
            }

            Util.Verify(false, "Null value for integer!");
            return 666;
        }

        public int GetValueAsInt(int nRow, int nColumn)
        {
            Object oValue = GetValue(nRow, nColumn);

            if (oValue != null)
            {
                Util.Verify(oValue.GetType().IsArray == false);
                Util.Verify(oValue.GetType() == typeof(int));

                return (int)oValue;
            }
            Util.Verify(false, "Null value for integer!");
            return 666;
        }

        /// <summary>
        /// The value must be exactly a boxed byte; a null cell goes to the failed check.
        /// </summary>
        public byte GetValueAsByte(int nRow, short nFieldID)
        {
            Object oValue = GetValue(nRow, nFieldID);

            if (oValue != null)
            {
                Util.Verify(oValue.GetType().IsArray == false);
                Util.Verify(oValue.GetType() == typeof(byte));

                return (byte)oValue;
            }

            Util.Verify(false, "Null value for byte!");
            return 0;
        }

        /// <summary>
        /// The value must be exactly a boxed Int16; a null cell goes to the failed check.
        /// </summary>
        public Int16 GetValueAsShort(int nRow, int nColumn)
        {
            Object oValue = GetValue(nRow, nColumn);

            if (oValue != null)
            {
                Util.Verify(oValue.GetType().IsArray == false);
                Util.Verify(oValue.GetType() == typeof(Int16));

                return (Int16)oValue;
            }
            Util.Verify(false, "Null value for short!");
            return 666;
        }

        /// <summary>
        /// The value must be exactly a boxed bool; a null cell goes to the failed check.
        /// </summary>
        public bool GetValueAsBool(int nRow, short nFieldID)
        {
            Object oValue = GetValue(nRow, nFieldID);

            if (oValue != null)
            {
                Util.Verify(oValue.GetType().IsArray == false);
                Util.Verify(oValue.GetType() == typeof(bool));

                return (bool)oValue;
            }

            Util.Verify(false, "Null value for bool!");
            return false;
        }

        public bool GetValueAsBool(int nRow, int nColumn)
        {
            Object oValue = GetValue(nRow, nColumn);

            if (oValue != null)
            {
                Util.Verify(oValue.GetType().IsArray == false);
                Util.Verify(oValue.GetType() == typeof(bool));

                return (bool)oValue;
            }
            Util.Verify(false, "Null value for bool!");
            return false;
        }

        // string dump of the SDO
        public string DebugDump()
        {
            // Builds text from the topic, encoding version, raw column header and raw data grid,
            // so it reads only what the array constructor stored.
            string str = "SdoVariant dump\n";

            str += "Topic: " + m_nTopic.ToString();
            str += "\nEncoding version: " + m_nEncodingVersion.ToString();

            str += "\nColumn header:\n";
            for (int i = 0; i < m_columnHeader.GetLength(0); i++)
            {
                str += "Row " + i.ToString() + "  ";
                for (int j = 0; j < m_columnHeader.GetLength(1); j++)
                {
                    str += "[" + (m_columnHeader[i, j] != null ? m_columnHeader[i, j].ToString() : "NULL") + "]\t";
                }
                str += "\n";
            }

            str += "Data:\n";
            if (m_data == null)
            {
                str += "No Data\n";
            }
            else
            {
                for (int i = 0; i < m_data.GetLength(0); i++)
                {
                    str += "Row " + i.ToString() + "  ";
                    for (int j = 0; j < m_data.GetLength(1); j++)
                    {
                        // A non-null cell in a column typed as nested is parsed with the array
                        // constructor and dumped recursively inside the brackets.
                        if ((ZalnoroFieldType)m_columnHeader[(int)ColumnHeaderRow.FieldType, j] == ZalnoroFieldType.CPTYPE_SDO && m_data[i, j] != null)
                        {
                            // recurse
                            SdoVariant sdovar = new SdoVariant(m_data[i, j]);
                            str += "[SDO: " + sdovar.DebugDump() + "]\t";
                        }
                        else
                        {
                            str += "[" + (m_data[i, j] != null ? m_data[i, j].ToString() : "NULL") + "]\t";
                        }

                    }
                    str += "\n";
                }

            }
            return str;
        }
    }
}
