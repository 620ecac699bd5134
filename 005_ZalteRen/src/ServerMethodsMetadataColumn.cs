/*
 * Numeric identifiers for the columns that describe a server method. The first three values and
 * Hidden match the input and output column enums.
 */
namespace ZalteRen
{
    internal enum ServerMethodsMetaDataColumn
    {
        ServiceName = 4980,
        CategoryName = 4979,
        MethodName = 4969,
        ParameterCount = 4974,
        ColumnCount = 5999,
        Summary = 4977,
        Description = 4978,
        Version = 2001,
        Deprecated = 7233,
        Hidden = 5861,
        ShowSize = 5425,
        SupportsUpdates = 3678,
        UpdatesOnly = 6699,
        UpdatesMethod = 6693,
        SdoTopic = 4663,
        SdoSubTopic = 1781,
        FullRowUpdates = 60
    }
}
