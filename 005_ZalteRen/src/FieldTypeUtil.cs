using System;

namespace ZalteRen
{
    /// <summary>
    /// Contains utilities for the FieldType enumeration.
    /// </summary>
    internal static class FieldTypeUtil
    {
        #region Static methods

        /// <summary>
        /// Returns true if the specified type is some sort of date.
        /// </summary>
        public static bool IsDateType(FieldType fieldType)
        {
            // Date types here include the millisecond variant but none of the time-only types.
            return fieldType == FieldType.Date ||
                fieldType == FieldType.DateTime ||
                fieldType == FieldType.DateTimeMS;
        }

        /// <summary>
        /// Returns true if the specified type is some sort of date or time.
        /// </summary>
        public static bool IsDateOrTimeType(this FieldType fieldType)
        {
            // Builds on IsDateType, so any type added there is counted here as well.
            return IsDateType(fieldType) || fieldType == FieldType.Time ||
                fieldType == FieldType.TimeMS;
        }

        #endregion Static methods
    }
}
