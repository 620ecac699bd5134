using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TelnoTo
{
    /// <summary>
    /// Pairs a spreadsheet column title with the provider that fills it.
    /// </summary>
    class RtdServerMethodColumn
    {
        private string mColumnName;     // As displayed in Excel
        private IColumnProvider mColumnProvider;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="columnName">Column name. This is the column title when uses in Excel.</param>
        /// <param name="columnProvider">Provider of the column data.</param>
        public RtdServerMethodColumn(string columnName, IColumnProvider columnProvider)
        {
            mColumnName = columnName;
            mColumnProvider = columnProvider;
        }

        /// <summary>
        /// The name of the Zalnoro Api method that provides the column
        /// </summary>
        public string ApiMethod
        {
            get
            {
                return mColumnProvider.GetApiMethod();
            }
        }

        /// <summary>
        /// The name of the column
        /// </summary>
        public string ColumnName
        {
            get
            {
                return mColumnName;
            }
        }

        /// <summary>
        /// Get the column data
        /// </summary>
        /// <param name="data">The ZALNORO API data retrieved from the ZALNORO API call</param>
        /// <returns>The column data</returns>
        public object[] GetColumnData(ZalteRenData data)
        {
            return mColumnProvider.GetColumnData(data);
        }

        /// <summary>
        /// Return a value that will be used for this column for all rows if there
        /// is no data.
        /// For example, this could be used to return 0 for all rows if the method failed.
        /// </summary>
        /// <returns>The default value for this column.</returns>
        public object GetColumnDefault()
        {
            return mColumnProvider.GetColumnDefault();
        }
    }

    /// <summary>
    /// A spreadsheet-facing method, such as Quote: its allowed parameter names, its ordered columns
    /// and lookups by column name and by API method.
    /// </summary>
    class RtdServerMethod
    {
        private string mName;			        // The name of the method, e.g. "Quote", This often forms part of the bookmark value.
        private HashSet<string> mParameters;    // A list of all the valid parameter names that can be used in the XLL.
        private List<RtdServerMethodColumn> mColumns = new List<RtdServerMethodColumn>();      // The values we expect to see as headings.
        private Dictionary<string, List<int>> mColumnsForApiMethod = new Dictionary<string, List<int>>();       // List of indices of the columns that use each Zalnoro Api Method
        private Dictionary<string, int> mColumnIndex = new Dictionary<string, int>();             // Indexed by column name; corresponding value is the column index in mColumns.

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">The name of the method.</param>
        /// <param name="parameters">The input parameters.</param>
        public RtdServerMethod(string name, HashSet<string> parameters)
        {
            mParameters = parameters;
            mName = name;
        }

        /// <summary>
        /// The name of the method.
        /// </summary>
        public string Name
        {
            get
            {
                return mName;
            }
        }

        /// <summary>
        /// Add a new column to the method.
        /// </summary>
        /// <param name="column"></param>
        public void AddColumn(RtdServerMethodColumn column)
        {
            // The column index is its position in the list, so the order of AddColumn calls sets
            // the index used by every lookup.
            mColumns.Add(column);

            string apiMethod = column.ApiMethod;
            // Columns with no API method get no data. They are still indexed by name so their
            // default can be served.
            if (!string.IsNullOrEmpty(apiMethod))
            {
                List<int> colIndex = null;
                if (!mColumnsForApiMethod.TryGetValue(apiMethod, out colIndex))
                {
                    colIndex = new List<int>();
                    mColumnsForApiMethod[apiMethod] = colIndex;
                }

                colIndex.Add(mColumns.Count - 1);
            }

            // Dictionary.Add throws on a duplicate column name, so every title must be unique
            // within a method.
            mColumnIndex.Add(column.ColumnName, mColumns.Count - 1);
        }

        /// <summary>
        /// Return the number of columns defined for this method.
        /// </summary>
        /// <returns></returns>
        public int GetColumnCount()
        {
            return mColumns.Count;
        }

        /// <summary>
        /// Get the list of columns that this method returns.
        /// </summary>
        /// <returns>A list of the columns that the TelnoTo method returns.</returns>
        public Array GetMethodColumns()
        {
            if (mColumns.Count > 0)
            {
                string[] columns = new string[mColumns.Count];
                for (int count = 0; count < mColumns.Count; count++)
                {
                    columns[count] = mColumns[count].ColumnName;
                }
                return columns;
            }

            return null;
        }

        /// <summary>
        /// Get the list of column indices for columns that use the specified Zalnoro Api method.
        /// </summary>
        /// <param name="apiMethod"></param>
        /// <returns></returns>
        public List<int> GetColumnsForApiMethod(string apiMethod)
        {
            // Returns null, not an empty list, when no column uses the API method.
            List<int> columnIndices = null;
            mColumnsForApiMethod.TryGetValue(apiMethod, out columnIndices);
            return columnIndices;
        }

        /// <summary>
        /// Get the Zalnoro Api method name for the specified column.
        /// </summary>
        /// <param name="col">Column index.</param>
        /// <returns>The name of the Zalnoro Api Method that implements the specified column.</returns>
        public string GetApiMethodForColumn(int col)
        {
            return mColumns[col].ApiMethod;
        }

        /// <summary>
        /// Picks the row'th entry of each comma-separated parameter. For example, SecurityText
        /// "BHP,CBA" with row 1 gives "CBA". It fails if any parameter name is not allowed or any
        /// list is shorter than row + 1.
        /// </summary>
        public bool ParseParameters(Dictionary<string, string> strings, int row, out Dictionary<string, string> parameters)
        {
            parameters = null;

            // Generate an array of the parameter values
            Dictionary<string, string[]> parameterArray = ParseParametersArray(strings); 
            if (parameterArray == null)
            {
                return false;
            }

            // Get the parameter name (eg security text) value from row row in the parameters.
            Dictionary<string, string> paramValues = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string[]> pa in parameterArray)
            {
                if (pa.Value.Length <= row)
                {
                    return false;
                }
                paramValues.Add(pa.Key, pa.Value[row]);
            }

            parameters = paramValues;
            return true;
        }

        /// <summary>
        /// Get a bookmark for the specified Security 
        /// </summary>
        /// <param name="securityGuessResult"></param>
        /// <returns></returns>
        public string GenerateBookmark(SecurityGuessResult securityGuessResult)
        {
            // The unique bookmark is Security Code, excahnge, datasource, method. (The rest of the parameters are not required
            // as they just specify which columns to return, which is the same for this topic).
            StringBuilder bookmark = new StringBuilder();
            // Columns are left out of the key, so topics for the same security and method can
            // share one fetch. The "|" separator assumes no part contains "|".
            bookmark.Append(securityGuessResult.SecurityCode);
            bookmark.Append('|');
            bookmark.Append(securityGuessResult.Exchange);
            bookmark.Append('|');
            bookmark.Append(securityGuessResult.DataSource);
            bookmark.Append('|');
            bookmark.Append(mName);

            return bookmark.ToString();
        }

        /// <summary>
        /// Must build the same string as GenerateBookmark from a result row, so the two can be
        /// matched. Returns null if the result lacks any of the three key fields.
        /// </summary>
        public string GenerateRowBookmark(ZalteRenData data, int row) 
        {
            // Use the bookmark fields SecurityCode, Exchange, DataSource and method name
            try
            {
                // These fields need to be returned in the API call
                int securityCodeIndex = data.mFields["SecurityCode"];
                int exchangeIndex = data.mFields["Exchange"];
                int datasourceIndex = data.mFields["DataSource"];

                StringBuilder bookmark = new StringBuilder();
                bookmark.Append(data.mData[row, securityCodeIndex]);
                bookmark.Append('|');
                bookmark.Append(data.mData[row, exchangeIndex]);
                bookmark.Append('|');
                bookmark.Append(data.mData[row, datasourceIndex]);
                bookmark.Append('|');
                bookmark.Append(mName);

                return bookmark.ToString();
            }
            catch (KeyNotFoundException)
            {
            }

            return null;
        }

        /// <summary>
        /// Get the column index for the specified column name, or -1 if it is not a valid
        /// column.
        /// </summary>
        /// <param name="columnName">A column name to look up in _mColumnIndex_</param>
        /// <returns>The index of the column in _mColumns_ or -1 if not found</returns>
        public int GetColumnIndex(string columnName)
        {
            int index;
            if (mColumnIndex.TryGetValue(columnName, out index))
            {
                return index;
            }
            return -1;
        }

        /// <summary>
        /// Retrieve a column name for the specified column.
        /// </summary>
        /// <param name="col">Column index in the method.</param>
        /// <returns>The Column name.</returns>
        public string GetColumnName(int col)
        {
            return mColumns[col].ColumnName;
        }

        /// <summary>
        /// Returns the column values from _data._
        /// The column data is taken from the Zalnoro Dataserver API method specified in the RtdServerMethodColumn for this column.
        /// </summary>
        /// <param name="col"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public Object[] GetColumnData(int col, ZalteRenData data)
        {
            return mColumns[col].GetColumnData(data);
        }

        public object GetColumnDefault(int col)
        {
            return mColumns[col].GetColumnDefault();
        }

        #region Private methods

        /// <summary>
        /// Parses the input parameters, which are passed in as _strings_ which is a Dictionary using keys
        /// keys SecurityText, Exchange, DataSource and Columns. Each entry in the dictionary is a value
        /// with one or more comma-seperated values, one value for each topic. 
        /// Each topic may return a number of columns.
        /// If a parameter name is not valid, returns null.
        /// </summary>
        /// <param name="strings"></param>
        /// <returns>A dictionary with each get of parameter names and values</returns>
        private Dictionary<string, string[]> ParseParametersArray(Dictionary<string, string> strings)
        {
            // Values are split on ',' with no trimming, so " CBA" keeps its leading space. An
            // empty value yields one empty entry.
            Dictionary<string, string[]> topics = new Dictionary<string, string[]>();
            foreach (KeyValuePair<string, string> s in strings)
            {
                // Check parameter name is valid
                if (!mParameters.Contains(s.Key))
                {
                    return null;
                }
                
                // Values in the dictionary may have multiple comma-seperated values
                topics.Add(s.Key, s.Value.Split(','));
                
            }

            return topics;
        }

        #endregion
    }
}
