/*
 * Numeric identifiers for the columns that describe one input parameter of a method. ServiceName,
 * CategoryName and MethodName carry the same numbers as in the output-column and server-method
 * enums, so rows from those sets can be matched by value. The header-parameter entries borrow
 * their numbers from HeaderParameter.
 */
namespace ZalteRen
{
    internal enum MetaDataInputColumn
    {
        ServiceName = 4980,
        CategoryName = 4979,
        MethodName = 4969,
        ParameterName = 4973,
        OrdinalPosition = 4902,
        Type = 4129,
        Size = 2204,
        Scale = 6420,
        Precision = 6421,
        Description = 61,
        Direction = 2056,
        HasDefault = 4971,
        Default = 4970,
        Nullable = 4972,
        Array = 5998,
        Alias = 5577,
        FieldID = 4173,
        FieldName = 788,
        MaximumElements = 1064,
        PrimaryKeyIndex = 3155,
        /// <summary>
        /// These four names take the values of Nullable, HasDefault, Default and Size, so a switch
        /// cannot have case labels for both names of a pair.
        /// </summary>
        IsNullable = Nullable,
        IsOptional = HasDefault,
        DefaultValue = Default,
        MaxLength = Size,
        /// <summary>
        /// Tying these members to HeaderParameter keeps their values the same as that enum's, so a
        /// value of one can be cast to the other.
        /// </summary>
        SessionKey = HeaderParameter.SessionKey,
        Identity = HeaderParameter.Identity,
        RequestID = HeaderParameter.RequestID,
        PageSizeMaximum = HeaderParameter.PageSizeMaximum,
        Watch = HeaderParameter.Watch,
        TimeOut = HeaderParameter.TimeOut,
        WaitForResponse = HeaderParameter.WaitForResponse,
        Bookmark = HeaderParameter.Bookmark,
        UpdateRowsMaximum = HeaderParameter.UpdateRowsMaximum
    }
}
