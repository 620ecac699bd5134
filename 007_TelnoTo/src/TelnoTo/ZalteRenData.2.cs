using System;
using System.Collections.Generic;
using System.Linq;

namespace TelnoTo {
    /// <summary>
    /// Data object holds returned value from ZalteRen. A single method might return multiple data objects.
    /// </summary>
    class ZalteRenData {
        /// <summary>
        /// ZalteRen's method name for the data 
        /// </summary>
        public String mMethod;
        /// <summary>
        /// ZalteRen's return columns mapping. It maps column name to column index.
        /// </summary>
        public Dictionary<String, int> mFields;
        /// <summary>
        /// ZalteRen's return value. 2D array organizated by row and column.
        /// </summary>
        public object[,] mData;
    }
}
