using System;

namespace TelnoTo {
    /// <summary>
    /// Hold the return value of ZalteRen class InstrumentGuessLatest function result
    /// </summary>
    class SecurityGuessResult {
        /// <summary>
        /// SecurityGuessResult default constructor
        /// </summary>
        /// <param name="securityCode">Security code, e.g. BHP</param>
        /// <param name="exchange">Exchange code, e.g. ASX</param>
        /// <param name="dataSource">Data source, e.g. AUX</param>
        /// <param name="board">Board code, e.g. Normal</param>
        /// <param name="errorNo">0 indicates successful, otherwise failed. See Zalnoro error code for reference.</param>
        public SecurityGuessResult(String securityCode, String exchange, String dataSource, String board, int errorNo) {
            SecurityCode = securityCode;
            Exchange = exchange;
            DataSource = dataSource;
            Board = board;
            // A nonzero errorNo is kept alongside the other values, so callers must check it
            // before using the codes.
            ErrorNo = errorNo;
        }

        /// <summary>
        /// Proper cased Security Code, e.g. BHP
        /// </summary>
        public String SecurityCode {
            get;
            // The setters are private, so a result cannot change after it is built.
            private set;
        }

        /// <summary>
        /// Upper cased Exchange Code, e.g. ASX
        /// </summary>
        public String Exchange {
            get;
            private set;
        }

        /// <summary>
        /// Upper cased DataSource code, e.g. AUX
        /// </summary>
        public String DataSource {
            get;
            private set;
        }

        /// <summary>
        /// Board code
        /// </summary>
        public String Board {
            get;
            private set;
        }
        /// <summary>
        /// DLL return error code, 0 means success
        /// </summary>
        public int ErrorNo {
            get;
            private set;
        }
    }
}
