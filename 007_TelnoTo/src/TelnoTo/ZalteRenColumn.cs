using System.Linq;

namespace TelnoTo
{
    /// <summary>
    /// Implementation of IColumnProvider that gets column data from the
    /// results of an ZALNORO API Call.
    /// </summary>
    class ZalteRenColumn : IColumnProvider
    {
        #region Private data

        string mMethod;
        string mField;

        #endregion

        #region Public functions

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="method">The method name that the column is for</param>
        /// <param name="field">The field name of the column</param>
        public ZalteRenColumn(string method, string field)
        {
            mMethod = method;
            mField = field;
        }

        public string GetApiMethod()
        {
            return mMethod;
        }

        /// <summary>
        /// Returns null, not an empty array, when there is no data, the field is missing or there
        /// are no rows. Callers then fall back to GetColumnDefault. Otherwise it copies one value
        /// per row from the field's column of the result grid.
        /// </summary>
        public object[] GetColumnData(ZalteRenData data)
        {
            int fieldIndex;
            if ((data.mData != null) && data.mFields.TryGetValue(mField, out fieldIndex))
            {
                int nRows = data.mData.GetLength(0);
                if (nRows > 0)
                {
                    object[] columnData = new object[nRows];

                    for (int i = 0; i < nRows; i++)
                    {
                        columnData[i] = data.mData[i, fieldIndex];
                    }

                    return columnData;
                }
            }
            return null;
        }

        /// <summary>
        /// Return a value that will be used for this columns for all rows if there
        /// is no data.
        /// For example, this could be used to return 0 for all rows if the method failed.
        /// </summary>
        public object GetColumnDefault()
        {
            // Plain API columns have no default, so missing data stays null.
            return null;
        }

        #endregion
    }
}
