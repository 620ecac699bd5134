/*
 * Holds the metadata for one service or tablevalue method, built from the tables a getinfo call
 * returns. Callers pass the raw results to the Set*Data methods, which wrap each one in an
 * SdoVariant. GenerateComponentMetaData then reads those rows and sorts them into
 * ComponentMetaData sets for bookmarks, header columns, data columns, input parameters, update
 * parameters and update data. The input-header and error layouts are shared by all instances; the
 * first constructor builds them once under a static lock. A ManualResetEvent, an error flag and a
 * thread id are exposed so the code that requests the metadata can signal and watch for
 * completion; this class only creates the event unsignaled and sets the initial flag and id.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace ZalteRen
{
    // Contains information about a service or tablevalue
    public class MethodMetaData
    {
        /// <summary>
        /// Guards the lazy creation of the two static sets below, so constructors running on
        /// different threads cannot both see null and build them twice, or read one that is half
        /// built.
        /// </summary>
        static private object s_headerAndErrorMetaDataLock = new Object();

        // The following ComponentMetaData are static because all services have the same header and errors
        static private ComponentMetaData s_inputHeader = null;
        /// <summary>
        /// Stays null until the first constructor runs. After that, every instance returns this
        /// same object from OutputError, so any change to it is seen by all instances.
        /// </summary>
        static private ComponentMetaData s_outputError = null;


        // the following data is received from the server as results from the getinfo call
        private SdoVariant m_parameterData;
        /// <summary>
        /// Each SdoVariant stays null until its Set method is called. GenerateComponentMetaData
        /// requires the parameter data or the update parameter data, and also the column data or
        /// the update column data.
        /// </summary>
        private SdoVariant m_columnData;

        /// <summary>
        /// The update tables are parsed separately from the main ones. Update columns skip header
        /// rows and are never split out as bookmarks.
        /// </summary>
        private SdoVariant m_updateParameterData;
        private SdoVariant m_updateColumnData;

        // meta data for the components (parameters, columns, etc.)
        private ComponentMetaData m_bookmarks;
        /// <summary>
        /// These sets are null until GenerateComponentMetaData runs. Each call to that method
        /// replaces all six with new sets, so earlier references still point to the old contents.
        /// </summary>
        private ComponentMetaData m_inputParameters;
        private ComponentMetaData m_updateParameters;
        private ComponentMetaData m_outputHeaderRows;
        private ComponentMetaData m_outputData;
        private ComponentMetaData m_updateData;


        /// <summary>
        /// Nothing in this class reads or sets this property.
        /// </summary>
        public bool SupportsFullRowUpdates { get; set; }

        /// <summary>
        /// Recorded from the constructor argument. The class itself never compares it against the
        /// current thread.
        /// </summary>
        public int MetaDataRequestThreadId { get; set; }
        /// <summary>
        /// Created unsignaled, so any thread that waits on MetaDataRetrievedEvent blocks until
        /// other code calls Set on it.
        /// </summary>
        private ManualResetEvent m_metaDataRetrievedEvent = new ManualResetEvent(false);
        public ManualResetEvent MetaDataRetrievedEvent { get { return m_metaDataRetrievedEvent; } }
        /// <summary>
        /// Starts out false in the constructor. Nothing in this class changes it afterwards.
        /// </summary>
        public bool MetaDataRetrieveError { get; set; }


        // meta data for the components (parameters, columns, etc.)
        public ComponentMetaData InputHeader { get { return s_inputHeader; } }
        /// <summary>
        /// Each of these getters returns null if GenerateComponentMetaData has not yet run.
        /// </summary>
        public ComponentMetaData Bookmarks { get { return m_bookmarks; } }
        public ComponentMetaData InputParameters { get { return m_inputParameters; } }
        public ComponentMetaData UpdateParameters { get { return m_updateParameters; } }
        public ComponentMetaData OutputHeaderRow { get { return m_outputHeaderRows; } }
        public ComponentMetaData OutputData { get { return m_outputData; } }
        /// <summary>
        /// Returns the static shared instance rather than one owned by this object.
        /// </summary>
        public ComponentMetaData OutputError { get { return s_outputError; } }
        public ComponentMetaData UpdateData { get { return m_updateData; } }

        /// <summary>
        /// Besides storing the thread id, the constructor makes sure the shared header and error
        /// layouts exist before any instance can return them from its properties.
        /// </summary>
        public MethodMetaData(int nThreadId)
        {
            MetaDataRequestThreadId = nThreadId;
            MetaDataRetrieveError = false;

            // The null checks run inside the lock, so each shared set is built by exactly one
            // thread.
            lock (s_headerAndErrorMetaDataLock)
            {
                if (s_inputHeader == null)
                {
                    s_inputHeader = new ComponentMetaData();
                    // Each field id comes from MetaDataInputColumn, while its name comes from the
                    // matching HeaderParameter member. The first three fields pass false where the
                    // later optional header fields pass true.
                    s_inputHeader.AddField((int)MetaDataInputColumn.SessionKey, 
                        HeaderParameter.SessionKey.ToString(), FieldType.String, false, false, 1, 0, false, true);
                    s_inputHeader.AddField((int)MetaDataInputColumn.Identity, 
                        HeaderParameter.Identity.ToString(), FieldType.String, false, false, 1, 0, false, true);
                    s_inputHeader.AddField((int)MetaDataInputColumn.RequestID, 
                        HeaderParameter.RequestID.ToString(), FieldType.String, false, false, 1, 0, false, true);

                    // optional parameters (called "header parameters") are specified in the tablevalue dataset header
                    s_inputHeader.AddField((int)MetaDataInputColumn.PageSizeMaximum, 
                        HeaderParameter.PageSizeMaximum.ToString(), FieldType.Int32, true, false, 1, 0, true, true);
                    // The remaining header fields pass true in the fifth argument, the same slot
                    // where the parameter loops pass each parameter's optional flag.
                    s_inputHeader.AddField((int)MetaDataInputColumn.Watch, 
                        HeaderParameter.Watch.ToString(), FieldType.Boolean, true, false, 1, 0, false, true);
                    s_inputHeader.AddField((int)MetaDataInputColumn.TimeOut, 
                        HeaderParameter.TimeOut.ToString(), FieldType.Int32, true, false, 1, 0, true, true);
                    s_inputHeader.AddField((int)MetaDataInputColumn.WaitForResponse, 
                        HeaderParameter.WaitForResponse.ToString(), FieldType.Boolean, true, false, 1, 0, true, false);
                    s_inputHeader.AddField((int)MetaDataInputColumn.Bookmark, 
                        HeaderParameter.Bookmark.ToString(), FieldType.Dictionary, true, false, 1, 0, false, true);

                    // This could be specified even in old method references based on the exceptions thrown in the old API
                    s_inputHeader.AddField((int)MetaDataInputColumn.UpdateRowsMaximum, 
                        HeaderParameter.UpdateRowsMaximum.ToString(), FieldType.Int32, true, false, 1, 0, true, false);
                }

                // Built under the same lock as the input header but checked on its own, so each
                // set is created exactly once no matter which one was built first.
                if (s_outputError == null)
                {
                    s_outputError = new ComponentMetaData();
                    // Field ids come from MetaDataOutputColumn and names from MetaDataErrorColumn.
                    // For example, the ErrorNumber id is paired with the name "Number" and typed
                    // Int32.
                    s_outputError.AddField((int)MetaDataOutputColumn.ErrorMessage, MetaDataErrorColumn.Message.ToString(), FieldType.String, true, false, 1, 0, true, true);
                    s_outputError.AddField((int)MetaDataOutputColumn.ErrorNumber, MetaDataErrorColumn.Number.ToString(), FieldType.Int32, true, false, 1, 0, true, true);
                    s_outputError.AddField((int)MetaDataOutputColumn.Context, MetaDataErrorColumn.Context.ToString(), FieldType.String, true, false, 1, 0, true, true);
                    s_outputError.AddField((int)MetaDataOutputColumn.Service, MetaDataErrorColumn.Service.ToString(), FieldType.String, true, false, 1, 0, true, true);
                    s_outputError.AddField((int)MetaDataOutputColumn.Server, MetaDataErrorColumn.Server.ToString(), FieldType.String, true, false, 1, 0, true, true);
                    s_outputError.AddField((int)MetaDataOutputColumn.Method, MetaDataErrorColumn.Method.ToString(), FieldType.String, true, false, 1, 0, true, true);
                }
            }

        }

        /// <summary>
        /// Maps a type name from the server to a FieldType. It first tries a case-insensitive match
        /// against every enum name, so "int32" and "INT32" both give Int32. If that fails, it
        /// accepts the aliases short, int and long, so "Int" gives Int32.
        /// </summary>
        private FieldType GetMethodReferenceFieldTypeFromString(string strFieldType)
        {
            foreach (FieldType type in Enum.GetValues(typeof(FieldType)))
            {
                if (string.Compare(strFieldType, type.ToString(), true) == 0)
                    return type;
            }

            // here are some more special cases that aren't in the field type enumeration, 
            // but should be handled by the API
            if (string.Compare(strFieldType, "short", true) == 0)
                return FieldType.Int16;
            else if (string.Compare(strFieldType, "int", true) == 0)
                return FieldType.Int32;
            else if (string.Compare(strFieldType, "long", true) == 0)
                return FieldType.Int64;

            // Any other string is passed to Util.Verify with false. If that call returns, the
            // method falls back to String.
            Util.Verify(false, "Unknown field type [" + strFieldType + "].  Not all types are currently supported, consult developers if support for this type is required.");
            return FieldType.String;
        }

        /// <summary>
        /// Reads the name, type, nullable flag, primary key index and field id from one row. Each
        /// value comes from the column index passed right after its out parameter, and the type
        /// string is converted by GetMethodReferenceFieldTypeFromString.
        /// </summary>
        private void GetOutputColumnInfo(SdoVariant sdovarColumnData, int nRow, out string strColumnName, int nNameColumn, out FieldType fieldType, int nTypeColumn, out bool bNullable, int nNullableColumn, out int nPrimaryKeyIndex, int nPrimaryKeyColumn, out int nFieldId, int nFieldIdColumn)
        {
            strColumnName = sdovarColumnData.GetValueAsString(nRow, nNameColumn);
            fieldType = GetMethodReferenceFieldTypeFromString(sdovarColumnData.GetValueAsString(nRow, nTypeColumn));
            bNullable = sdovarColumnData.GetValueAsBool(nRow, nNullableColumn);
            nPrimaryKeyIndex = sdovarColumnData.GetValueAsInt(nRow, nPrimaryKeyColumn);
            nFieldId = sdovarColumnData.GetValueAsInt(nRow, nFieldIdColumn);
        }

        /// <summary>
        /// Turns the stored getinfo tables into ComponentMetaData sets. The output and update
        /// column tables are read row by row, one row per column. The parameter tables are read one
        /// row per parameter. A section whose table was never set keeps an empty set.
        /// </summary>
        public void GenerateComponentMetaData()
        {
            // These preconditions are checked before any set is replaced.
            Util.Verify(m_parameterData != null || m_updateParameterData != null);
            Util.Verify(m_columnData != null || m_updateColumnData != null);

            // All six sets are recreated before parsing. Sections with no source table end up
            // empty rather than null, and calling this method again does not append to the
            // previous results.
            m_bookmarks = new ComponentMetaData();
            m_outputHeaderRows = new ComponentMetaData();
            m_outputData = new ComponentMetaData();
            m_inputParameters = new ComponentMetaData();
            m_updateParameters = new ComponentMetaData();
            m_updateData = new ComponentMetaData();

            // build all the ouput-related information (bookmarks, header columns, columns) by parsing the column data
            if (m_columnData != null)
            {
                // The bookmark and header flag columns are optional. A negative index means the
                // table lacks that column, and the loop checks for this before reading it. The
                // other five columns must be present.
                Int32 nBookmarkColumn = m_columnData.GetFieldIDColumn((int)MetaDataOutputColumn.IsBookmarkColumn);
                Int32 nHeaderColumn = m_columnData.GetFieldIDColumn((int)MetaDataOutputColumn.IsHeaderColumn);

                Int32 nColumnName = m_columnData.GetFieldIDColumn((int)MetaDataOutputColumn.ColumnName);
                Util.Verify(nColumnName >= 0);

                Int32 nType = m_columnData.GetFieldIDColumn((int)MetaDataOutputColumn.Type);
                Util.Verify(nType >= 0);

                Int32 nNullable = m_columnData.GetFieldIDColumn((int)MetaDataOutputColumn.IsNullable);
                Util.Verify(nNullable >= 0);

                Int32 nPrimaryKeyIndex = m_columnData.GetFieldIDColumn((int)MetaDataOutputColumn.PrimaryKeyIndex);
                Util.Verify(nPrimaryKeyIndex >= 0);

                Int32 nFieldID = m_columnData.GetFieldIDColumn((int)MetaDataOutputColumn.FieldID);
                Util.Verify(nFieldID >= 0);

                // Each data row describes one output column, which is why the number of rows is
                // used as the column count.
                Int32 nNumColumns = m_columnData.GetNumDataRows();
                for (Int32 nColumn = 0; nColumn < nNumColumns; nColumn++)
                {
                    // A row counts as a normal data column unless it is a header. Being a bookmark
                    // alone does not change that.
                    bool bNormalColumn = true;

                    // is column a bookmark?
                    if (nBookmarkColumn >= 0 && m_columnData.GetValueAsInt(nColumn, nBookmarkColumn) > 0)
                    {
                        string strColumnName; FieldType fieldType; bool bNullable; int nPrimaryKey; int nFieldId;
                        GetOutputColumnInfo(m_columnData, nColumn, out strColumnName, nColumnName, out fieldType, nType, out bNullable, nNullable, out nPrimaryKey, nPrimaryKeyIndex, out nFieldId, nFieldID);
                        m_bookmarks.AddField(nFieldId, strColumnName, fieldType, bNullable, false, 1, nPrimaryKey, true, true);
                    }

                    // is column a header?
                    if (nHeaderColumn >= 0 && m_columnData.GetValueAsBool(nColumn, nHeaderColumn) == true)
                    {
                        // Header rows go only into m_outputHeaderRows. They are not added to the
                        // normal data columns.
                        bNormalColumn = false;
                        string strColumnName; FieldType fieldType; bool bNullable; int nPrimaryKey; int nFieldId;
                        GetOutputColumnInfo(m_columnData, nColumn, out strColumnName, nColumnName, out fieldType, nType, out bNullable, nNullable, out nPrimaryKey, nPrimaryKeyIndex, out nFieldId, nFieldID);
                        m_outputHeaderRows.AddField(nFieldId, strColumnName, fieldType, bNullable, false, 1, nPrimaryKey, true, true);
                    }

                    // is column a normal data column?
                    if (bNormalColumn)
                    {
                        string strColumnName; FieldType fieldType; bool bNullable; int nPrimaryKey; int nFieldId;
                        GetOutputColumnInfo(m_columnData, nColumn, out strColumnName, nColumnName, out fieldType, nType, out bNullable, nNullable, out nPrimaryKey, nPrimaryKeyIndex, out nFieldId, nFieldID);
                        // Data columns pass true and -1 where bookmark and header columns pass
                        // false and 1. Both pass the row's primary key index.
                        m_outputData.AddField(nFieldId, strColumnName, fieldType, bNullable, true, -1, nPrimaryKey, true, true);
                    }
                }
            }


            // Build the input parameters by parsing the parameter data
            if (m_parameterData != null)
            {
                // Every parameter column except MaxLength must exist. The rows are passed to
                // AddField with their own optional flag, default value index and max length.
                Int32 nName = m_parameterData.GetFieldIDColumn((int)MetaDataInputColumn.ParameterName);
                Util.Verify(nName >= 0);
                Int32 nType = m_parameterData.GetFieldIDColumn((int)MetaDataInputColumn.Type);
                Util.Verify(nType >= 0);
                Int32 nNullable = m_parameterData.GetFieldIDColumn((int)MetaDataInputColumn.IsNullable);
                Util.Verify(nNullable >= 0);
                Int32 nOptional = m_parameterData.GetFieldIDColumn((int)MetaDataInputColumn.IsOptional);
                Util.Verify(nOptional >= 0);
                Int32 nDefaultValueIndex = m_parameterData.GetFieldIDColumn((int)MetaDataInputColumn.DefaultValue);
                Util.Verify(nDefaultValueIndex >= 0);
                // MaxLength and FieldId column are likely to be not be spoecified in our expected output unless 
                // we really support these SDOs (instead of just hacking them out to work)
                Int32 nMaxLength = m_parameterData.GetFieldIDColumn((int)MetaDataInputColumn.MaxLength);
                // The field id column is required here, even though MaxLength is not.
                Int32 nFieldID = m_parameterData.GetFieldIDColumn((int)MetaDataInputColumn.FieldID);
                Util.Verify(nFieldID >= 0);

                Int32 nNumParameters = m_parameterData.GetNumDataRows();
                for (Int32 nParam = 0; nParam < nNumParameters; nParam++)
                {
                    String strName = m_parameterData.GetValueAsString(nParam, nName);
                    FieldType fieldType = GetMethodReferenceFieldTypeFromString(m_parameterData.GetValueAsString(nParam, nType));
                    bool bNullable = m_parameterData.GetValueAsBool(nParam, nNullable);
                    bool bOptional = m_parameterData.GetValueAsBool(nParam, nOptional);
                    Int32 nDefaultValueIndex2 = m_parameterData.GetValueAsInt(nParam, nDefaultValueIndex);
                    // When the table has no MaxLength column, every parameter gets 0 instead.
                    Int32 nMaxLength2 = nMaxLength >= 0 ? m_parameterData.GetValueAsInt(nParam, nMaxLength) : 0;
                    Int32 nFieldId = m_parameterData.GetValueAsInt(nParam, nFieldID);
                    // The values go into the same argument slots that the header fields fill with
                    // 1 and 0.
                    m_inputParameters.AddField(nFieldId, strName, fieldType, bNullable, bOptional, nDefaultValueIndex2, nMaxLength2, true, true);
                }
            }



            // build all the update Column information (bookmarks, header columns, columns) by parsing the column data
            if (m_updateColumnData != null)
            {
                // Optional column. If it is absent, every row is treated as a non-header column
                // and added to m_updateData.
                Int32 nHeaderColumn = m_updateColumnData.GetFieldIDColumn((int)MetaDataOutputColumn.IsHeaderColumn);

                Int32 nColumnName = m_updateColumnData.GetFieldIDColumn((int)MetaDataOutputColumn.ColumnName);
                Util.Verify(nColumnName >= 0);

                Int32 nType = m_updateColumnData.GetFieldIDColumn((int)MetaDataOutputColumn.Type);
                Util.Verify(nType >= 0);

                Int32 nNullable = m_updateColumnData.GetFieldIDColumn((int)MetaDataOutputColumn.IsNullable);
                Util.Verify(nNullable >= 0);

                Int32 nPrimaryKeyIndex = m_updateColumnData.GetFieldIDColumn((int)MetaDataOutputColumn.PrimaryKeyIndex);
                Util.Verify(nPrimaryKeyIndex >= 0);

                Int32 nFieldID = m_updateColumnData.GetFieldIDColumn((int)MetaDataOutputColumn.FieldID);
                Util.Verify(nFieldID >= 0);

                Int32 nNumColumns = m_updateColumnData.GetNumDataRows();
                for (Int32 nColumn = 0; nColumn < nNumColumns; nColumn++)
                {
                    // is column not a header?
                    if (nHeaderColumn < 0 || m_updateColumnData.GetValueAsBool(nColumn, nHeaderColumn) == false)
                    {
                        string strColumnName; FieldType fieldType; bool bNullable; int nPrimaryKey; int nFieldId;
                        GetOutputColumnInfo(m_updateColumnData, nColumn, out strColumnName, nColumnName, out fieldType, nType, out bNullable, nNullable, out nPrimaryKey, nPrimaryKeyIndex, out nFieldId, nFieldID);
                        m_updateData.AddField(nFieldId, strColumnName, fieldType, bNullable, true, -1, nPrimaryKey, true, true);
                    }

                }
            }


            // Build the update parameters by parsing the parameter data
            if (m_updateParameterData != null)
            {
                // This loop matches the input parameter loop but reads the update parameter table
                // and fills m_updateParameters.
                Int32 nName = m_updateParameterData.GetFieldIDColumn((int)MetaDataInputColumn.ParameterName);
                Util.Verify(nName >= 0);
                Int32 nType = m_updateParameterData.GetFieldIDColumn((int)MetaDataInputColumn.Type);
                Util.Verify(nType >= 0);
                Int32 nNullable = m_updateParameterData.GetFieldIDColumn((int)MetaDataInputColumn.IsNullable);
                Util.Verify(nNullable >= 0);
                Int32 nOptional = m_updateParameterData.GetFieldIDColumn((int)MetaDataInputColumn.IsOptional);
                Util.Verify(nOptional >= 0);
                Int32 nDefaultValueIndex = m_updateParameterData.GetFieldIDColumn((int)MetaDataInputColumn.DefaultValue);
                Util.Verify(nDefaultValueIndex >= 0);
                // MaxLength and FieldId column are likely to be not be spoecified in our expected output unless 
                // we really support these SDOs (instead of just hacking them out to work)
                Int32 nMaxLength = m_updateParameterData.GetFieldIDColumn((int)MetaDataInputColumn.MaxLength);
                Int32 nFieldID = m_updateParameterData.GetFieldIDColumn((int)MetaDataInputColumn.FieldID);
                Util.Verify(nFieldID >= 0);

                Int32 nNumParameters = m_updateParameterData.GetNumDataRows();
                for (Int32 nParam = 0; nParam < nNumParameters; nParam++)
                {
                    String strName = m_updateParameterData.GetValueAsString(nParam, nName);
                    FieldType fieldType = GetMethodReferenceFieldTypeFromString(m_updateParameterData.GetValueAsString(nParam, nType));
                    bool bNullable = m_updateParameterData.GetValueAsBool(nParam, nNullable);
                    bool bOptional = m_updateParameterData.GetValueAsBool(nParam, nOptional);
                    Int32 nDefaultValueIndex2 = m_updateParameterData.GetValueAsInt(nParam, nDefaultValueIndex);
                    // As with the input parameters, a missing MaxLength column gives 0.
                    Int32 nMaxLength2 = nMaxLength >= 0 ? m_updateParameterData.GetValueAsInt(nParam, nMaxLength) : 0;
                    Int32 nFieldId = m_updateParameterData.GetValueAsInt(nParam, nFieldID);
                    m_updateParameters.AddField(nFieldId, strName, fieldType, bNullable, bOptional, nDefaultValueIndex2, nMaxLength2, true, true);
                }
            }
        }




        // Data binding for GetInfo Results

        public void SetParameterData(object parameterData)
        {
            // Each setter wraps the raw object in a new SdoVariant and replaces any earlier one.
            // The component sets reflect the change only after GenerateComponentMetaData runs
            // again.
            m_parameterData = new SdoVariant(parameterData);
        }

        public void SetColumnData(object columnData)
        {
            m_columnData = new SdoVariant(columnData);
        }

        public void SetUpdateParameterData(object updateParameterData)
        {
            m_updateParameterData = new SdoVariant(updateParameterData);
        }

        public void SetUpdateColumnData(object updateColumnData)
        {
            m_updateColumnData = new SdoVariant(updateColumnData);
        }

        /// <summary>
        /// Scans MetaDataInputColumn for a member whose numeric value equals the id and returns its
        /// name. An unknown id gives string.Empty.
        /// </summary>
        public string GetParameterFieldNameFromID(int nFieldID)
        {
            foreach (MetaDataInputColumn column in Enum.GetValues(typeof(MetaDataInputColumn)))
            {
                if ((int)column == nFieldID)
                    return column.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Does the same for MetaDataOutputColumn. DebugDump uses this to label cells in the column
        /// table.
        /// </summary>
        public string GetColumnFieldNameFromID(int nFieldID)
        {
            foreach (MetaDataOutputColumn column in Enum.GetValues(typeof(MetaDataOutputColumn)))
            {
                if ((int)column == nFieldID)
                    return column.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Finds the position of the given field id among the column table's field ids, or returns
        /// -1. It reads only m_columnData, so SetColumnData must have been called first, and it
        /// ignores the update column table.
        /// </summary>
        private int GetColumnIndex(MetaDataOutputColumn column)
        {
            int[] nColumnFieldIDs = m_columnData.GetColumnFieldIDs();

            for (int nColumnIndex = 0; nColumnIndex < m_columnData.GetNumFields(); nColumnIndex++)
            {
                if (nColumnFieldIDs[nColumnIndex] == (int)column)
                    return nColumnIndex;
            }

            return -1;
        }

        /// <summary>
        /// Looks up the row whose ColumnName matches strFieldName, ignoring case, and returns that
        /// row's FieldID. If no row matches, it returns -1.
        /// </summary>
        public Int16 GetColumnIDFromFieldName(string strFieldName)
        {
            int nColumnNameIndex = GetColumnIndex(MetaDataOutputColumn.ColumnName);
            Util.Verify(nColumnNameIndex != -1);

            int nFieldIDIndex = GetColumnIndex(MetaDataOutputColumn.FieldID);
            Util.Verify(nFieldIDIndex != -1);

            for (int nColumnIndex = 0; nColumnIndex < m_columnData.GetNumDataRows(); nColumnIndex++)
            {
                // The casts unbox the cells directly. They succeed only when the name cell holds a
                // string and the field id cell holds a boxed Int16.
                if (string.Compare(strFieldName, (string)m_columnData.Data[nColumnIndex, nColumnNameIndex]
                    , true) == 0)
                    return (Int16)m_columnData.Data[nColumnIndex, nFieldIDIndex];
            }

            return -1;
        }

        /// <summary>
        /// Builds a text dump of the raw parameter and column tables, not the update tables. Both
        /// tables must have been set. Each cell is written as "[Name: value]", a null cell as NULL,
        /// and each row ends with a newline.
        /// </summary>
        public string DebugDump()
        {
            string strOutput = "Parameters:\n";
            // The field id of each column gives the enum name used to label its cells. An id with
            // no matching member gets an empty label.
            int[] nParameterFieldId = m_parameterData.GetColumnFieldIDs();
            for (int nRow = 0; nRow < m_parameterData.Data.GetLength(0); nRow++)
            {
                for (int nCol = 0; nCol < m_parameterData.Data.GetLength(1); nCol++)
                {
                    strOutput += "[" + GetParameterFieldNameFromID(nParameterFieldId[nCol]) + ": " +
                        (m_parameterData.Data[nRow, nCol] == null ? "NULL" : m_parameterData.Data[nRow, nCol].ToString()) + "]  ";
                }
                strOutput += "\n";
            }
            strOutput += "\nColumns:\n";
            // Column cells are labelled with MetaDataOutputColumn names, while the parameter cells
            // above use MetaDataInputColumn names.
            int[] nColumnFieldId = m_columnData.GetColumnFieldIDs();
            for (int nRow = 0; nRow < m_columnData.Data.GetLength(0); nRow++)
            {
                for (int nCol = 0; nCol < m_columnData.Data.GetLength(1); nCol++)
                {
                    strOutput += "[" + GetColumnFieldNameFromID(nColumnFieldId[nCol]) + ": " +
                        (m_columnData.Data[nRow, nCol] == null ? "NULL" : m_columnData.Data[nRow, nCol].ToString()) + "]  ";
                }
                strOutput += "\n";
            }

            // The result is built by repeated string concatenation, so its cost grows with the
            // total number of cells.
            return strOutput;
        }
    }
}
