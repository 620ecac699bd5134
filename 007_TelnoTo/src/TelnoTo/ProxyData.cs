/*
 * Keeps a grid of cell values, with one row per bookmark and one column per column the method
 * object defines, plus reference counts on columns. The constructor sizes the grid and fills in
 * column defaults. Init copies a first data set in by row position, while Update places each
 * incoming row by its generated bookmark and reports which cells changed as ColumnBookMark pairs.
 * GetRow reads cells for a subscriber. UseColumn, ReleaseColumn and GetMethodInUse track which
 * columns, and so which API methods, still have users.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelnoTo
{
    class ProxyData
    {
        /// <summary>
        /// Reference counter for one column slot; the slot is set back to null once its count drops
        /// to zero.
        /// </summary>
        class ProxyColumn
        {
            int mRefCount;
            public ProxyColumn()
            {
                mRefCount = 0;
            }
            public void AddRef()
            {
                mRefCount++;
            }
            public int Release()
            {
                return --mRefCount;
            }
            public bool IsInUse()
            {
                return mRefCount > 0;
            }

        };
        /// <summary>
        /// One slot per column, null until UseColumn first claims it.
        /// </summary>
        ProxyColumn[] mColumns;
        RtdServerMethod mMethod;
        Dictionary<string, int> mRowBookmarks;
        object[,] mData;
        class ColumnData
        {
            public ColumnData(int col, object[] data)
            {
                Column = col;
                Data = data;
            }
            public int Column { get; private set; }
            public object[] Data { get; private set; }
        }

        public ProxyData(RtdServerMethod method, string[] rowBookmarks)
        {
            mMethod = method;
            var columnCount = mMethod.GetColumnCount();
            var rowCount = rowBookmarks.Length;
            // With no columns or no rows, mData and mColumns stay null and only the bookmark map
            // is built.
            if (columnCount > 0 && rowCount > 0)
            {
                mData = new object[rowCount, columnCount];
                mColumns = new ProxyColumn[mMethod.GetColumnCount()];
                for (int i = 0; i < columnCount; i++)
                {
                    // A non-null default for column i is copied into every row, so cells read
                    // before any data arrives return it instead of null.
                    var defaultVal = mMethod.GetColumnDefault(i);
                    if (defaultVal != null)
                    {
                        for (int j = 0; j < rowCount; j++)
                        {
                            mData[j, i] = defaultVal;
                        }
                    }
                }
            }
            mRowBookmarks = new Dictionary<string, int>();
            for (int i = 0; i < rowBookmarks.Length; i++)
            {
                // Add throws on a repeated bookmark, so bookmarks must be distinct; each
                // bookmark's row index is its position in the array.
                mRowBookmarks.Add(rowBookmarks[i], i);
            }
        }
        private List<ColumnData> GetColumnData(ZalteRenData data)
        {
            // Null means the method object lists no columns for the incoming API method, and the
            // callers then ignore the data.
            var Columns = mMethod.GetColumnsForApiMethod(data.mMethod);
            if (Columns == null)
            {
                return null;
            }

            List<ColumnData> columnDatas = new List<ColumnData>();
            foreach (var col in Columns)
            {
                // Each entry holds one column's values for all incoming rows, indexed by incoming
                // row; Init and Update skip a null array.
                columnDatas.Add(new ColumnData(col, mMethod.GetColumnData(col, data)));
            }
            return columnDatas;
        }
        public void Init(ZalteRenData initdata)
        {
            var columnDatas = GetColumnData(initdata);
            if (columnDatas == null)
            {
                return;
            }
            // Rows are written by position, not by bookmark: incoming row i fills grid row i, so
            // the incoming rows are expected in bookmark order.
            for (int i = 0; i < initdata.mData.GetLength(0); i++)
            {
                foreach (var columData in columnDatas)
                {
                    if(columData.Data != null)
                        mData[i, columData.Column] = columData.Data[i];
                }
            }
        }

        public List<ColumnBookMark> Update(ZalteRenData updateData)
        {
            var columnDatas = GetColumnData(updateData);
            if (columnDatas == null)
            {
                return null;
            }

            List<ColumnBookMark> updatedCells = new List<ColumnBookMark>(); // row,column of changed elements
            for (int i = 0; i < updateData.mData.GetLength(0); i++)
            {
                // Unlike Init, each incoming row is placed by the bookmark the method object
                // generates for it; rows with an empty or unknown bookmark are dropped.
                string bookmark = mMethod.GenerateRowBookmark(updateData, i);
                int rowIndex;
                if (!string.IsNullOrEmpty(bookmark) && mRowBookmarks.TryGetValue(bookmark, out rowIndex))
                {
                    foreach (var columData in columnDatas)
                    {
                        if (columData.Data != null)
                        {
                            var newval = columData.Data[i];
                            var oldval = mData[rowIndex, columData.Column];
                            // A cell counts as changed when the old value is null or differs by
                            // Equals: old 10.5 and new 10.5 adds no entry, while old null and new
                            // null still adds one.
                            if (oldval == null || !oldval.Equals(newval))
                            {
                                updatedCells.Add(new ColumnBookMark(bookmark, columData.Column));
                            }
                            mData[rowIndex, columData.Column] = columData.Data[i];
                        }
                    }
                }
            }
            return updatedCells;
        }

        public HashSet<string> GetBookmarks()
        {
            return new HashSet<string>(mRowBookmarks.Keys);
        }
        /// <summary>
        /// Returns the requested cells of one row in the order given, or null for an empty column
        /// list or an unknown bookmark; cols [2,0] yields cell 2, then cell 0.
        /// </summary>
        public object[] GetRow(string rowBookmark, List<int> cols)
        {
            if (cols == null || cols.Count() == 0)
            {
                return null;
            }
            int rowIndex;
            if (!mRowBookmarks.TryGetValue(rowBookmark, out rowIndex))
            {
                return null;
            }
            object[] data = new object[cols.Count()];
            for (int i = 0; i < cols.Count(); ++i)
            {
                var col = cols[i];
                data[i] = mData[rowIndex, col];
            }
            return data;
        }
        /// <summary>
        /// True only when this call is the column's first user, which tells the caller to request
        /// the column's API method; out-of-range columns return false.
        /// </summary>
        public bool UseColumn(int col)
        {
            if (col < 0 || col >= mColumns.Length)
            {
                return false;
            }
            if (mColumns[col] != null)
            {
                mColumns[col].AddRef();
                return false;
            }
            else
            {
                mColumns[col] = new ProxyColumn();
                mColumns[col].AddRef();
                return true;
            }
        }


        /// <summary>
        /// True when the column has no users left, either just released to zero or never claimed.
        /// </summary>
        public bool ReleaseColumn(int col)
        {
            if (mColumns[col] == null)
            {
                return true;
            }
            if (mColumns[col].Release() <= 0)
            {
                mColumns[col] = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Several columns can share one API method, so the set holds each method once; empty
        /// method names are skipped.
        /// </summary>
        public HashSet<string> GetMethodInUse()
        {
            var usedMethods = new HashSet<string>();
            for (int i = 0; i < mColumns.Length; i++)
            {
                if (mColumns[i] != null && mColumns[i].IsInUse())
                {
                    var method = mMethod.GetApiMethodForColumn(i);
                    if (!string.IsNullOrEmpty(method))
                    {
                        usedMethods.Add(method);
                    }
                }
            }
            return usedMethods;
        }
    }
}
