/*
 * Joins a row of cell values into one string for a topic update.
 */
using System;
using System.Linq;
using System.Text;

namespace TelnoTo
{
    static class RtdServerCommon
    {
        static private char DataValueDelimiter = Convert.ToChar(30);

        /// <summary>
        /// Values are separated by the character with code 30, and a null value appends nothing;
        /// {1, null, x} gives 1, separator, separator, x, and null or empty input gives an empty
        /// string.
        /// </summary>
        public static string GetArrayAsString(object[] data)
        {
            var sb = new StringBuilder();
            if (data != null && data.Length > 0)
            {
                sb.Append(data.GetValue(0));
                for (int i = 1; i < data.Length; i++)
                {
                    sb.Append(DataValueDelimiter);
                    sb.Append(data.GetValue(i));
                }
            }
            return sb.ToString();
        }
    }
}
