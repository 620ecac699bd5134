/*
 * Numeric identifiers for the columns that describe one result column of a method. Most values
 * match those in the input-column enum. The error members copy MetaDataErrorColumn, so an error
 * value can be cast straight into this enum.
 */
namespace ZalteRen
{
    internal enum MetaDataOutputColumn
    {
        ServiceName = 4980,
        CategoryName = 4979,
        MethodName = 4969,
        ColumnName = 789,
        OrdinalPosition = 4902,
        Type = 4129,
        Size = 2204,
        Scale = 6420,
        Precision = 6421,
        HasDefault = 4971,
        Default = 4970,
        Nullable = 4972,
        Description = 61,

        PrimaryKeyIndex = 3155,
        Hidden = 5861,
        Alias = 5577,
        SortOrder = 1736,
        SortDirection = 5896,
        Header = 2875,
        FieldID = 4173,
        FieldName = 788,
        Formula = 4581,
        BookmarkIndex = 5281,
        /// <summary>
        /// IsNullable, IsBookmarkColumn and IsHeaderColumn reuse the values of Nullable,
        /// BookmarkIndex and Header and are aliases of them.
        /// </summary>
        IsNullable = Nullable,
        IsBookmarkColumn = BookmarkIndex,
        IsHeaderColumn = Header,
        /// <summary>
        /// Each error member takes its value from MetaDataErrorColumn, so casting between the two
        /// enums keeps the meaning.
        /// </summary>
        ErrorMessage = MetaDataErrorColumn.Message,
        ErrorNumber = MetaDataErrorColumn.Number,
        Context = MetaDataErrorColumn.Context,
        Service = MetaDataErrorColumn.Service,
        Server = MetaDataErrorColumn.Server,
        Method = MetaDataErrorColumn.Method,
    }
}
